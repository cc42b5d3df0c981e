// Stand-in for the Unity Ads service: every placement is ready once initialised, and each ad shown is watched to its end.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
    }

    public static class Advertisement
    {
        static bool initialized;

        static Advertisement()
        {
            Engine.resets.Add(() => initialized = false);
        }

        public static void Initialize(string gameId)
        {
            initialized = true;
            Console.WriteLine("[ads] initialize " + gameId);
        }

        public static bool IsReady(string placementId) { return initialized; }

        public static void Show(string placementId) { Show(placementId, null); }

        /// <summary>Reports the ad, and a frame later calls back Finished.</summary>
        public static void Show(string placementId, ShowOptions showOptions)
        {
            Console.WriteLine("[ad] " + placementId);
            Action<ShowResult> callback = showOptions?.resultCallback;
            if (callback != null) Engine.NextFrame(() => callback(ShowResult.Finished));
        }
    }
}
