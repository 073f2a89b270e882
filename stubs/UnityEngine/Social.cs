// Plain stand-in, for this project, of Unity's games-service API: signing in always succeeds,
// the best score of each leaderboard and the unlocked achievements are kept until signing out,
// and the service's screens print what is kept.
using System;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        bool authenticated { get; }

        void Authenticate(Action<bool> callback);
    }
}

namespace UnityEngine
{
    public static class Social
    {
        class LocalUser : ILocalUser
        {
            public bool authenticated { get; set; }

            public void Authenticate(Action<bool> callback)
            {
                authenticated = true;
                Console.WriteLine("signed in");
                callback(true);
            }
        }

        static readonly LocalUser sUser = new LocalUser();
        static readonly SortedDictionary<string, long> sScores = new SortedDictionary<string, long>();
        static readonly List<string> sAchievements = new List<string>();

        public static ILocalUser localUser
        {
            get { return sUser; }
        }

        internal static void SignOut()
        {
            sUser.authenticated = false;
            sScores.Clear();
            sAchievements.Clear();
        }

        public static void ReportScore(long score, string board, Action<bool> callback)
        {
            if (!sScores.TryGetValue(board, out var best) || score > best)
            {
                sScores[board] = score;
            }
            Console.WriteLine("score " + score + " reported to " + board);
            callback(true);
        }

        public static void ReportProgress(string achievementId, double progress, Action<bool> callback)
        {
            if (progress >= 100 && !sAchievements.Contains(achievementId))
            {
                sAchievements.Add(achievementId);
                Console.WriteLine("achievement " + achievementId + " unlocked");
            }
            callback(true);
        }

        public static void ShowLeaderboardUI()
        {
            Console.WriteLine("leaderboards:" + (sScores.Count == 0 ? " none" : ""));
            foreach (var pair in sScores)
            {
                Console.WriteLine("  " + pair.Key + " " + pair.Value);
            }
        }

        public static void ShowAchievementsUI()
        {
            Console.WriteLine("achievements: " + (sAchievements.Count == 0 ? "none" : string.Join(", ", sAchievements)));
        }
    }
}
