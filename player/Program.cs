/*
 * Drives the game from text. Main sets the invariant culture and calls Start, which registers the
 * scenes and loads BufferScene. It then feeds each stdin line to Command until the game quits or
 * input ends, and finishes with Quit. Command turns a line into engine frames, simulated taps,
 * joystick, key and button input, reachability changes or pause events, and Tap finds its
 * component and method by reflection. Show gathers the state, camera, leaders, canvas tree, music
 * and GUI texts into one text snapshot.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;

/// <summary>
/// Does the Unity player's part: loads BufferScene, runs frames, turns typed lines into input and
/// shows the screen as text. See README.md for the commands.
/// </summary>
internal static class Program
{
    static int Main(string[] args)
    {
        // With the invariant culture, the numbers Show prints use '.' decimals on any machine.
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        Start(args.Contains("--cheats"));
        string line;
        // Application.quitting is checked first, so a quit command stops the loop before another
        // line is read.
        while (!Application.quitting && (line = Console.ReadLine()) != null)
        {
            // Redirected input is echoed, so each command appears in the output ahead of what it
            // prints.
            if (Console.IsInputRedirected && line.Trim().Length > 0) Console.WriteLine("> " + line.Trim());
            Command(line);
        }
        Quit();
        return 0;
    }

    internal static void Start(bool cheats)
    {
        Scenes.Register(cheats);
        Engine.Load("BufferScene");
    }

    /// <summary>Application.Quit if the game has not called it, OnApplicationQuit, and the prefs saved.</summary>
    internal static void Quit()
    {
        if (!Application.quitting) Application.Quit();
        Engine.Send(m => m.onApplicationQuit);
        PlayerPrefs.Save();
    }

    internal static void Command(string line)
    {
        line = line.Trim();
        if (line.Length == 0 || line.StartsWith("#")) return;
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // rest is the line after the first word with its inner spacing kept, so quoted arguments
        // may contain spaces.
        string rest = words.Length > 1 ? line.Substring(line.IndexOf(' ') + 1).Trim() : null;
        // A missing word raises IndexOutOfRangeException and an unparsable number raises
        // FormatException; both print bad command and the loop goes on.
        try
        {
            switch (words[0])
            {
                case "wait": Engine.Run(Number(words[1])); break;
                // tap UiManager.OnNameInputDeselect "Big Bird" gives the target
                // UiManager.OnNameInputDeselect and the argument "Big Bird" with its quotes; a tap
                // with no argument passes null.
                case "tap": Tap(words[1], words.Length > 2 ? rest.Substring(words[1].Length).Trim() : null); break;
                case "stick": Stick(Number(words[1]), Number(words[2])); break;
                case "key": Key(words[1], words.Length > 2 ? Number(words[2]) : 0f); break;
                case "net": Application.internetReachability = words[1] == "off" ? NetworkReachability.NotReachable : NetworkReachability.ReachableViaLocalAreaNetwork; break;
                case "pause": Engine.Send(m => m.onApplicationPause, true); break;
                case "resume": Engine.Send(m => m.onApplicationPause, false); break;
                case "show": Console.Write(Show()); break;
                case "quit": Application.Quit(); break;
                default: Console.WriteLine("unknown command: " + words[0]); break;
            }
        }
        catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException)
        {
            Console.WriteLine("bad command: " + line);
        }
    }

    static float Number(string word) { return float.Parse(word, CultureInfo.InvariantCulture); }

    /// <summary>Calls a public method of the scene's active component of that type, as its button or field would.</summary>
    static void Tap(string target, string arg)
    {
        string[] parts = target.Split('.');
        // The target must have the form Type.Method; the first component in Engine.behaviours
        // whose type name matches exactly, that is not destroyed and that is active in the
        // hierarchy is used.
        MonoBehaviour mb = parts.Length == 2 ? Engine.behaviours.FirstOrDefault(b => b.GetType().Name == parts[0] && !b.destroyed && b.gameObject.activeInHierarchy) : null;
        if (mb == null)
        {
            Console.WriteLine("no active component: " + parts[0]);
            return;
        }
        // One pair of surrounding quotes is stripped, so an argument of just two quotes becomes an
        // empty string.
        if (arg != null && arg.Length >= 2 && arg.StartsWith("\"") && arg.EndsWith("\"")) arg = arg.Substring(1, arg.Length - 2);
        MethodInfo[] methods = mb.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance).Where(m => m.Name == parts[1]).ToArray();
        // An overload with the matching parameter count wins; with no argument, a method with one
        // string parameter is the fallback and receives an empty string.
        MethodInfo method = methods.FirstOrDefault(m => m.GetParameters().Length == (arg == null ? 0 : 1))
            ?? methods.FirstOrDefault(m => arg == null && m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType == typeof(string));
        if (method == null)
        {
            Console.WriteLine("unknown method: " + target);
            return;
        }
        // Input fields whose onEdit names this target get the argument as their text before the
        // call, so the handler reads the typed value as it would after a real edit.
        foreach (MonoBehaviour b in Engine.behaviours)
            if (b is TMP_InputField input && input.onEdit == target) input.text = arg ?? "";
        // The argument is converted to the parameter's type, for example 2.5 for a float; a bad
        // number surfaces as a FormatException and prints bad command.
        object[] args = method.GetParameters().Length == 0 ? new object[0]
            : new[] { Convert.ChangeType(arg ?? "", method.GetParameters()[0].ParameterType, CultureInfo.InvariantCulture) };
        Engine.Call(mb, method, args);
    }

    static void Stick(float x, float y)
    {
        foreach (MonoBehaviour mb in Engine.behaviours)
            if (mb is FloatingJoystick stick) stick.Direction = new Vector2(x, y);
    }

    /// <summary>Presses a key for one frame, or holds a button for one frame or S seconds.</summary>
    static void Key(string name, float seconds)
    {
        // A KeyCode name is down for exactly one frame and then released for the given seconds, so
        // key Escape 2 runs one frame plus 2 seconds. Any other name is held as a button for the
        // whole time, or for one frame when seconds is 0.
        if (Enum.TryParse(name, out KeyCode key) && key != KeyCode.None)
        {
            Input.keysDown.Add(key);
            Engine.Frame();
            Input.keysDown.Clear();
            Engine.Run(seconds);
            return;
        }
        Input.buttonsHeld.Add(name);
        if (seconds > 0) Engine.Run(seconds); else Engine.Frame();
        Input.buttonsHeld.Remove(name);
    }

    /// <summary>
    /// The state, the main camera, the leaders still in the round, every active object under the canvas with the
    /// sprite its enabled image draws and its text, the looping music that plays and the GUI texts.
    /// </summary>
    internal static string Show()
    {
        var screen = new System.Text.StringBuilder();
        screen.AppendLine("state: " + (GameState.Instance == null ? "none" : GameState.Instance.GetState().ToString()));
        Camera cam = Camera.main;
        screen.AppendLine("camera: " + (cam == null ? "none" : cam.transform.position.ToString()));
        // Only leaders with survivalTime -1 and a name are listed, each as its name, its x and z
        // with two decimals, and curHealth.
        if (LevelManager.Instance != null)
            foreach (ParentController leader in LevelManager.Instance.parents)
                if (leader.survivalTime == -1 && leader.nameAndIcon != null)
                    screen.AppendLine(string.Format(CultureInfo.InvariantCulture, "leader: {0} ({1:F2}, {2:F2}) {3}", leader.nameAndIcon.name, leader.transform.position.x, leader.transform.position.z, leader.curHealth));
        // The canvas is the first live root object named Canvas; nothing under it is listed while
        // it is inactive.
        GameObject canvas = Engine.objects.FirstOrDefault(o => !o.destroyed && o.name == "Canvas" && o.transform.parent == null);
        if (canvas != null && canvas.activeInHierarchy)
            foreach (Transform child in canvas.transform) Describe(child.gameObject, 0, screen);
        var music = Engine.behaviours.OfType<AudioSource>().Where(a => !a.destroyed && a.loop && a.isPlaying).Select(a => a.clip.name).ToList();
        foreach (string clip in music.DefaultIfEmpty("off")) screen.AppendLine("music: " + clip);
        foreach (string text in GUI.texts) screen.AppendLine("gui: " + OneLine(text));
        return screen.ToString();
    }

    static void Describe(GameObject go, int depth, System.Text.StringBuilder screen)
    {
        // An inactive object hides its whole subtree.
        if (!go.activeSelf) return;
        string text = null;
        TextMeshProUGUI label = go.GetComponent<TextMeshProUGUI>();
        if (label != null && label.enabled) text = label.text;
        TMP_InputField field = go.GetComponent<TMP_InputField>();
        if (field != null) text = field.text;
        UnityEngine.UI.Image image = go.GetComponent<UnityEngine.UI.Image>();
        // An enabled image puts its sprite name in brackets ahead of any text, preferring the
        // override sprite, and prints [image] when it has no sprite; an input field's text
        // replaces a label's.
        if (image != null && image.enabled)
        {
            Sprite sprite = image.overrideSprite != null ? image.overrideSprite : image.sprite;
            text = "[" + (sprite != null ? sprite.name : "image") + "]" + (text == null ? "" : " " + text);
        }
        screen.AppendLine(new string(' ', depth * 2) + go.name + (text == null ? "" : ": " + OneLine(text)));
        foreach (Transform child in go.transform) Describe(child.gameObject, depth + 1, screen);
    }

    static string OneLine(string text) { return text.Replace("\n", " | "); }
}
