// Plain stand-in, for this project, of the Unity player's frame loop and its static services:
// Time, Input, Application, Debug, PlayerPrefs and Random. Engine is the host side that the
// start drives: a new launch, frames, seconds of frames and key presses.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> Objects = new List<GameObject>();
        internal static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        internal static readonly HashSet<KeyCode> KeysDown = new HashSet<KeyCode>();
        static readonly Dictionary<(Type, string, int), MethodInfo> sMethods = new Dictionary<(Type, string, int), MethodInfo>();

        /// <summary>
        /// Set once Application.Quit is called.
        /// </summary>
        public static bool HasQuit { get; internal set; }

        internal static int FrameCount { get; private set; }

        /// <summary>
        /// A new launch: no objects, time at 0, time scale 1, Random seeded again, signed out.
        /// </summary>
        public static void Clear()
        {
            Objects.Clear();
            Coroutines.Clear();
            KeysDown.Clear();
            Physics.Clear();
            Time.Now = Time.UnscaledNow = 0;
            Time.deltaTime = 0;
            Time.timeScale = 1;
            Application.targetFrameRate = 0;
            Input.mousePosition = Vector3.zero;
            Random.Seed();
            Social.SignOut();
            HasQuit = false;
        }

        /// <summary>
        /// One frame at Application.targetFrameRate, 30 while it is unset.
        /// </summary>
        static float FrameSeconds
        {
            get { return 1f / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 30); }
        }

        public static void Frame()
        {
            float step = FrameSeconds;
            FrameCount++;
            Time.UnscaledNow += step;
            Time.deltaTime = step * Time.timeScale;
            Time.Now += Time.deltaTime;

            var behaviours = Object.FindObjectsOfType<MonoBehaviour>();
            foreach (var behaviour in behaviours)
            {
                Wake(behaviour);
            }
            foreach (var behaviour in behaviours)
            {
                if (!behaviour.Started && Runs(behaviour))
                {
                    behaviour.Started = true;
                    Call(behaviour, "Start");
                }
            }

            if (Time.timeScale > 0)
            {
                // FixedUpdate runs once per frame here, with the frame's deltaTime. Unity runs it
                // on its own fixed timestep, possibly several times in one frame.
                Each("FixedUpdate");
                Physics.Step();
                ResumeCoroutines(true);
            }
            Each("Update");
            ResumeCoroutines(false);
            KeysDown.Clear();
        }

        public static void Run(float seconds)
        {
            for (int i = (int)Math.Round(seconds / FrameSeconds); i > 0 && !HasQuit; i--)
            {
                Frame();
            }
        }

        /// <summary>
        /// The key is down for the next frame.
        /// </summary>
        public static void PressKey(KeyCode key)
        {
            KeysDown.Add(key);
        }

        internal static void Send(GameObject target, string methodName, object[] args)
        {
            foreach (var component in target.Components.ToArray())
            {
                if (component is MonoBehaviour behaviour)
                {
                    Call(behaviour, methodName, args);
                }
            }
        }

        /// <summary>
        /// An object switched on wakes its behaviours at once; one switched off stops their
        /// coroutines. Children that are switched on themselves go with it.
        /// </summary>
        internal static void Switched(GameObject target, bool active)
        {
            foreach (var component in target.Components)
            {
                if (component is MonoBehaviour behaviour)
                {
                    if (!active)
                    {
                        behaviour.StopAllCoroutines();
                    }
                    else if (!Wake(behaviour) && behaviour.enabled)
                    {
                        Call(behaviour, "OnEnable");
                    }
                }
            }
            foreach (var child in target.transform.Children.ToArray())
            {
                if (child.gameObject.activeSelf)
                {
                    Switched(child.gameObject, active);
                }
            }
        }

        /// <summary>
        /// Awake, then OnEnable when enabled, once for each behaviour.
        /// </summary>
        static bool Wake(MonoBehaviour behaviour)
        {
            if (behaviour.Awoken)
            {
                return false;
            }
            behaviour.Awoken = true;
            Call(behaviour, "Awake");
            if (behaviour.enabled)
            {
                Call(behaviour, "OnEnable");
            }
            return true;
        }

        static bool Runs(MonoBehaviour behaviour)
        {
            return behaviour.enabled && behaviour.gameObject.activeInHierarchy;
        }

        static void Each(string methodName)
        {
            foreach (var behaviour in Object.FindObjectsOfType<MonoBehaviour>())
            {
                if (behaviour.Started && Runs(behaviour))
                {
                    Call(behaviour, methodName);
                }
            }
        }

        static void ResumeCoroutines(bool afterPhysics)
        {
            Coroutines.RemoveAll(coroutine => coroutine.Done);
            foreach (var coroutine in Coroutines.ToArray())
            {
                coroutine.Resume(afterPhysics);
            }
        }

        static void Call(MonoBehaviour behaviour, string methodName, params object[] args)
        {
            var key = (behaviour.GetType(), methodName, args.Length);
            if (!sMethods.TryGetValue(key, out var method))
            {
                method = key.Item1.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (method != null && method.GetParameters().Length != args.Length)
                {
                    method = null;
                }
                sMethods[key] = method;
            }
            method?.Invoke(behaviour, BindingFlags.DoNotWrapExceptions, null, args, null);
        }
    }

    public static class Time
    {
        internal static double Now, UnscaledNow;

        public static float time
        {
            get { return (float)Now; }
        }

        public static float unscaledTime
        {
            get { return (float)UnscaledNow; }
        }

        public static float deltaTime { get; internal set; }
        public static float timeScale { get; set; } = 1;
    }

    public enum KeyCode
    {
        Escape
    }

    public static class Input
    {
        public static Vector3 mousePosition { get; set; }

        public static bool GetKeyDown(KeyCode key)
        {
            return Engine.KeysDown.Contains(key);
        }
    }

    public static class Application
    {
        public static int targetFrameRate { get; set; }

        public static void Quit()
        {
            // This stub only prints and sets HasQuit, and frames can still be run afterwards.
            // Unity shuts the player down.
            Console.WriteLine("quit");
            Engine.HasQuit = true;
        }

        public static void OpenURL(string url)
        {
            // This stub only prints the URL, while Unity opens it.
            Console.WriteLine("open " + url);
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }
    }

    /// <summary>
    /// Kept in a text file, a key=value line each: PLAYERPREFS_FILE, else playerprefs.txt in the
    /// working directory. Read at first use, written by Save.
    /// </summary>
    public static class PlayerPrefs
    {
        static string sPath;
        static Dictionary<string, string> sValues;

        static Dictionary<string, string> Values
        {
            get
            {
                if (sValues == null)
                {
                    sPath = Environment.GetEnvironmentVariable("PLAYERPREFS_FILE") ?? "playerprefs.txt";
                    sValues = new Dictionary<string, string>();
                    if (File.Exists(sPath))
                    {
                        foreach (var line in File.ReadAllLines(sPath))
                        {
                            int split = line.IndexOf('=');
                            if (split > 0)
                            {
                                sValues[line.Substring(0, split)] = line.Substring(split + 1);
                            }
                        }
                    }
                }
                return sValues;
            }
        }

        public static string GetString(string key)
        {
            return Values.TryGetValue(key, out var value) ? value : "";
        }

        public static void SetString(string key, string value)
        {
            Values[key] = value;
        }

        public static void Save()
        {
            var lines = new List<string>();
            foreach (var pair in Values)
            {
                lines.Add(pair.Key + "=" + pair.Value);
            }
            File.WriteAllLines(sPath, lines);
        }
    }

    public static class Random
    {
        static System.Random sRandom = new System.Random(1);

        internal static void Seed()
        {
            // A fixed seed of 1, so each launch repeats the same sequence. Unity seeds its
            // generator differently on each launch.
            sRandom = new System.Random(1);
        }

        /// <summary>
        /// From min up to, not including, max.
        /// </summary>
        public static int Range(int min, int max)
        {
            return min < max ? sRandom.Next(min, max) : min;
        }

        public static float Range(float min, float max)
        {
            // Never returns max, since NextDouble is below 1. Unity's float Range can return max.
            return min + (float)sRandom.NextDouble() * (max - min);
        }
    }
}
