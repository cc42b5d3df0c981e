// Stand-in for the Android toast plug-in: prints the toast.
using System;

namespace ToastPlugin
{
    public static class ToastHelper
    {
        public static void ShowToast(string text, bool isLong) { Console.WriteLine("[toast] " + text); }
    }
}
