// The start: does what the Unity engine would for this game. It names what each scene holds,
// starts the game-server stand-in on 127.0.0.1, points the game's settings at it, loads
// real_start_scene and runs frames until the village is ready (exit 0) or the run stalls (exit 1).
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public static class Program
{
    public const int MAX_FRAMES = 30 * 60 * 10;

    public static int Main(string[] args)
    {
        string dataDir = Path.Combine(AppContext.BaseDirectory, "run");
        if (Directory.Exists(dataDir))
            Directory.Delete(dataDir, true);
        Directory.CreateDirectory(dataDir);
        Application.persistentDataPath = dataDir;

        string serverUrl = GameServer.Server.Start(0);
        Debug.Log("host: game-server stand-in at " + serverUrl);
        Settings.endpointsAddress = GameServer.Server.EndpointsUrl;
        Settings.elogAddress = GameServer.Server.LogUrl;
        // The key that ServerManager holds is not a valid AES key length, so requests go plain.
        Settings.encryptRequests = false;

        Scenes.Register();
        Engine.LoadFirstScene("real_start_scene");
        bool reached = Engine.RunUntil(() => VillageManager.Instance != null && VillageManager.Instance.IsReady(), MAX_FRAMES);
        Debug.Log(reached ? "host: the village is reached after " + Time.frameCount + " frames" : "host: stalled before the village");
        GameServer.Server.Stop();
        return reached ? 0 : 1;
    }
}
