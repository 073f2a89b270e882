/*
 * Drives the on-screen game UI: the intro and fade sprites, the menu buttons, the score label, the
 * quit confirmation, the tip window and ads from two SDKs. Start subscribes to GameManager's state
 * event. OnGameStateChanged then switches buttons, banner visibility and the game-over sequence
 * for each state. Button handlers start StartGameCoroutine, which fades the screen on the first
 * start or waits for cars to rewind on a restart, and then tells GameManager to start. The banner
 * and interstitial fields are static, so they are created once and shared by every instance;
 * Update handles the back key and copies the live score into the label.
 */
using UnityEngine;
using ChartboostSDK;
using GoogleMobileAds.Api;
using System;
using System.Collections;

public class GuiController : MonoBehaviour
{
    /// <summary>
    /// Window, in unscaled seconds, in which a second back press quits; it also sets how long the
    /// confirmation label stays visible.
    /// </summary>
    const float BackQuitDuration = 3f;

    public GameObject ButtonStart;
    public GameObject ButtonPause;
    public GameObject ButtonResume;
    public GameObject ButtonLeaderboards;
    public GameObject ButtonAchievements;
    public GameObject ButtonTip;
    public GameObject TipWindow;
    public UILabel TipWindowLabel;
    public GameObject ButtonRateUs;
    public GameObject ButtonLike;
    public GameObject LabelQuitConfirmation;
    public UISprite SpriteIntro;
    public UISprite SpriteDark;
    public UISprite SpriteInGameFade;
    public GameObject GameOverMenu;
    public UILabel LabelScore;
    public UILabel LabelGameOverTip;

    /// <summary>
    /// Cached from TipWindow in Start; ShowTipCoroutine skips the tween entirely when this is null.
    /// </summary>
    TweenScale mTipTween;
    /// <summary>
    /// Last score written to LabelScore; starting at -1 makes the first score read outside the
    /// Initial state get written.
    /// </summary>
    int mScoreOld = -1;
    /// <summary>
    /// Negative infinity plus BackQuitDuration is still negative infinity, so the first back press
    /// can never pass the quit test and only arms the confirmation.
    /// </summary>
    float mBackPressedTime = float.NegativeInfinity;
    /// <summary>
    /// Static so the one ad built by InitAdmob is reused by the close handler and by
    /// ShowAdCoroutine.
    /// </summary>
    static InterstitialAd mInterstitialAd;

    void Start()
    {
        // Subscribe to state change event
        GameManager.Instance.GameStateChanged += OnGameStateChanged;

        // Start intro
        SpriteIntro.alpha = 1f;
        StartCoroutine(FadeIntroCoroutine());

        mTipTween = TipWindow.GetComponent<TweenScale>();
        // Until the state leaves Initial, Update does not touch the label, so it keeps showing
        // this best score.
        LabelScore.text = Registry.BestScore.ToString();

        // Ads
        StartCoroutine(InitReklamCoroutine());
    }

    /// <summary>
    /// In Playing the back key only pauses. In other states a first press shows the confirmation
    /// and a second press within BackQuitDuration quits. Example: a press at t=10 stores 10 and
    /// shows the label; a press at t=12 quits because 13 &gt; 12; with no second press the label
    /// hides on the first frame after t=13.
    /// </summary>
    void Update()
    {
        // Back window quit game confirmation
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // If game playing, pause it
            if (GameManager.Instance.GameState == GameManager.EnState.Playing)
            {
                GameManager.Instance.PauseGame();
            }
            else
            {
                // While any Chartboost view is visible, the press neither quits nor arms the
                // confirmation.
                if (Chartboost.isAnyViewVisible() == false)
                {
                    if (mBackPressedTime + BackQuitDuration > Time.unscaledTime)
                    {
                        // Quit game
                        Application.Quit();
                    }
                    else
                    {
                        mBackPressedTime = Time.unscaledTime;
                        LabelQuitConfirmation.SetActive(true);
                    }
                }
            }
        }

        // We can always disable quit confirmation text if it's time passed
        if (LabelQuitConfirmation.activeSelf)
        {
            // Unscaled time keeps this timer running regardless of Time.timeScale.
            if (mBackPressedTime + BackQuitDuration < Time.unscaledTime)
            {
                LabelQuitConfirmation.SetActive(false);
            }
        }

