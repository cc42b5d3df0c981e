using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the game as the start program does (its own scene builders, a fresh data folder, Random
/// seeded), drives it with the commands' input and reads what the game computed.
/// </summary>
public abstract class GameTest : IDisposable
{
    static readonly TextWriter console = Console.Out;
    readonly StringWriter output = new StringWriter();
    protected readonly string dataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

    /// <summary>Launches on the saved ints given and waits past the loading screen to the menu.</summary>
    protected void Launch(bool cheats = false, params (string key, int value)[] saved)
    {
        Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", dataPath);
        Engine.Reset();
        foreach (var pref in saved) PlayerPrefs.SetInt(pref.key, pref.value);
        if (saved.Length > 0) PlayerPrefs.Save();
        UnityEngine.Random.InitState(7);
        BackendVariables.m_StoreController = null;
        BackendVariables.m_StoreExtensionProvider = null;
        Console.SetOut(output);
        Program.Start(cheats);
        Wait(4);
    }

    /// <summary>Quits as the quit command does, then launches again on the same data folder.</summary>
    protected void Relaunch(bool cheats = false)
    {
        Program.Quit();
        Launch(cheats);
    }

    protected static void Wait(float seconds) { Engine.Run(seconds); }

    /// <summary>Starts a round of the given length; the inspector's is 120 s.</summary>
    protected static void StartRound(int playTime = 120)
    {
        Level.playTime = playTime;
        Do("tap UiManager.StartGame");
    }

    /// <summary>Runs frames until the condition holds, doing the step before each; false after the time given.</summary>
    protected static bool Until(Func<bool> done, Action step, float seconds = 5f)
    {
        for (int i = 0; i < seconds * 30; i++)
        {
            if (done()) return true;
            step();
            Engine.Frame();
        }
        return done();
    }

    protected string SavedPrefs { get { return File.ReadAllText(Path.Combine(dataPath, "playerprefs.json")); } }
    protected static void Do(string command) { Program.Command(command); }
    protected static string Screen { get { return Program.Show(); } }
    protected string Printed { get { return output.ToString(); } }
    protected static LevelManager Level { get { return LevelManager.Instance; } }
    protected static ParentController Player { get { return LevelManager.Instance.parents[0]; } }
    protected static GameStates State { get { return GameState.Instance.GetState(); } }

    public void Dispose()
    {
        Console.SetOut(console);
        Engine.Reset();
        try { Directory.Delete(dataPath, true); } catch (IOException) { }
    }
}
