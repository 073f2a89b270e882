/*
 * Each fact builds a fresh game, either through Launch or as a bare GameManager, drives it with
 * scene commands, single frames or direct calls, and asserts on state, timings or printed text.
 * The tests share static state: Registry settings, the console writer, Time and the engine's
 * objects. That is why each test resets them first and why the assembly turns parallel test runs
 * off.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using EnState = GameManager.EnState;

/// <summary>
/// The rules that the jobs rest on.
/// </summary>
public class RuleTests
{
    [Fact]
    public void EncoderDecoderGivesIntsFloatsAndListsBackAndTheDefaultForEmptyOrMalformedText()
    {
        Assert.Equal(42, EncoderDecoder.DecodeInt(EncoderDecoder.EncodeInt(42), 0));
        Assert.Equal(0.25f, EncoderDecoder.DecodeFloat(EncoderDecoder.EncodeFloat(0.25f), 1));
        Assert.Equal(new List<int> { 3, 1, 2 }, EncoderDecoder.DecodeListInt(EncoderDecoder.EncodeListInt(new List<int> { 3, 1, 2 })));
        Assert.Equal(new List<string> { "a", "b" }, EncoderDecoder.DecodeListString(EncoderDecoder.EncodeListString(new List<string> { "a", "b" })));

        // Empty text, text that is not an encoded value, and encoded text that is not a number all
        // fall back to the default argument.
        Assert.Equal("default", EncoderDecoder.Decode("", "default"));
        Assert.Equal(5, EncoderDecoder.DecodeInt("%%", 5));
        Assert.Equal(2f, EncoderDecoder.DecodeFloat(EncoderDecoder.Encode("two"), 2f));
    }

    [Fact]
    public void ACarStopsFor4Then2ThenAbout133SecondsATapDuringAStopUsesNoneAndAFourthIsRefused()
    {
        var game = new Launch(firstRun: false);
        game.Start();
        // The active car nearest the origin.
        var car = game.Scene.Cars.Where(c => c.IsCarActive).OrderBy(c => c.transform.position.magnitude).First();
        var controller = car.GetComponent<EVP.VehicleController>();
        // Taps the car, then runs frames until its throttle is non-zero again or 6 seconds pass,
        // and returns the stop's length. At tapAgainAfter seconds it taps once more; that tap must
        // be accepted, and MaxValue keeps it from repeating.
        float Stopped(float tapAgainAfter)
        {
            float start = Time.time;
            Assert.True(car.ClickCar());
            game.Do("wait 0.1");
            while (controller.throttleInput == 0 && Time.time - start < 6)
            {
                if (Time.time - start >= tapAgainAfter)
                {
                    Assert.True(car.ClickCar());
                    tapAgainAfter = float.MaxValue;
                }
                Engine.Frame();
            }
            return Time.time - start;
        }

        // An extra tap one second into the first stop leaves that stop at about 4 seconds. The
        // next two stops still last about 2 and about 1.33 seconds, so the extra tap used none of
        // them.
        Assert.InRange(Stopped(1), 3.95f, 4.15f);
        Assert.InRange(Stopped(float.MaxValue), 1.95f, 2.15f);
        Assert.InRange(Stopped(float.MaxValue), 1.28f, 1.48f);
        Assert.False(car.ClickCar());
        // The refused fourth tap, sent as a tap command at the car's x and z, leaves the selection
        // effect red.
        game.Tap(car);
        Assert.Equal(Color.red, game.Scene.Roar.SelectCarEffect.startColor);
    }

    [Fact]
    public void ASpawnNeverTakesOneOfTheLastThreePointsNorOneWithACarOnIt()
    {
        var game = new Launch();
        var points = RoadManager.Instance.SpawnPoints;
        var used = new List<int>();
        var spawned = new HashSet<CarAI>();
        // Each car spawned is taken 50 on at once, so that no point stays taken by a car.
        bool Record()
        {
            // spawned.Add is true only the first time a car is seen, so each spawn is recorded
            // once, as the index of its nearest spawn point. Record always returns false, so Until
            // stops only on its other condition or its time limit.
            foreach (var car in game.Scene.Cars.Where(c => c.IsCarActive && spawned.Add(c)))
            {
                used.Add(Enumerable.Range(0, points.Length).OrderBy(i => Vector3.Distance(points[i].position, car.transform.position)).First());
                car.transform.position += car.transform.forward * 50;
            }
            return false;
        }
        game.Do("wait 0.1");
        Record();
        var free = Enumerable.Range(0, points.Length).Except(used).ToArray();
        // A box on the car layer stands on the first spawn point that no car has used yet.
        var parked = new GameObject("parked car") { layer = GameManager.CarLayerId };
        parked.AddComponent<BoxCollider>().size = new Vector3(2, 1.5f, 4.5f);
        parked.transform.position = points[free[0]].position;

        Assert.True(game.Until(() => Record() || used.Count > 2, 2.5f));
        // With used[2] equal to free[1], the third spawn skipped free[0], the point with the box
        // on it.
        Assert.Equal(free[1], used[2]);
        parked.SetActive(false);
        game.Until(Record, 8);
        Assert.True(used.Count >= 7);
        // From the fifth spawn on, no spawn reuses any of the three points used just before it.
        Assert.All(Enumerable.Range(4, used.Count - 4), i => Assert.DoesNotContain(used[i], used.GetRange(i - 3, 3)));
    }

    [Fact]
    public void TheRayBrakesBehindACarInTheLaneGoesOnForACrossingCarAndIgnoresACheckpoint()
    {
        var game = new Launch();
        game.Do("wait 0.1");
        var car = game.Scene.Cars.First(c => c.IsCarActive);
        var other = game.Scene.Cars.First(c => !c.IsCarActive);
        var controller = car.GetComponent<EVP.VehicleController>();
        // East-bound, 12 m/s, with the other car 12 further on; the lane's checkpoint is at x = 30.
        float Brake(float x, float otherYaw)
        {
            // Sets the car and the other car, waits 0.1 s and returns the car's brake input.
            car.transform.position = new Vector3(x, 1.1f, -2);
            car.transform.rotation = Quaternion.Euler(0, 90, 0);
            car.Rigidbody.velocity = new Vector3(12, 0, 0);
            other.transform.position = new Vector3(x + 12, 1.1f, -2);
            other.transform.rotation = Quaternion.Euler(0, otherYaw, 0);
            game.Do("wait 0.1");
            return controller.brakeInput;
        }

        Assert.Equal(1, Brake(40, 90));
        // A yaw of 0 points the other car north, across the lane.
        Assert.Equal(0, Brake(40, 0));
        // At x = 22 the other car is at 34, past the checkpoint at 30. Brake input stays 0.
        Assert.Equal(0, Brake(22, 90));
    }

    [Fact]
    public void TheQuitHintHidesAfter3SecondsAndABackAfterThatDoesNotQuit()
    {
        var game = new Launch();
        var hint = game.Scene.Gui.LabelQuitConfirmation;
        game.Do("wait 4", "back", "wait 2.9");
        Assert.True(hint.activeSelf);
        game.Do("wait 0.2");
        Assert.False(hint.activeSelf);

        // Command returns true, yet the hint shows again and no quit is reported, because the
        // first back's hint has already lapsed.
        Assert.True(game.Scene.Command("back"));
        Assert.True(hint.activeSelf);
    }

    [Fact]
    public void TheGameOverLabelSaysNoCarsOneCarOrNCars()
    {
        var game = new Launch(firstRun: false);
        var manager = game.Scene.GameManager;
        foreach (var (score, label) in new[] { (0, "You saved no cars"), (1, "You saved 1 car"), (3, "You saved 3 cars") })
        {
            // Reusing one manager: each label matching the exact score shows that StartGame reset
            // the score.
            manager.StartGame();
            for (int i = 0; i < score; i++)
            {
                manager.IncreaseScore();
            }
            manager.GameOver();
            Assert.Equal(label, game.Scene.Gui.LabelGameOverTip.text);
        }
    }

    [Fact]
    public void AchievementsAndANewBestAreReportedAtTheirThresholdsAndOnlyWhenSignedIn()
    {
        // Sets sign-in, captures the console, empties the engine and adds a bare GameManager. It
        // runs one frame before StartGame, plays the given score and seconds, then ends the round
        // and returns what was printed.
        string Round(bool signedIn, int score, float seconds)
        {
            Launch.Settings(false, signedIn);
            var output = new StringWriter();
            Console.SetOut(output);
            Engine.Clear();
            var manager = new GameObject("GameManager").AddComponent<GameManager>();
            Engine.Frame();
            manager.StartGame();
            for (int i = 0; i < score; i++)
            {
                manager.IncreaseScore();
            }
            Engine.Run(seconds);
            manager.GameOver();
            return output.ToString();
        }

        // Signed out, nothing is printed, yet 120 is still kept as the best score.
        Assert.Equal("", Round(false, 120, 181));
        Assert.Equal(120, Registry.BestScore);
        // 4 cars and 59.5 s fall short of both the 5-car and the 1-minute thresholds.
        Assert.Equal("signed in\nscore 4 reported to leaderboard_saved_cars\n", Round(true, 4, 59.5f));
        Assert.Equal("signed in\nscore 49 reported to leaderboard_saved_cars\nachievement achievement_save_5_cars unlocked\n"
            + "achievement achievement_survive_1_min unlocked\n", Round(true, 49, 179.5f));
        // EndsWith, since the earlier lines of this round's output include the 5-car achievement.
        Assert.EndsWith("achievement achievement_save_50_cars unlocked\nachievement achievement_save_120_cars unlocked\nachievement achievement_survive_1_min unlocked\n"
            + "achievement achievement_survive_3_min unlocked\n", Round(true, 120, 180.5f));
    }

    [Fact]
    public void NoInterstitialWhenTheRoundRestartsWithin2SecondsOfTheGameOver()
    {
        var game = new Launch(firstRun: false);
        game.Start();
        game.Scene.GameManager.GameOver();
        game.Do("wait 1");
        game.Scene.Gui.RestartGame();

        // The restart came 1 s after the game over, so no interstitial is printed in the next 1.5
        // s.
        Assert.DoesNotContain("interstitial shown", game.Do("wait 1.5"));
    }

    [Fact]
    public void ATapEndsTheWaitForTheCarsToComeBackAtOnce()
    {
        var game = new Launch(firstRun: false);
        game.Start();
        game.Do("wait 5");
        game.Scene.GameManager.GameOver();
        game.Do("wait 2.5", "click restart", "wait 0.2");
        // Even after the restart click, the state stays GameOver while the round waits for the
        // cars.
        Assert.True(game.Is(EnState.GameOver));

        // A tap at any point, here 60 60, ends that wait within 0.1 s.
        game.Do("tap 60 60", "wait 0.1");
        Assert.True(game.Is(EnState.Playing));
    }
}
