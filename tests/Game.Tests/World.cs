using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
[assembly: World.FailOnGameException]
[assembly: Xunit.TestCollectionOrderer("World+ByName", "Game.Tests")]

/// <summary>
/// The one running game that the tests share, started as the host starts it: the game-server
/// stand-in on loopback, the scenes the host names, and the engine's frames. The engine is static,
/// so the tests run one at a time.
/// </summary>
public static class World
{
    static bool s_Started, s_Loaded;
    static readonly List<string> s_Exceptions = new List<string>();

    /// <summary>The test classes run in the order of their names, so that every run repeats exactly; TEST_SEED shuffles them.</summary>
    public class ByName : Xunit.ITestCollectionOrderer
    {
        public IEnumerable<Xunit.Abstractions.ITestCollection> OrderTestCollections(IEnumerable<Xunit.Abstractions.ITestCollection> collections)
        {
            List<Xunit.Abstractions.ITestCollection> list = new List<Xunit.Abstractions.ITestCollection>(collections);
            list.Sort((a, b) => string.CompareOrdinal(a.DisplayName, b.DisplayName));
            string seed = Environment.GetEnvironmentVariable("TEST_SEED");
            if (!string.IsNullOrEmpty(seed))
            {
                System.Random random = new System.Random(int.Parse(seed));
                for (int i = list.Count - 1; i > 0; i--)
                {
                    int j = random.Next(i + 1);
                    Xunit.Abstractions.ITestCollection t = list[i]; list[i] = list[j]; list[j] = t;
                }
            }
            return list;
        }
    }

    /// <summary>Fails the running test when the game logged an exception while it ran.</summary>
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Method)]
    public class FailOnGameExceptionAttribute : Xunit.Sdk.BeforeAfterTestAttribute
    {
        public override void Before(MethodInfo methodUnderTest) { s_Exceptions.Clear(); }
        public override void After(MethodInfo methodUnderTest)
        {
            if (s_Exceptions.Count > 0)
                throw new InvalidOperationException("the game logged " + s_Exceptions.Count + " exception(s):\n" + string.Join("\n", s_Exceptions));
        }
    }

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
        Settings.elogAddress = GameServer.Server.LogUrl;
        Settings.encryptRequests = false;
        Scenes.Register();
        Application.logMessageReceived += (text, stackTrace, type) =>
        {
            if (type == LogType.Exception)
                s_Exceptions.Add(text + "\n" + stackTrace);
        };
    }

    /// <summary>The start has logged in; the tests share the world the whole start leaves.</summary>
    public static void LogIn()
    {
        Village();
    }

    /// <summary>
    /// Runs the start from real_start_scene, the first time, until the village is ready and the
    /// intro is over; later, runs frames until the village is ready again (after a restart).
    /// </summary>
    public static void Village()
    {
        Start();
        // A frame lets what the last test closed go (a destroyed menu's OnDisable runs at the end of the frame).
        Engine.RunFrames(1);
        if (!s_Loaded)
        {
            s_Loaded = true;
            Engine.LoadFirstScene("real_start_scene");
            if (!Engine.RunUntil(() => LoginManager.loggedIn && BlitzHelper.currentUser != null, 3000))
                throw new InvalidOperationException("the start did not log in");
        }
        if (!Engine.RunUntil(() => LoginManager.loggedIn && BlitzHelper.currentUser != null && VillageManager.Instance != null && VillageManager.Instance.IsReady() && !IntroTutorialManager.isTutorial, Program.MAX_FRAMES))
            throw new InvalidOperationException("the start did not reach the village");
    }

    /// <summary>
    /// The player quits the game and starts it again: the game clears its objects and state as on a
    /// restart, its scene gives way to the empty one it loads between scenes, and a frame lets what
    /// it destroyed go; then the engine starts it as the host does (real_start_scene and the
    /// load-time initializers).
    /// </summary>
    public static void Relaunch()
    {
        Village();
        StartSceneManager.RestartGame();
        UnityEngine.SceneManagement.SceneManager.LoadScene("PreBattleClear");
        Engine.RunFrames(1);
        Engine.LoadFirstScene("real_start_scene");
        Village();
    }

    /// <summary>Runs frames until the condition holds; false when it never does.</summary>
    public static bool Until(Func<bool> condition, int maxFrames = 600)
    {
        return Engine.RunUntil(condition, maxFrames);
    }
}
