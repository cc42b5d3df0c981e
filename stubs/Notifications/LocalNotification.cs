// Stand-in for the U3DNative local notifications plug-in: keeps the scheduled notifications and prints each change.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace U3DNative
{
    public static class LocalNotification
    {
        /// <summary>Scheduled notifications by id: delay and text.</summary>
        internal static readonly Dictionary<int, string> scheduled = new Dictionary<int, string>();

        static LocalNotification()
        {
            Engine.resets.Add(scheduled.Clear);
        }

        public static void SendNotification(int id, long delayMs, string title, string message, Color32 bgColor, bool sound, bool vibrate, bool lights, string bigIcon)
        {
            scheduled[id] = delayMs + ": " + title + " - " + message;
            Console.WriteLine("[notification] " + id + " in " + scheduled[id]);
        }

        public static void CancelNotification(int id)
        {
            scheduled.Remove(id);
            Console.WriteLine("[notification] cancel " + id);
        }
    }
}
