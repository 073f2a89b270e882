// Plain stand-in, for this project, of the Chartboost ad SDK: an interstitial cached for a
// location is shown once, which prints a line.
using System;
using System.Collections.Generic;

namespace ChartboostSDK
{
    public class CBLocation
    {
        public static readonly CBLocation Default = new CBLocation();
    }

    public static class Chartboost
    {
        static readonly HashSet<CBLocation> sCached = new HashSet<CBLocation>();

        public static void cacheInterstitial(CBLocation location)
        {
            sCached.Add(location);
        }

        public static bool hasInterstitial(CBLocation location)
        {
            return sCached.Contains(location);
        }

        public static void showInterstitial(CBLocation location)
        {
            if (sCached.Remove(location))
            {
                Console.WriteLine("Chartboost interstitial shown");
            }
        }

        public static bool isAnyViewVisible()
        {
            return false;
        }
    }
}
