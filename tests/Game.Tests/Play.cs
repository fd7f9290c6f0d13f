using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>Test helper: boots the game's scene through the start's builder and acts as the player would.</summary>
public static class Play
{
    /// <summary>What the game logged since the last Boot.</summary>
    public static readonly List<string> Log = new List<string>();

    static Play()
    {
        Debug.Logged += line => { lock (Log) Log.Add(line); };
    }

    /// <summary>A fresh world with its own data folder, the scene built, and the first frames run.</summary>
    public static void Boot()
    {
        string dir = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("GAME_DATA_DIR", dir);
        EngineLoop.ResetWorld();
        lock (Log) Log.Clear();
        SceneBuilder.Start();
        EngineLoop.Step(3);
    }

    /// <summary>The active buttons whose label reads the given text.</summary>
    public static Button[] Buttons(string label)
        => UnityEngine.Object.FindObjectsByType<Button>(FindObjectsSortMode.None)
            .Where(b => b.GetComponentsInChildren<Text>().Any(t => t.text == label)).ToArray();

    /// <summary>Presses the one active button labelled so, then runs a few frames.</summary>
    public static void Click(string label)
    {
        Button[] found = Buttons(label);
        if (found.Length != 1) throw new InvalidOperationException($"{found.Length} buttons labelled '{label}'");
        found[0].onClick.Invoke();
        EngineLoop.Step(3);
    }
}
