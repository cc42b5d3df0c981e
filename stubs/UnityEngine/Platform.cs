// Stand-in for Unity's platform services: PlayerPrefs, Application, settings, Input, Debug, Gizmos, GUI and SceneManager.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>Kept in a file under Application.persistentDataPath, read at first use, written by Save and at quit.</summary>
    public static class PlayerPrefs
    {
        sealed class Store
        {
            public Dictionary<string, int> ints = new Dictionary<string, int>();
            public Dictionary<string, float> floats = new Dictionary<string, float>();
            public Dictionary<string, string> strings = new Dictionary<string, string>();
        }

        static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };
        static Store store;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "playerprefs.json"); } }

        static Store Data
        {
            get
            {
                if (store == null)
                    store = File.Exists(FilePath) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(FilePath), options) : new Store();
                return store;
            }
        }

        internal static void Reset() { store = null; }

        static void Remove(string key)
        {
            Data.ints.Remove(key); Data.floats.Remove(key); Data.strings.Remove(key);
        }

        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue) { return Data.ints.TryGetValue(key, out int v) ? v : defaultValue; }
        public static void SetInt(string key, int value) { Remove(key); Data.ints[key] = value; }
        public static float GetFloat(string key, float defaultValue) { return Data.floats.TryGetValue(key, out float v) ? v : defaultValue; }
        public static void SetFloat(string key, float value) { Remove(key); Data.floats[key] = value; }
        public static string GetString(string key, string defaultValue) { return Data.strings.TryGetValue(key, out string v) ? v : defaultValue; }
        public static void SetString(string key, string value) { Remove(key); Data.strings[key] = value; }
        public static bool HasKey(string key) { return Data.ints.ContainsKey(key) || Data.floats.ContainsKey(key) || Data.strings.ContainsKey(key); }

        public static void Save()
        {
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Data, options));
        }
    }

    public enum NetworkReachability { NotReachable, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        internal static bool quitting;

        /// <summary>This is a player build.</summary>
        public static bool isEditor { get { return false; } }
        public static NetworkReachability internetReachability { get; internal set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        /// <summary>
        /// This starts at 0 here and Reset returns it to 0, whereas Unity's default is -1, which
        /// leaves the platform's own rate in place.
        /// </summary>
        public static int targetFrameRate { get; set; }

        /// <summary>The folder that PERSISTENT_DATA_PATH names, else ./save; it exists, as on a device.</summary>
        public static string persistentDataPath
        {
            get { return Directory.CreateDirectory(Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH") ?? "save").FullName; }
        }

        /// <summary>
        /// This only prints the address, whereas Unity opens it with the system's browser or
        /// handler.
        /// </summary>
        public static void OpenURL(string url) { Console.WriteLine("[app] open " + url); }

        public static void Quit()
        {
            Console.WriteLine("[app] quit");
            quitting = true;
        }

        internal static void Reset()
        {
            quitting = false;
            targetFrameRate = 0;
            internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        }
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; }
    }

    public static class RenderSettings
    {
        public static bool fog { get; set; }
    }

    public enum KeyCode { None = 0, Escape = 27 }

    /// <summary>Keys pressed this frame and buttons held, as the player reads them from its commands.</summary>
    public static class Input
    {
        internal static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        internal static readonly HashSet<string> buttonsHeld = new HashSet<string>();

        public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }
        /// <summary>
        /// A name that is never held just gives false here, whereas Unity throws an
        /// ArgumentException for a button that is not set up in its Input Manager.
        /// </summary>
        public static bool GetButton(string buttonName) { return buttonsHeld.Contains(buttonName); }

        internal static void Reset() { keysDown.Clear(); buttonsHeld.Clear(); }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
        public static void Break() { Console.WriteLine("[debug] break"); }
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawRay(Vector3 from, Vector3 direction) { }
    }

    public static class GUI
    {
        /// <summary>The text areas drawn in the last frame's OnGUI.</summary>
        internal static readonly List<string> texts = new List<string>();

        /// <summary>
        /// Nothing is drawn or edited here: the text is recorded and returned as given, whereas
        /// Unity draws the area and returns what the user typed into it.
        /// </summary>
        public static string TextArea(Rect position, string text)
        {
            texts.Add(text);
            return text;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>At the end of the frame, every root not kept is destroyed and the scene's registered builder runs.</summary>
        public static void LoadSceneAsync(string sceneName) { Engine.LoadScene(sceneName); }
    }
}
