// The start: does what the Unity engine would for this game. It names what each scene holds,
// starts the game-server stand-in on 127.0.0.1, points the game's settings at it, loads
// real_start_scene and runs frames until the village is ready (exit 0) or the run stalls (exit 1);
// or, given a scene's name, runs that scene alone.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public static class Program
{
    public const int MAX_FRAMES = 30 * 60 * 10;
    public const int DEV_SCENE_FRAMES = 30 * 20;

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
        // A scene named on the command line (a developer test scene) runs for a fixed number of
        // frames instead of the start: exit 0 when the game logged no exception meanwhile.
        if (args.Length > 0)
        {
            int exceptions = 0;
            Application.logMessageReceived += (text, stackTrace, type) => { if (type == LogType.Exception) exceptions++; };
            Engine.LoadFirstScene(args[0]);
            Engine.RunFrames(DEV_SCENE_FRAMES);
            Debug.Log("host: " + args[0] + " ran " + Time.frameCount + " frames, " + exceptions + " exception(s)");
            GameServer.Server.Stop();
            return exceptions == 0 ? 0 : 1;
        }
        Engine.LoadFirstScene("real_start_scene");
        bool reached = Engine.RunUntil(() => VillageManager.Instance != null && VillageManager.Instance.IsReady(), MAX_FRAMES);
        Debug.Log(reached ? "host: the village is reached after " + Time.frameCount + " frames" : "host: stalled before the village");
        GameServer.Server.Stop();
        return reached ? 0 : 1;
    }
}
