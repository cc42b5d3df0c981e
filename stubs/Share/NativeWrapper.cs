// Stand-in for the native share sheet plug-in: prints what would be shared.
using System;

namespace UnityNativeShareKit
{
    public static class NativeWrapper
    {
        public static void ShareScreenshotAndText(string text, string path, bool showShareDialog, string dialogTitle)
        {
            Console.WriteLine("[share] " + text + " " + path);
        }
    }
}