        // Score counter
        if (GameManager.Instance.GameState != GameManager.EnState.Initial)
        {
            var score = GameManager.Instance.Score;
            // Rewrites the label only when the score changes, which avoids building a new string
            // every frame.
            if (score != mScoreOld)
            {
                LabelScore.text = score.ToString();
            }

            mScoreOld = score;
        }
    }

    static BannerView mBannerView = null;
    /// <summary>
    /// The static guard means the banner and interstitial are created only on the first call. The
    /// banner requests a top-of-screen ad, and the interstitial starts loading at once so one can
    /// be ready by the first game over.
    /// </summary>
    static void InitAdmob()
    {
        if (mBannerView != null)
        {
            return;
        }

        mBannerView = new BannerView("ca-app-pub-XXXXXXXXXXXXXXXX/XXXXXXXXXX", AdSize.SmartBanner, AdPosition.Top);
        mBannerView.AdLoaded += mBannerView_AdLoaded;
        AdRequest request = new AdRequest.Builder().Build();
        mBannerView.LoadAd(request);

        mInterstitialAd = new InterstitialAd("ca-app-pub-XXXXXXXXXXXXXXXX/YYYYYYYYYY");
        mInterstitialAd.AdClosed += mInterstitialAd_AdClosed;
        mInterstitialAd.LoadAd(new AdRequest.Builder().Build());
    }

    /// <summary>
    /// Hides each newly loaded banner; it appears only when OnGameStateChanged calls ShowAdmob for
    /// a state that is not Playing.
    /// </summary>
    static void mBannerView_AdLoaded(object sender, EventArgs e)
    {
        HideAdmob();
    }

    /// <summary>
    /// Requests a fresh interstitial after each close so the next game over has one to show.
    /// </summary>
    static void mInterstitialAd_AdClosed(object sender, EventArgs e)
    {
        mInterstitialAd.LoadAd(new AdRequest.Builder().Build());
    }

    /// <summary>
    /// The null check covers calls that arrive before InitReklamCoroutine has run InitAdmob.
    /// </summary>
    static void ShowAdmob()
    {
        if (mBannerView != null)
        {
            mBannerView.Show();
        }
    }

    static void HideAdmob()
    {
        if (mBannerView != null)
        {
            mBannerView.Hide();
        }
    }

    /// <summary>
    /// Acts only while Registry.IsGameFirstRun is true. It clears that flag in memory and opens the
    /// tip with mKeepTipOpen set, so the tip closes after 5.5 s. The tip keeps whatever text the
    /// label currently holds.
    /// </summary>
    public void ShowTipFirstTime()
    {
        if (Registry.IsGameFirstRun)
        {
            Registry.IsGameFirstRun = false;
            mKeepTipOpen = true;
            StartCoroutine(ShowTipCoroutine());
        }
    }

    /// <summary>
    /// Shared by ShowTip and ShowTipCoroutine; clearing it makes a running coroutine break out and
    /// close the tip on its next frame.
    /// </summary>
    bool mKeepTipOpen;
    /// <summary>
    /// Works as a toggle. A nonzero x scale means the tip is open or opening, so the press clears
    /// mKeepTipOpen to close it instead of starting a second coroutine.
    /// </summary>
    public void ShowTip()
    {
        if (TipWindow.transform.localScale.x != 0f)
        {
            mKeepTipOpen = false;
            return;
        }

        mKeepTipOpen = true;
        TipWindowLabel.text = "Traffic needs your help!\nStop cars by tapping on them.";
        StartCoroutine(ShowTipCoroutine());
    }

    public void Facebook()
    {
        Application.OpenURL("https://www.facebook.com/sample.game.page");
    }

    public void RateUs()
    {
        Application.OpenURL("market://details?id=com.example.game");
    }

    public void ShowLeaderboards()
    {
        GameService.OpenLeaderboardUI();
    }

    public void ShowAchievements()
    {
        GameService.OpenAchievementsUI();
    }

    /// <summary>
    /// Hides the menu buttons at once; the rest of the start runs over several frames in
    /// StartGameCoroutine.
    /// </summary>
    public void StartGame()
    {
        ButtonStart.SetActive(false);
        ButtonAchievements.SetActive(false);
        ButtonLeaderboards.SetActive(false);
        ButtonRateUs.SetActive(false);
        ButtonLike.SetActive(false);

        StartCoroutine(StartGameCoroutine());
    }

    public void PauseGame()
    {
        GameManager.Instance.PauseGame();
    }

    public void ResumeGame()
    {
        GameManager.Instance.ResumeGame();
    }

    /// <summary>
    /// Before the shared start sequence, this also hides the game-over menu and resets the dark
    /// overlay alpha that GameOverCoroutine raised.
    /// </summary>
    public void RestartGame()
    {
        GameOverMenu.SetActive(false);
        ButtonAchievements.SetActive(false);
        ButtonLeaderboards.SetActive(false);
        ButtonRateUs.SetActive(false);
        ButtonLike.SetActive(false);
        SpriteDark.alpha = 0f;

        StartCoroutine(StartGameCoroutine());
    }

    IEnumerator InitReklamCoroutine()
    {
        yield return null; // Wait for one frame to not overload startup

        // Caching here is what lets the hasInterstitial check in ShowAdCoroutine succeed later.
        Chartboost.cacheInterstitial(CBLocation.Default);

        InitAdmob();
    }

    /// <summary>
    /// Keeps the tip open for up to 5.5 seconds of scaled time, or until mKeepTipOpen is cleared,
    /// then plays the scale tween in reverse.
    /// </summary>
    IEnumerator ShowTipCoroutine()
    {
        if (null != mTipTween)
        {
            mTipTween.PlayForward();
            float time = 0;
            while (time < 5.5f)
            {
                if (!mKeepTipOpen)
                {
                    break;
                }

                // Time.deltaTime is scaled, so the 5.5 s count slows or stops with Time.timeScale.
                time += Time.deltaTime;
                yield return null;
            }

            mTipTween.PlayReverse();
        }
    }

    /// <summary>
    /// On the first start (state Initial) it fades to black, resets the cars, fades back in, waits
    /// 0.5 s and breaks the traffic and street lights. On a restart it only waits for the cars to
    /// finish rewinding, for at most 15 s, and a new tap ends the wait early. Both paths then call
    /// GameManager.StartGame and, 0.5 s later, ShowTipFirstTime.
    /// </summary>
    IEnumerator StartGameCoroutine()
    {
        MiscRoar.Instance.StopMusicIntro();
        MiscRoar.Instance.PlayMusicInGame();

        if (GameManager.Instance.GameState == GameManager.EnState.Initial)
        {
            // Darken screen
            yield return StartCoroutine(DarkenScreenCoroutine());
        }

        // Move cars to start points
        float lastTapTime = InputTap.Instance.LastTapTime;
        // The tap time is read before this call, so only taps made after the rewind begins can end
        // the wait below.
        RoadManager.Instance.MoveCarsToStart(true);

        if (GameManager.Instance.GameState == GameManager.EnState.Initial)
        {
            // Enlight screen slowly
            yield return StartCoroutine(EnlightScreenCoroutine());

            yield return new WaitForSeconds(0.5f);

            TrafficLightManager.Instance.MakeBroken();
            StreetLightManager.Instance.MakeBroken();
        }
        else
        {
            float seconds = 0f;
            // Example: with no taps and a rewind that never reports completion, seconds passes 15
            // after about 15 s of frames and the loop breaks. The checks run after the yield, so
            // once the loop is entered it always waits at least one frame.
            while (!RoadManager.Instance.IsRewindCompletedForAllCars)
            {
                seconds += Time.deltaTime;
                yield return null;

                if (seconds >= 15f)
                {
                    break;
                }

                // It means user wants to restart game
                if (lastTapTime < InputTap.Instance.LastTapTime)
                {
                    break;
                }
            }
        }

        GameManager.Instance.StartGame();

        yield return new WaitForSeconds(0.5f);
        ShowTipFirstTime();
    }

    /// <summary>
    /// Alpha rises 2 per second, so the fade takes about 0.5 s; the last assignment clamps the
    /// final frame's overshoot to exactly 1.
    /// </summary>
    IEnumerator DarkenScreenCoroutine()
    {
        SpriteInGameFade.alpha = 0f;
        SpriteInGameFade.gameObject.SetActive(true);
        while (SpriteInGameFade.alpha < 1f)
        {
            yield return null;

            SpriteInGameFade.alpha += 2f * Time.deltaTime;
        }

        SpriteInGameFade.alpha = 1f;
    }

    /// <summary>
    /// Mirrors DarkenScreenCoroutine: about 0.5 s down to 0, then the sprite is deactivated.
    /// </summary>
    IEnumerator EnlightScreenCoroutine()
    {
        SpriteInGameFade.alpha = 1f;
        while (SpriteInGameFade.alpha > 0f)
        {
            yield return null;

            SpriteInGameFade.alpha -= 2f * Time.deltaTime;
        }

        SpriteInGameFade.alpha = 0f;
        SpriteInGameFade.gameObject.SetActive(false);
    }

    /// <summary>
    /// Holds the intro for 1.5 s, then fades it at 1 alpha per second, which takes about 1 s,
    /// before deactivating it.
    /// </summary>
    IEnumerator FadeIntroCoroutine()
    {
        SpriteIntro.alpha = 1f;
        yield return new WaitForSeconds(1.5f);

        while (SpriteIntro.alpha > 0f)
        {
            yield return null;
            SpriteIntro.alpha -= Time.deltaTime;
        }

        SpriteIntro.alpha = 0f;
        SpriteIntro.gameObject.SetActive(false);
    }

    /// <summary>
    /// Called through GameManager.GameStateChanged. The pause, resume and tip buttons follow the
    /// Playing and Paused flags. In other states, including Initial, the menu buttons are left as
    /// they were. GameOver sets the saved-cars text and starts the overlay and ad coroutines. The
    /// banner is hidden only while playing.
    /// </summary>
    void OnGameStateChanged()
    {
        bool isPaused = GameManager.Instance.GameState == GameManager.EnState.Paused;
        bool isPlaying = GameManager.Instance.GameState == GameManager.EnState.Playing;

        ButtonPause.SetActive(isPlaying);
        ButtonResume.SetActive(isPaused);
        ButtonTip.SetActive(isPlaying);

        if (isPlaying)
        {
            ButtonAchievements.SetActive(false);
            ButtonLeaderboards.SetActive(false);
            ButtonRateUs.SetActive(false);
            ButtonLike.SetActive(false);
        }
        else if (isPaused)
        {
            ButtonAchievements.SetActive(true);
            ButtonLeaderboards.SetActive(true);
            ButtonRateUs.SetActive(true);
            ButtonLike.SetActive(true);
        }
        else if (GameManager.Instance.GameState == GameManager.EnState.GameOver)
        {
            var score = GameManager.Instance.Score;
            // Example: 0 or less gives "You saved no cars", 1 gives the singular, and 7 gives "You
            // saved 7 cars".
            if (score <= 0) LabelGameOverTip.text = "You saved no cars";
            else if (score == 1) LabelGameOverTip.text = "You saved 1 car";
            else LabelGameOverTip.text = string.Format("You saved {0} cars", score);

            StartCoroutine(GameOverCoroutine());
            StartCoroutine(ShowAdCoroutine());
        }

        if (isPlaying)
        {
            HideAdmob();
        }
        else
        {
            ShowAdmob();
        }
    }

    /// <summary>
    /// Waits 1.5 s, then raises the dark overlay at 0.5 per second up to 0.3 (about 0.6 s), then
    /// shows the game-over menu and the other buttons.
    /// </summary>
    IEnumerator GameOverCoroutine()
    {
        yield return new WaitForSeconds(1.5f);

        // Fade sprite dark
        SpriteDark.alpha = 0f;
        SpriteDark.gameObject.SetActive(true);
        while (SpriteDark.alpha < 0.3f)
        {
            yield return null;

            SpriteDark.alpha += 0.5f * Time.deltaTime;
        }

        SpriteDark.alpha = 0.3f;

        // Down menu
        GameOverMenu.SetActive(true);

        // Delayed menu
        ButtonAchievements.SetActive(true);
        ButtonLeaderboards.SetActive(true);
        ButtonRateUs.SetActive(true);
        ButtonLike.SetActive(true);
    }

    /// <summary>
    /// Runs 2 s after game over and shows nothing if the state has left GameOver, for example after
    /// a quick restart. A coin flip picks Chartboost when it has a cached ad. Otherwise, including
    /// when Chartboost is picked but has nothing cached, the Google interstitial is shown if it has
    /// loaded.
    /// </summary>
    IEnumerator ShowAdCoroutine()
    {
        yield return new WaitForSeconds(2f);

        if (GameManager.Instance.GameState == GameManager.EnState.GameOver)
        {
            bool showChartboost = false;
            if (UnityEngine.Random.Range(0f, 1f) < 0.5f)
            {
                showChartboost = true;
            }

            if (showChartboost && Chartboost.hasInterstitial(CBLocation.Default))
            {
                Chartboost.showInterstitial(CBLocation.Default);
            }
            else if (mInterstitialAd != null && mInterstitialAd.IsLoaded())
            {
                mInterstitialAd.Show();
            }
        }
    }
}
