using System;
using System.IO;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The one running game that the tests share, started as the host starts it: the game-server
/// stand-in on loopback, the scenes the host names, and the engine's frames. The engine is static,
/// so the tests run one at a time.
/// </summary>
public static class World
{
    static bool s_Started;

    public static void Start()
    {
        if (s_Started)
            return;
        s_Started = true;
        string dir = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        Application.persistentDataPath = dir;
        GameServer.Server.Start(0);
        // The server's clock follows the engine's fixed-step time, so the game's server time never
        // drifts from it however fast the frames run.
        long startedAt = GameServer.Server.Now();
        GameServer.Server.Now = () => startedAt + (long)Time.realtimeSinceStartup;
        Settings.endpointsAddress = GameServer.Server.EndpointsUrl;
        Settings.analyticsAddress = GameServer.Server.AnalyticsUrl;
        Settings.encryptRequests = false;
        Scenes.Register();
    }

    /// <summary>Runs the start from real_start_scene until the login answer is applied.</summary>
    public static void LogIn()
    {
        Start();
        if (LoginManager.loggedIn && BlitzHelper.currentUser != null)
            return;
        Engine.LoadFirstScene("real_start_scene");
        if (!Engine.RunUntil(() => LoginManager.loggedIn && BlitzHelper.currentUser != null, 3000))
            throw new InvalidOperationException("the start did not log in");
    }

    /// <summary>Runs the start on until the village is ready.</summary>
    public static void Village()
    {
        LogIn();
        if (!Engine.RunUntil(() => VillageManager.Instance != null && VillageManager.Instance.IsReady(), Program.MAX_FRAMES))
            throw new InvalidOperationException("the start did not reach the village");
    }

    /// <summary>Runs frames until the condition holds; false when it never does.</summary>
    public static bool Until(Func<bool> condition, int maxFrames = 600)
    {
        return Engine.RunUntil(condition, maxFrames);
    }
}
