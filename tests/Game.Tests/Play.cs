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

    /// <summary>Connects the wallet on the title and answers the disclosure; true once signed in.</summary>
    public static bool SignIn(bool acceptDisclosure = true)
    {
        Click("CONNECT WALLET");
        string answer = acceptDisclosure ? "ACCEPT" : "DECLINE";
        if (!Until(() => Buttons(answer).Length == 1)) return false;
        Click(answer);
        return Until(() => WalletManager.Instance.IsAuthenticated, acceptDisclosure ? 15 : 1);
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
