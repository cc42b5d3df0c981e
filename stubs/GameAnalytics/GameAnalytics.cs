// Stand-in for the GameAnalytics SDK: prints each event.
using System;

namespace GameAnalyticsSDK
{
    public enum GAProgressionStatus { Start, Complete, Fail }

    public static class GameAnalytics
    {
        /// <summary>
        /// The real SDK starts a session here; this only prints.
        /// </summary>
        public static void Initialize() { Console.WriteLine("[analytics] initialize"); }

        public static void NewProgressionEvent(GAProgressionStatus progressionStatus, string progression01)
        {
            Console.WriteLine("[analytics] " + progressionStatus + " " + progression01);
        }

        public static void NewProgressionEvent(GAProgressionStatus progressionStatus, string progression01, int score)
        {
            Console.WriteLine("[analytics] " + progressionStatus + " " + progression01 + " " + score);
        }
    }
}
