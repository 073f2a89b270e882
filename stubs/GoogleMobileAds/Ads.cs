// Plain stand-in, for this project, of the Google Mobile Ads SDK: a banner that appears once
// loaded and prints when it is shown or hidden, and an interstitial that the player closes at
// once after it is shown.
using System;

namespace GoogleMobileAds.Api
{
    public class AdSize
    {
        public static readonly AdSize SmartBanner = new AdSize();
    }

    public enum AdPosition
    {
        Top
    }

    public class AdRequest
    {
        public class Builder
        {
            public AdRequest Build()
            {
                return new AdRequest();
            }
        }
    }

    public class BannerView
    {
        bool mShown;

        public BannerView(string adUnitId, AdSize adSize, AdPosition position)
        {
        }

        public event EventHandler<EventArgs> AdLoaded;

        public void LoadAd(AdRequest request)
        {
            Show();
            AdLoaded?.Invoke(this, EventArgs.Empty);
        }

        public void Show()
        {
            if (!mShown)
            {
                mShown = true;
                Console.WriteLine("banner shown");
            }
        }

        public void Hide()
        {
            if (mShown)
            {
                mShown = false;
                Console.WriteLine("banner hidden");
            }
        }
    }

    public class InterstitialAd
    {
        bool mLoaded;

        public InterstitialAd(string adUnitId)
        {
        }

        public event EventHandler<EventArgs> AdClosed;

        public void LoadAd(AdRequest request)
        {
            mLoaded = true;
        }

        public bool IsLoaded()
        {
            return mLoaded;
        }

        public void Show()
        {
            mLoaded = false;
            Console.WriteLine("interstitial shown");
            AdClosed?.Invoke(this, EventArgs.Empty);
        }
    }
}
