using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A new launch of the start's scene, driven through its command handler, with what it prints.
/// </summary>
public class Launch
{
    readonly StringWriter mOutput = new StringWriter();
    public readonly Scene Scene;

    /// <summary>
    /// Saved settings go to a file of this test run's own.
    /// </summary>
    [ModuleInitializer]
    internal static void UseOwnSettingsFile()
    {
        var file = Path.Combine(Path.GetTempPath(), "game-tests-" + Environment.ProcessId + ".txt");
        File.Delete(file);
        Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", file);
    }

    /// <summary>
    /// Settings as loaded at launch: first run or not, auto sign-in, no best score yet.
    /// </summary>
    public static void Settings(bool firstRun, bool autoSignIn)
    {
        Registry.IsGameFirstRun = firstRun;
        Registry.AutoSignIn = autoSignIn;
        Registry.BestScore = 0;
    }

    public Launch(bool firstRun = true)
    {
        Settings(firstRun, true);
        Console.SetOut(mOutput);
        Scene = new Scene();
    }

    public string Output
    {
        get { return mOutput.ToString(); }
    }

    /// <summary>
    /// Carries out the commands; returns what they printed.
    /// </summary>
    public string Do(params string[] commands)
    {
        int from = mOutput.GetStringBuilder().Length;
        foreach (var command in commands)
        {
            Scene.Command(command);
        }
        return Output.Substring(from);
    }

    public string Tap(CarAI car)
    {
        var position = car.transform.position;
        return Do(FormattableString.Invariant($"tap {position.x} {position.z}"));
    }

    /// <summary>
    /// Runs frames until the condition holds, for at most the given seconds.
    /// </summary>
    public bool Until(Func<bool> condition, float seconds)
    {
        for (int frame = (int)(seconds * 30); frame > 0 && !condition(); frame--)
        {
            Engine.Frame();
        }
        return condition();
    }

    public bool Is(GameManager.EnState state)
    {
        return Scene.GameManager.GameState == state;
    }

    /// <summary>
    /// The intro, then the Start button, up to the state Playing.
    /// </summary>
    public void Start()
    {
        Do("wait 3", "click start");
        Assert.True(Until(() => Is(GameManager.EnState.Playing), 3));
    }

    /// <summary>
    /// Plays as a player who holds the north- and south-bound cars back before the junction by
    /// tapping them, until the condition holds.
    /// </summary>
    public bool HoldWayB(Func<bool> condition, float seconds)
    {
        for (float time = 0; time < seconds; time += 0.5f)
        {
            foreach (var car in Scene.Cars)
            {
                float z = car.transform.position.z, heading = car.transform.forward.z;
                if (car.IsCarActive && car.Speed > 1 && Math.Abs(heading) > 0.9f && z * heading < 0 && Math.Abs(z) > 14 && Math.Abs(z) < 40)
                {
                    Tap(car);
                }
            }
            if (Until(condition, 0.5f))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Runs the start as a process of its own on the settings file, with the commands as input.
    /// </summary>
    public static string RunStart(string settingsFile, string commands)
    {
        var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Example.dll"))
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
        };
        start.Environment["PLAYERPREFS_FILE"] = settingsFile;
        using (var process = Process.Start(start))
        {
            process.StandardInput.Write(commands);
            process.StandardInput.Close();
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return output;
        }
    }
}
