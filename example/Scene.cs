/*
 * Builds a four-lane crossroads and the game's managers in code, then drives them from typed
 * commands. The constructor resets the engine and lays out each lane from the LaneSpawns and
 * LaneYaws tables through LanePoint and LaneRotation. Children are attached with Child and
 * colliders with Box, and each object is placed last. One frame at the end lets the behaviours
 * wake and start. Command then parses a line and either advances time, fakes a touch or key,
 * clicks a button from mButtons if it is on screen, or prints the state with Show.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// The engine's part: builds the objects that the game's Unity scene would hold and wires their
/// fields, then turns typed commands into frames, touches, key presses and button clicks.
/// Metres; y is up; the junction is at the origin; cars keep right.
/// </summary>
public class Scene
{
    const string TipText = "Traffic needs your help!\nStop cars by tapping on them.";

    /// <summary>
    /// The lanes: spawn point 100 from the centre, facing in; east-, west-, north- and south-bound.
    /// </summary>
    static readonly Vector3[] LaneSpawns = { new Vector3(-100, 0, -2), new Vector3(100, 0, 2), new Vector3(2, 0, -100), new Vector3(-2, 0, 100) };
    /// <summary>
    /// Yaw in degrees for each lane, matched by index with LaneSpawns and LightNames. 90 turns the
    /// forward axis to +x, so lane 0, spawning at x = -100, faces the centre. 270, 0 and 180 face
    /// -x, +z and -z for the other three spawns.
    /// </summary>
    static readonly float[] LaneYaws = { 90, 270, 0, 180 };
    static readonly string[] LightNames = { "WayA_Light1", "WayA_Light2", "WayB_Light1", "WayB_Light2" };

    public readonly GameManager GameManager;
    public readonly GuiController Gui;
    public readonly MiscRoar Roar;
    public readonly StreetLightManager StreetLights;
    public readonly List<TrafficLight> TrafficLights = new List<TrafficLight>();
    public readonly List<CarAI> Cars = new List<CarAI>();
    readonly GameObject mTouchArea, mFpsButton, mFpsCounter;
    /// <summary>
    /// Maps each click command name to the button object that must be on screen and the
    /// GuiController method that the click runs.
    /// </summary>
    readonly Dictionary<string, (GameObject Button, Action Click)> mButtons;

    public Scene()
    {
        // Reset first, so a new Scene starts from an empty world, zero time and the same random
        // seed.
        Engine.Clear();

        var camera = new GameObject("Camera").AddComponent<Camera>();
        // 100 above the junction, pitched 90 degrees to look straight down on the x-z plane.
        Place(camera.gameObject, new Vector3(0, 100, 0), Quaternion.Euler(90, 0, 0));
        mTouchArea = new GameObject("TouchArea");
        mTouchArea.AddComponent<InputTap>();

        GameManager = new GameObject("GameManager").AddComponent<GameManager>();
        GameManager.GameStateChanged += () => Console.WriteLine("state " + GameManager.GameState);
        var spawnPoints = new Transform[LaneSpawns.Length];
        for (int lane = 0; lane < LaneSpawns.Length; lane++)
        {
            // LanePoint(lane, -100) is the lane's spawn entry itself, e.g. (-100, 0, -2) for lane
            // 0.
            spawnPoints[lane] = Place(new GameObject("SpawnPoint" + (lane + 1)), LanePoint(lane, -100), LaneRotation(lane)).transform;
            TrafficLights.Add(BuildTrafficLight(lane));
            // A trigger 3 wide and 4 high across the lane, 30 beyond the centre on the exit side,
            // e.g. (30, 0, -2) for lane 0.
            var check = new GameObject("Checkpoint" + (lane + 1)) { layer = GameManager.CarCheckLayerId };
            check.AddComponent<CarCheck>();
            Box(check, new Vector3(0, 2, 0), new Vector3(3, 4, 1), true);
            Place(check, LanePoint(lane, 30), LaneRotation(lane));
            // Two cars per lane, 10 and 18 behind the spawn point, so the 4.5-long bodies stand
            // 3.5 apart. Cars.Count + 1 numbers them 1 to 8 in lane order, with lane 0 holding
            // cars 1 and 2.
            Cars.Add(BuildCar(Cars.Count + 1, lane, -110));
            Cars.Add(BuildCar(Cars.Count + 1, lane, -118));
        }
        // Made after the cars, so that each car takes its parked place as its start point before
        // the first spawn.
        new GameObject("RoadManager").AddComponent<RoadManager>().SpawnPoints = spawnPoints;
        // Lanes 0 and 1 (east- and west-bound) form way A, and lanes 2 and 3 (north- and
        // south-bound) form way B, the same split as LightNames.
        var lights = new GameObject("TrafficLightManager").AddComponent<TrafficLightManager>();
        lights.WayA_Light1 = TrafficLights[0];
        lights.WayA_Light2 = TrafficLights[1];
        lights.WayB_Light1 = TrafficLights[2];
        lights.WayB_Light2 = TrafficLights[3];

        var street = new GameObject("StreetLightManager");
        StreetLights = street.AddComponent<StreetLightManager>();
        StreetLights.StreetLights = new[] { Child("StreetLight1", street).AddComponent<LensFlare>(), Child("StreetLight2", street).AddComponent<LensFlare>() };

        var roar = new GameObject("MiscRoar");
        Roar = roar.AddComponent<MiscRoar>();
        Roar.CrashEffect = Child("CrashEffect", roar, false);
        Roar.SelectCarEffect = Child("SelectCarEffect", roar).AddComponent<ParticleSystem>();
        Roar.SelectCarEffect2 = Child("SelectCarEffect2", Roar.SelectCarEffect.gameObject).AddComponent<ParticleSystem>();
        Roar.SoundHornShort1 = new AudioClip { name = "horn" };
        Roar.SoundCrash1 = new AudioClip { name = "crash" };
        Roar.SoundCarSkid = new AudioClip { name = "skid" };
        Roar.SoundTrafficLightBroken = new AudioClip { name = "lights broken" };
        Roar.MusicIntro = Child("MusicIntro", roar).AddComponent<AudioSource>();
        Roar.MusicInGame = Child("MusicInGame", roar).AddComponent<AudioSource>();
        // Play on awake.
        Roar.MusicIntro.Play();

        var gui = new GameObject("GUI");
        Gui = gui.AddComponent<GuiController>();
        // Start and the four menu buttons begin on screen. Pause, Resume and Tip begin hidden, so
        // the click command refuses them until they are shown.
        Gui.ButtonStart = Child("Start", gui);
        Gui.ButtonPause = Child("Pause", gui, false);
        Gui.ButtonResume = Child("Resume", gui, false);
        Gui.ButtonTip = Child("Tip", gui, false);
        Gui.ButtonLeaderboards = Child("Leaderboards", gui);
        Gui.ButtonAchievements = Child("Achievements", gui);
        Gui.ButtonRateUs = Child("RateUs", gui);
        Gui.ButtonLike = Child("Like", gui);
        Gui.TipWindow = Child("TipWindow", gui);
        // The window is active but at zero scale. Played forward, its TweenScale grows the scale
        // over 0.3 s, which Show prints as the x scale: at 30 frames a second that is about 0.33
        // after three frames.
        Gui.TipWindow.transform.localScale = Vector3.zero;
        var tween = Gui.TipWindow.AddComponent<TweenScale>();
        tween.duration = 0.3f;
        Gui.TipWindowLabel = Child("TipWindowLabel", Gui.TipWindow).AddComponent<UILabel>();
        Gui.TipWindowLabel.text = TipText;
        Gui.LabelQuitConfirmation = Child("QuitHint", gui, false);
        Gui.SpriteIntro = Child("SpriteIntro", gui).AddComponent<UISprite>();
        Gui.SpriteDark = Child("SpriteDark", gui, false).AddComponent<UISprite>();
        Gui.SpriteInGameFade = Child("SpriteInGameFade", gui, false).AddComponent<UISprite>();
        Gui.GameOverMenu = Child("GameOverMenu", gui, false);
        // Restart lives under the inactive game-over menu, so it is not activeInHierarchy, and
        // click refuses it until the menu is shown.
        var restart = Child("Restart", Gui.GameOverMenu);
        Gui.LabelGameOverTip = Child("LabelGameOverTip", Gui.GameOverMenu).AddComponent<UILabel>();
        Gui.LabelScore = Child("LabelScore", gui).AddComponent<UILabel>();

        mFpsCounter = Child("FpsCounter", gui);
        mFpsCounter.AddComponent<UILabel>();
        mFpsCounter.AddComponent<HudFps>();
        // Switched off only after its components are added. Show prints the fps label only while
        // this counter is on, and the fps command double-clicks the hidden button that holds it.
        mFpsCounter.SetActive(false);
        mFpsButton = Child("FpsHiddenButton", gui);
        mFpsButton.AddComponent<FpsHiddenButton>().FpsCounter = mFpsCounter;

        mButtons = new Dictionary<string, (GameObject, Action)>
        {
            { "start", (Gui.ButtonStart, Gui.StartGame) },
            { "pause", (Gui.ButtonPause, Gui.PauseGame) },
            { "resume", (Gui.ButtonResume, Gui.ResumeGame) },
            { "restart", (restart, Gui.RestartGame) },
            { "tip", (Gui.ButtonTip, Gui.ShowTip) },
            { "leaderboards", (Gui.ButtonLeaderboards, Gui.ShowLeaderboards) },
            { "achievements", (Gui.ButtonAchievements, Gui.ShowAchievements) },
            { "rate", (Gui.ButtonRateUs, Gui.RateUs) },
            { "like", (Gui.ButtonLike, Gui.Facebook) },
        };

        // One frame, so each behaviour gets Awake, OnEnable and Start before the first command is
        // read.
        Engine.Frame();
    }

    /// <summary>
    /// Carries out one command; false once the game ends.
    /// </summary>
    public bool Command(string line)
    {
        // A blank or all-space line gives no words and falls to the empty case, which does
        // nothing.
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        try
        {
            switch (words.Length == 0 ? "" : words[0])
            {
                case "":
                    break;
                case "wait":
                    // Seconds become a whole number of frames: wait 2 at the default 30 frames a
                    // second runs 60 frames.
                    Engine.Run(Number(words[1]));
                    break;
                case "click":
                    Click(words[1]);
                    break;
                case "tap":
                    // The typed X and Z each become the mouse position shifted by 120, so tap 0 0
                    // sets (120, 120, 0). Press and release are sent back to back, with no frame
                    // between them.
                    Input.mousePosition = new Vector3(Number(words[1]) + 120, Number(words[2]) + 120, 0);
                    mTouchArea.SendMessage("OnPress", true);
                    mTouchArea.SendMessage("OnPress", false);
                    break;
                case "back":
                    // The key is down only for the next frame, so one frame is run here for Update
                    // to see it. That frame also clears the key again.
                    Engine.PressKey(KeyCode.Escape);
                    Engine.Frame();
                    break;
                case "fps":
                    mFpsButton.SendMessage("OnDoubleClick");
                    break;
                case "show":
                    Show();
                    break;
                case "quit":
                    return false;
                default:
                    throw new FormatException();
            }
        }
        catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException)
        {
            // Reached for an unknown command or button name, a missing argument (words[1] out of
            // range) or an unreadable number. Other exceptions still propagate.
            Console.WriteLine("commands: wait S, click NAME, tap X Z, back, fps, show, quit");
        }
        // Also false once the game itself has called Application.Quit, so that Main stops reading.
        return !Engine.HasQuit;
    }

    void Click(string name)
    {
        if (!mButtons.TryGetValue(name, out var button))
        {
            throw new FormatException();
        }
        // A button that is hidden, or sits under a hidden parent, cannot be clicked. Its method
        // runs at once, without a frame.
        if (button.Button.activeInHierarchy)
        {
            button.Click();
        }
        else
        {
            Console.WriteLine(name + " is not on the screen");
        }
    }

    /// <summary>
    /// Prints what the screen would show.
    /// </summary>
    void Show()
    {
        Console.WriteLine("state " + GameManager.GameState + ", score label " + Gui.LabelScore.text);
        Console.WriteLine("game over label: " + (Gui.GameOverMenu.activeInHierarchy ? Gui.LabelGameOverTip.text : "off"));
        var shown = new List<string>();
        foreach (var pair in mButtons)
        {
            if (pair.Value.Button.activeInHierarchy)
            {
                shown.Add(pair.Key);
            }
        }
        Console.WriteLine("buttons: " + string.Join(" ", shown));
        Console.WriteLine("fades: intro " + Fade(Gui.SpriteIntro) + ", dark " + Fade(Gui.SpriteDark) + ", in-game " + Fade(Gui.SpriteInGameFade));
        Console.WriteLine("tip window scale " + Gui.TipWindow.transform.localScale.x.ToString("F2", CultureInfo.InvariantCulture) + (Gui.LabelQuitConfirmation.activeSelf ? ", quit hint shown" : ""));
        if (mFpsCounter.activeSelf)
        {
            Console.WriteLine("fps label: " + mFpsCounter.GetComponent<UILabel>().text);
        }
        var colours = new List<string>();
        foreach (var light in TrafficLights)
        {
            colours.Add(light.name + " " + light.Current);
        }
        // Street light brightness is read from the first flare only.
        Console.WriteLine("traffic lights: " + string.Join(", ", colours) + "; street lights " + StreetLights.StreetLights[0].brightness.ToString("F2", CultureInfo.InvariantCulture));
        foreach (var car in Cars)
        {
            Console.WriteLine(car.name + ": " + (!car.gameObject.activeSelf ? "off" : car.IsCarActive ? "driving" : "idle") + " at " + car.transform.position
                + ", speed " + car.Speed.ToString("F1", CultureInfo.InvariantCulture) + (car.StopLights.activeSelf ? ", stop lights" : ""));
        }
    }

    static string Fade(UISprite sprite)
    {
        // Uses activeSelf, so a sprite counts as shown even when it sits under a hidden parent.
        return sprite.gameObject.activeSelf ? sprite.alpha.ToString("F2", CultureInfo.InvariantCulture) : "off";
    }

    static float Number(string text)
    {
        // Invariant culture, so 0.5 parses the same under any locale. Bad text throws
        // FormatException, which Command catches.
        return float.Parse(text, CultureInfo.InvariantCulture);
    }

    static Vector3 LanePoint(int lane, float fromCentre)
    {
        // Moves 100 + fromCentre along the lane's forward from its spawn point, so fromCentre is
        // the signed distance from the junction in the direction of travel. For lane 0, -10 gives
        // (-10, 0, -2), 30 gives (30, 0, -2) and -100 gives the spawn point.
        return LaneSpawns[lane] + LaneRotation(lane) * new Vector3(0, 0, 100 + fromCentre);
    }

    static Quaternion LaneRotation(int lane)
    {
        return Quaternion.Euler(0, LaneYaws[lane], 0);
    }

    /// <summary>
    /// A traffic light 10 before the junction, with a blocker across its lane.
    /// </summary>
    static TrafficLight BuildTrafficLight(int lane)
    {
        var go = new GameObject(LightNames[lane]);
        var light = go.AddComponent<TrafficLight>();
        light.Red = Child("Red", go).AddComponent<LensFlare>();
        light.Yellow = Child("Yellow", go).AddComponent<LensFlare>();
        light.Green = Child("Green", go).AddComponent<LensFlare>();
        light.ParticlesForBroke = Child("ParticlesForBroke", go, false);
        light.Blocker = Child("Blocker", go);
        // The blocker is a trigger box across the lane, 3 wide and 4 high, the same shape as a
        // checkpoint.
        Box(light.Blocker, new Vector3(0, 2, 0), new Vector3(3, 4, 1), true);
        // Placed only after every child is attached, because Child needs the parent still at the
        // origin and unturned. BuildCar keeps the same order.
        Place(go, LanePoint(lane, -10), LaneRotation(lane));
        return light;
    }

    /// <summary>
    /// A car parked on its lane, behind the spawn point, facing in.
    /// </summary>
    static CarAI BuildCar(int number, int lane, float fromCentre)
    {
        var go = new GameObject("car " + number) { layer = GameManager.CarLayerId };
        // With VehicleController's maxBrakeForce of 10000, full brake takes 10000 / 1000 = 10 off
        // the speed each second.
        go.AddComponent<Rigidbody>().mass = 1000;
        Box(go, new Vector3(0, 0.5f, 0), new Vector3(2, 1.5f, 4.5f), false);
        go.AddComponent<EVP.VehicleController>();
        var car = go.AddComponent<CarAI>();
        // RayPoint sits 2.6 ahead of the centre, just past the front of the 4.5-long body at 2.25.
        // EmergencyStopCOM lies 1 further forward than DailyCOM.
        car.RayPoint = Child("RayPoint", go, true, new Vector3(0, 0.6f, 2.6f)).transform;
        car.DailyCOM = Child("DailyCOM", go, true, new Vector3(0, 0.3f, 0)).transform;
        car.EmergencyStopCOM = Child("EmergencyStopCOM", go, true, new Vector3(0, 0.3f, 1)).transform;
        car.StopLights = Child("StopLights", go, false);
        car.LightLeft = Child("LightLeft", go).AddComponent<Light>();
        car.LightRight = Child("LightRight", go).AddComponent<Light>();
        var tap = Child("Tap", go);
        tap.layer = GameManager.CarTapLayerId;
        // A trigger on CarTapLayerId, wider and longer than the solid 2 by 4.5 body.
        Box(tap, new Vector3(0, 1, 0), new Vector3(4, 3, 7), true);
        Place(go, LanePoint(lane, fromCentre), LaneRotation(lane));
        return car;
    }

    /// <summary>
    /// A child made while its parent is still at the origin, unturned.
    /// </summary>
    static GameObject Child(string name, GameObject parent, bool active = true, Vector3 localPosition = default)
    {
        var go = new GameObject(name);
        go.transform.parent = parent.transform;
        go.transform.localPosition = localPosition;
        go.SetActive(active);
        return go;
    }

    static GameObject Place(GameObject go, Vector3 position, Quaternion rotation)
    {
        go.transform.position = position;
        go.transform.rotation = rotation;
        return go;
    }

    static void Box(GameObject go, Vector3 center, Vector3 size, bool trigger)
    {
        var box = go.AddComponent<BoxCollider>();
        box.center = center;
        box.size = size;
        box.isTrigger = trigger;
    }
}
