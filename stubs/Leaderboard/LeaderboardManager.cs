// Stand-in for the AppAdvisory leaderboard plug-in, on Unity's local Social platform instead of a leaderboard service.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace AppAdvisory.social
{
    public static class LeaderboardManager
    {
        /// <summary>Signs the local user in and records it, as the service's sign-in does.</summary>
        public static void Init()
        {
            Social.Authenticate();
            PlayerPrefs.SetInt("GoogleLeaderboardsLoggedIn", 1);
            Console.WriteLine("[leaderboard] signed in " + Social.localUser.userName);
        }

        public static void ReportScore(int score)
        {
            bool reported = Social.ReportScore(score);
            Console.WriteLine(reported ? "[leaderboard] reported " + score : "[leaderboard] not signed in");
        }

        public static void ShowLeaderboardUI()
        {
            List<IScore> scores = Social.Board();
            if (scores.Count == 0) Console.WriteLine("[leaderboard] no scores");
            for (int i = 0; i < scores.Count; i++)
                Console.WriteLine("[leaderboard] " + (i + 1) + " " + Social.localUser.userName + " " + scores[i].value);
        }
    }
}
