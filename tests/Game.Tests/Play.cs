using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

/// <summary>Test helper: boots the game's scene through the start's builder and acts as the player would.</summary>
public static class Play
{
    /// <summary>What the game logged since the last Boot.</summary>
    public static readonly List<string> Log = new List<string>();

    static Play()
    {
        Debug.Logged += line => { lock (Log) Log.Add(line); };
        // Until a test starts the server stand-in, the game's server host points at a closed loopback port.
        MapServerHost(9);
    }

    static void MapServerHost(int port)
        => Environment.SetEnvironmentVariable("WEB_HOSTS", new Uri(SupabaseConfig.SUPABASE_URL).Host + "=127.0.0.1:" + port);

    /// <summary>A fresh world with its own data folder, the scene built, and the first frames run.</summary>
    public static void Boot()
    {
        string dir = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("GAME_DATA_DIR", dir);
        EngineLoop.ResetWorld();
        UnityEngine.Random.InitState(1);
        SupabaseClient.SetAuthToken(null);
        lock (Log) Log.Clear();
        SceneBuilder.Start();
        EngineLoop.Step(3);
    }

    /// <summary>Starts the game server stand-in on a free loopback port and points the game and the wallet SDK at it.</summary>
    public static GameServer.Server StartServer()
    {
        var server = new GameServer.Server();
        server.Start();
        MapServerHost(server.Port);
        Environment.SetEnvironmentVariable("SOLANA_RPC_URL", server.BaseUrl);
        return server;
    }

    /// <summary>
    /// Runs frames until the condition holds; false after the real seconds. While a web request is out,
    /// the simulated clock keeps real speed, so the game's timers don't outrun the server's answer.
    /// </summary>
    public static bool Until(Func<bool> condition, double realSeconds = 15)
    {
        var clock = System.Diagnostics.Stopwatch.StartNew();
        while (!condition())
        {
            if (clock.Elapsed.TotalSeconds > realSeconds) return false;
            EngineLoop.Step(1);
            System.Threading.Thread.Sleep(EngineLoop.PendingIO > 0 ? (int)(EngineLoop.FrameStep * 1000) : 1);
        }
        return true;
    }

    /// <summary>
    /// Boots and signs in from the title; the server's state for the wallet is set before the client
    /// first pulls it. Returns once the hub holds the pulled state: stats, inventory and the guild's.
    /// </summary>
    public static GameServer.PlayerState SignIn(GameServer.Server server, Action<GameServer.PlayerState> setUp = null)
    {
        Boot();
        Click("CONNECT WALLET");
        Assert.True(Until(() => Buttons("ACCEPT").Length == 1));
        GameServer.PlayerState player = server.Player(WalletManager.Instance.WalletAddress);
        setUp?.Invoke(player);
        bool statsPulled = false;
        PlayerStats.Instance.OnStatsChanged += () => statsPulled = true;
        Click("ACCEPT");
        Assert.True(Until(() => WalletManager.Instance.IsAuthenticated && statsPulled && QuestSystem.Instance.EverRefreshed
            && Buttons("FRESH RUN").Length == 1 && GameObject.Find("GuildSyncOverlay") == null));
        return player;
    }

    /// <summary>Boots, plays offline and presses FRESH RUN; returns the player once the run is being played.</summary>
    public static Transform StartRun()
    {
        Boot();
        Click("PLAY OFFLINE");
        Click("FRESH RUN");
        Assert.True(EngineLoop.RunUntil(() => !PauseManager.Instance.IsPaused, 5f));
        return GameObject.FindWithTag("Player").transform;
    }

    /// <summary>Holds the keys for the simulated seconds, then releases them and lets the release land.</summary>
    public static void Hold(float seconds, params Key[] keys)
    {
        foreach (Key k in keys) Keyboard.current.Press(k);
        EngineLoop.RunSeconds(seconds);
        foreach (Key k in keys) Keyboard.current.Release(k);
        EngineLoop.Step(2);
    }

    /// <summary>Gives the run the XP of one level; the level-up's choices are then shown and the game paused.</summary>
    public static void LevelUp()
    {
        ExperienceSystem.Instance.AddXPDirect(ExperienceSystem.Instance.XPRequiredForNextLevel);
        EngineLoop.Step(2);
        Assert.True(PauseManager.Instance.IsPaused);
    }

    /// <summary>Runs frames until the task is done; its result.</summary>
    public static T Run<T>(Task<T> task)
    {
        Assert.True(Until(() => task.IsCompleted));
        return task.Result;
    }

    /// <summary>
    /// The active buttons whose own label reads the given text (letter spacing and surrounding spaces
    /// ignored), optionally under an object of that name.
    /// </summary>
    public static Button[] Buttons(string label, string within = null)
        => UnityEngine.Object.FindObjectsByType<Button>(FindObjectsSortMode.None)
            .Where(b => b.GetComponentsInChildren<Text>().Any(t => t.GetComponentInParent<Button>() == b && Plain(t.text) == label))
            .Where(b => within == null || b.GetComponentsInParent<Transform>().Any(t => t.name == within))
            .ToArray();

    /// <summary>Presses the one active, interactable button labelled so, then runs a few frames.</summary>
    public static void Click(string label, string within = null)
    {
        Button[] found = Buttons(label, within);
        Assert.True(found.Length == 1, $"{found.Length} buttons labelled '{label}'");
        Assert.True(found[0].interactable, $"'{label}' is not interactable");
        found[0].onClick.Invoke();
        EngineLoop.Step(3);
    }

    /// <summary>A label as read: without the letter-spacing hair spaces and surrounding spaces.</summary>
    public static string Plain(string text) => text?.Replace("\u200A", "").Trim();
}
