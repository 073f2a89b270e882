/*
 * Runs the game headless through Launch and checks each job as a player would see it. A test
 * either builds a Launch and drives it with commands such as "wait", "click", "tap" and "back", or
 * runs Launch.RunStart over a settings file and a newline-separated script. Assertions look at
 * scene objects and at the console lines the stubs print for music, sounds, signing in, scores,
 * states and labels. Timings in the asserts are sums of the waits before them, so changing one
 * wait shifts every later expectation in that test.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using EnLight = TrafficLight.EnLight;
using EnState = GameManager.EnState;

/// <summary>
/// One test for each job of the game, run as a player runs it.
/// </summary>
public class JobTests
{
    [Fact]
    public void LaunchPlaysTheIntroSignsInShowsTheBestAndSetsUpAdsAFrameLater()
    {
        // Each "show" prints the screen state. The regex expects the intro fade at 1.00 after the
        // first show, a banner shown and hidden before the second, which is still at 1.00, and a
        // value starting with 0 half a second later.
        var output = Launch.RunStart(Path.GetTempFileName(), "show\nwait 1.4\nshow\nwait 0.5\nshow\n");

        Assert.Matches(@"^music MusicIntro plays\nsigned in\nstate Initial, score label 0\n(.*\n)*fades: intro 1\.00(.*\n)*banner shown\nbanner hidden\n(.*\n)*fades: intro 1\.00(.*\n)*fades: intro 0\.", output);
    }

    [Fact]
    public void TwoCarsSpawnEvery2SecondsAndDrive()
    {
        var game = new Launch();
        game.Do("wait 0.1");
        Assert.Equal(2, game.Scene.Cars.Count(car => car.IsCarActive));

        game.Do("wait 2.2");
        var driving = game.Scene.Cars.Where(car => car.IsCarActive).ToArray();
        Assert.Equal(4, driving.Length);
        // Of the four active cars at 2.3 s, exactly two must be faster than 3 and inside 95 units
        // of the origin.
        Assert.Equal(2, driving.Count(car => car.Speed > 3 && car.transform.position.magnitude < 95));
    }

    [Fact]
    public void WayAGoes14SecondsWayB10WithYellowBetweenAndCarsWaitAtRed()
    {
        var game = new Launch();
        var lights = game.Scene.TrafficLights;

        game.Do("wait 1.6");
        // The first two lights belong to way A and the last two to way B. A light's blocker is
        // active exactly while that light holds its cars.
        Assert.Equal(new[] { EnLight.Green, EnLight.Green, EnLight.Red, EnLight.Red }, lights.Select(light => light.Current));
        Assert.Equal(new[] { false, false, true, true }, lights.Select(light => light.Blocker.activeSelf));

        // At 1.6 + 12.5 = 14.1 s every light is yellow with its blocker up, and some car stands
        // still on a lane at |x| 2 within 20 units of the crossing.
        game.Do("wait 12.5");
        Assert.Equal(new[] { EnLight.Yellow, EnLight.Yellow, EnLight.Yellow, EnLight.Yellow }, lights.Select(light => light.Current));
        Assert.All(lights, light => Assert.True(light.Blocker.activeSelf));
        Assert.Contains(game.Scene.Cars, car => car.IsCarActive && car.Speed < 0.1f && Mathf.Abs(car.transform.position.x) == 2 && Mathf.Abs(car.transform.position.z) < 20);

        game.Do("wait 1.5");
        // Way B turns green at 15.6 s and hands back to way A by 25.6 s, giving the 14 and 10
        // second phases with yellow between.
        Assert.Equal(new[] { EnLight.Red, EnLight.Red, EnLight.Green, EnLight.Green }, lights.Select(light => light.Current));

        game.Do("wait 10");
        Assert.Equal(new[] { EnLight.Green, EnLight.Green, EnLight.Red, EnLight.Red }, lights.Select(light => light.Current));
    }

    [Fact]
    public void StartDarkensSendsCarsBackBreaksTheLightsAndShowsTheTipOnTheFirstRun()
    {
        var game = new Launch();
        var gui = game.Scene.Gui;
        Assert.Contains("music MusicIntro stops\nmusic MusicInGame plays\n", game.Do("wait 3", "click start"));
        Assert.False(gui.ButtonStart.activeSelf);

        game.Do("wait 0.6");
        Assert.True(gui.SpriteInGameFade.gameObject.activeSelf);
        // Within 0.6 s of the click every car has been sent more than 109 units from the origin
        // while the fade is up.
        Assert.All(game.Scene.Cars, car => Assert.True(car.transform.position.magnitude > 109));

        Assert.Contains("sound lights broken at (0.0, 0.0, 0.0)\nstate Playing\n", game.Do("wait 1.5"));
        Assert.All(game.Scene.TrafficLights, light => Assert.True(light.Current == EnLight.Broken && !light.Blocker.activeSelf && light.ParticlesForBroke.activeSelf));
        Assert.True(game.Scene.StreetLights.StreetLights[0].brightness < 5);
        Assert.False(gui.SpriteInGameFade.gameObject.activeSelf);

        game.Do("wait 1");
        Assert.Equal(1f, gui.TipWindow.transform.localScale.x);
    }

    [Fact]
    public void ATapOverACarInPlayStopsItAndItFlashesAndHonksInTheLastSecond()
    {
        // With firstRun false no tip opens, and tapping a car before Start must leave the select
        // effect under its home parent.
        var game = new Launch(firstRun: false);
        var effect = game.Scene.Roar.SelectCarEffect;
        var home = effect.transform.parent;
        game.Tap(game.Scene.Cars.First(car => car.IsCarActive));
        Assert.Same(home, effect.transform.parent);
        game.Start();
        game.Do("wait 2");
        var tapped = game.Scene.Cars.First(car => car.IsCarActive && car.Speed > 7);

        Assert.StartsWith("sound skid at", game.Tap(tapped));
        Assert.Same(tapped.transform, effect.transform.parent);
        Assert.Equal(Color.white, effect.startColor);
        game.Do("wait 1");
        Assert.True(tapped.Speed < 0.1f);

        // Within 3 s the stopped car's left light reaches 9 and the last printed line is the horn
        // at its position. It drives again within 1.2 s more, and a tap at screen point 60, 60
        // prints nothing.
        Assert.True(game.Until(() => tapped.LightLeft.intensity == 9, 3));
        Assert.EndsWith("sound horn at " + tapped.transform.position + "\n", game.Output);
        Assert.True(game.Until(() => tapped.Speed > 0.1f, 1.2f));
        Assert.Equal("", game.Do("tap 60 60"));
    }

    [Fact]
    public void EachCarThroughACheckpointInPlayAddsOne()
    {
        var game = new Launch(firstRun: false);
        game.Start();

        // The score has to become positive within 20 s while way B is held, and the label must
        // show the same 1 after 0.3 s.
        Assert.True(game.HoldWayB(() => game.Scene.GameManager.Score > 0, 20));
        game.Do("wait 0.3");
        Assert.Equal(1, game.Scene.GameManager.Score);
        Assert.Equal("1", game.Scene.Gui.LabelScore.text);
    }

    [Fact]
    public void TwoCarsCollidingInPlayEndTheRoundAndANewBestIsSaved()
    {
        var game = new Launch(firstRun: false);
        var gui = game.Scene.Gui;
        game.Start();
        Assert.True(game.HoldWayB(() => game.Scene.GameManager.Score > 0, 20));

        Assert.True(game.Until(() => game.Is(EnState.GameOver), 40));
        int score = game.Scene.GameManager.Score;
        Assert.True(game.Scene.Roar.CrashEffect.activeSelf);
        // StartsWith "car" covers both the singular and the plural wording.
        Assert.StartsWith("You saved " + score + " car", gui.LabelGameOverTip.text);
        Assert.False(gui.GameOverMenu.activeSelf);
        game.Do("wait 2.2");
        Assert.True(gui.GameOverMenu.activeSelf && gui.ButtonLeaderboards.activeSelf);
        Assert.Equal(0.3f, gui.SpriteDark.alpha);
        // In order: the state change, a banner, the score report, the crash sound, then a line
        // ending in the interstitial.
        Assert.Matches("state GameOver\nbanner shown\nscore " + score + " reported to leaderboard_saved_cars\n(.*\n)*sound crash at .*\n(.*\n)*.*interstitial shown\n", game.Output);
        // The best score is stored encoded under key "5". The default -1 cannot equal a score, so
        // a missing or undecodable value fails this check.
        Assert.Equal(score, EncoderDecoder.DecodeInt(PlayerPrefs.GetString("5"), -1));
    }

    [Fact]
    public void RestartReplaysTheCarsBackAndStartsOnceAllAreBack()
    {
        var game = new Launch(firstRun: false);
        // Two cars a lane, parked 10 and 18 behind its spawn point.
        float FromStart(CarAI car)
        {
            int index = game.Scene.Cars.IndexOf(car);
            var point = RoadManager.Instance.SpawnPoints[index / 2];
            return Vector3.Distance(car.transform.position, point.position - point.forward * (index % 2 == 0 ? 10 : 18));
        }
        game.Start();
        var cars = game.Scene.Cars;
        var driven = new float[cars.Count];
        var last = cars.Select(c => c.transform.position).ToArray();
        Assert.True(game.Until(() =>
        {
            // Sums each car's distance per check, leaving out jumps of 2 units or more, so the car
            // picked below is the one that drove the farthest on the road.
            for (int i = 0; i < cars.Count; i++)
            {
                float step = Vector3.Distance(last[i], last[i] = cars[i].transform.position);
                driven[i] += step < 2 ? step : 0;
            }
            return game.Is(EnState.GameOver);
        }, 40));

        var car = cars[System.Array.IndexOf(driven, driven.Max())];
        game.Do("wait 2.5");
        var stoppedAt = car.transform.position;
        // 0.2 s after restart the menu is gone and the car is still within 3 units of where it
        // stopped. By 1 s it is over 10 away while the state is still GameOver, since play only
        // resumes once every car is back.
        game.Do("click restart", "wait 0.2");
        Assert.False(game.Scene.Gui.GameOverMenu.activeSelf);
        Assert.True(Vector3.Distance(stoppedAt, car.transform.position) < 3);
        game.Do("wait 0.8");
        Assert.True(Vector3.Distance(stoppedAt, car.transform.position) > 10);
        Assert.True(game.Is(EnState.GameOver));

        Assert.True(game.Until(() => game.Is(EnState.Playing), 15));
        // Every active car must end within 1.5 units of its parked slot.
        Assert.All(game.Scene.Cars.Where(c => c.gameObject.activeSelf), c => Assert.True(FromStart(c) < 1.5f));
    }

    [Fact]
    public void PauseStopsTimeAndShowsTheMenuAndResumeGoesOn()
    {
        var game = new Launch(firstRun: false);
        var gui = game.Scene.Gui;
        game.Start();

        Assert.StartsWith("state Paused\n", game.Do("click pause"));
        var positions = game.Scene.Cars.Select(car => car.transform.position).ToArray();
        game.Do("wait 1");
        // With time stopped, positions must match exactly after a full second of waiting.
        Assert.Equal(positions, game.Scene.Cars.Select(car => car.transform.position));
        Assert.True(gui.ButtonResume.activeSelf && gui.ButtonRateUs.activeSelf && !gui.ButtonPause.activeSelf);

        Assert.StartsWith("state Playing\n", game.Do("click resume"));
        Assert.Equal(1, Time.timeScale);
        // During play, "back" pauses instead of showing the quit hint.
        Assert.StartsWith("state Paused\n", game.Do("back"));
    }

    [Fact]
    public void BackOutsidePlayShowsTheQuitHintAndASecondBackWithin3SecondsQuits()
    {
        var game = new Launch();
        game.Do("wait 4", "back");
        Assert.True(game.Scene.Gui.LabelQuitConfirmation.activeSelf);

        game.Do("wait 2");
        // The second back comes 2 s after the first, inside the 3 s window. Command returns false
        // and the last line printed is "quit".
        Assert.False(game.Scene.Command("back"));
        Assert.EndsWith("quit\n", game.Output);
    }

    [Fact]
    public void TheTipButtonOpensTheTipFor5AndAHalfSecondsOrUntilASecondPress()
    {
        var game = new Launch(firstRun: false);
        var window = game.Scene.Gui.TipWindow.transform;
        game.Start();

        game.Do("click tip", "wait 0.4");
        // The window opens within 0.4 s, is still open at 5.4 s and shut at 5.9 s. A second press
        // 0.4 s after opening shuts it early.
        Assert.Equal(1f, window.localScale.x);
        game.Do("wait 5");
        Assert.Equal(1f, window.localScale.x);
        game.Do("wait 0.5");
        Assert.Equal(0f, window.localScale.x);

        game.Do("click tip", "wait 0.4", "click tip", "wait 0.4");
        Assert.Equal(0f, window.localScale.x);
    }

    [Fact]
    public void LinksOpenTheirAddressesAndTheScreensShowTheGamesService()
    {
        var game = new Launch();

        // Two links opened, then the empty leaderboard and achievement screens printed by the
        // Social stub.
        Assert.Equal("open market://details?id=com.example.game\nopen https://www.facebook.com/sample.game.page\nleaderboards: none\nachievements: none\n",
            game.Do("click rate", "click like", "click leaderboards", "click achievements"));
    }

    [Fact]
    public void RegistrySavesEncodedSettingsThatDecodeBackAndMalformedOnesGiveTheDefault()
    {
        new Launch();
        Registry.BestScore = 7;
        Registry.Save();

        // The stored text must differ from the plain number, and decoding must give 7 back.
        Assert.NotEqual("7", PlayerPrefs.GetString("5"));
        Assert.Equal(7, EncoderDecoder.DecodeInt(PlayerPrefs.GetString("5"), 0));
        Assert.Equal(0, EncoderDecoder.DecodeInt(PlayerPrefs.GetString("17"), 1));
        PlayerPrefs.SetString("5", "not encoded!");
        // With a default of 0, a malformed value here must come back as 0.
        Assert.Equal(0, EncoderDecoder.DecodeInt(PlayerPrefs.GetString("5"), 0));
    }

    [Fact]
    public void TheBestScoreSurvivesANewLaunchAndAnUndecodableOneGivesTheDefault()
    {
        var settings = Path.GetTempFileName();
        // After start, forty rounds each wait half a second and tap screen points 2, -24 and -2,
        // 24. A final 40 s wait leads to game over. The regex takes the first nonzero score
        // reported.
        var play = "wait 3\nclick start\nwait 2\n" + string.Concat(Enumerable.Repeat("wait 0.5\ntap 2 -24\ntap -2 24\n", 40)) + "wait 40\n";
        var best = System.Text.RegularExpressions.Regex.Match(Launch.RunStart(settings, play), "score ([1-9][0-9]*) reported").Groups[1].Value;

        Assert.Contains("signed in\nstate Initial, score label " + best + "\n", Launch.RunStart(settings, "show\n"));
        // Inserting "!" right after the key "5=" in the settings file makes the stored best
        // undecodable, so the next launch shows 0.
        File.WriteAllText(settings, File.ReadAllText(settings).Replace("\n5=", "\n5=!"));
        Assert.Contains("state Initial, score label 0\n", Launch.RunStart(settings, "show\n"));
    }

    [Fact]
    public void ADoubleClickTogglesTheFpsCounterThatShowsTheAverageEveryHalfSecond()
    {
        var game = new Launch();
        game.Do("fps", "wait 0.4");
        // 0.4 s after the toggle the label is still empty. By 0.6 s it shows its first half-second
        // average.
        Assert.Contains("fps label: \n", game.Do("show"));
        game.Do("wait 0.2");
        Assert.Contains("fps label: 30.00 FPS\n", game.Do("show"));

        game.Do("fps");
        Assert.DoesNotContain("fps label", game.Do("show"));
    }

    [Fact]
    public void BrokenStreetLightsDimHoldBrightenAndStay3To6Seconds()
    {
        var game = new Launch(firstRun: false);
        var light = game.Scene.StreetLights.StreetLights[0];
        game.Start();

        // The broken light reaches 1 within a second and holds it for at least 0.4 s. It then
        // reaches 5 within 1.2 s, holds it for at least 2.9 s, and drops below 5 within 3.2 s
        // more, so it stays at 5 for 2.9 to 6.1 s.
        Assert.True(game.Until(() => light.brightness == 1, 1));
        game.Do("wait 0.4");
        Assert.Equal(1, light.brightness);
        Assert.True(game.Until(() => light.brightness == 5, 1.2f));
        game.Do("wait 2.9");
        Assert.Equal(5, light.brightness);
        Assert.True(game.Until(() => light.brightness < 5, 3.2f));
    }
}
