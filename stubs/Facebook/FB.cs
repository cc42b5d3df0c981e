// Stand-in for the Facebook SDK: Init marks it initialised and calls back; ActivateApp prints a line.
using System;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public delegate void HideUnityDelegate(bool isUnityShown);

    public static class FB
    {
        static FB()
        {
            Engine.resets.Add(() => IsInitialized = false);
        }

        public static bool IsInitialized { get; private set; }

        public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity)
        {
            IsInitialized = true;
            onInitComplete?.Invoke();
        }

        public static void ActivateApp() { Console.WriteLine("[facebook] activate app"); }
    }
}
