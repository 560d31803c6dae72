/*
 * Boots the game from the start scene and sends the player on to the next scene. Start is a
 * coroutine that branches on LoginManager.loggedIn. When not logged in, it fetches the endpoints
 * (EndpointManager calls InitializeFromEndpoints, which fills Settings), runs the social account
 * check, and runs the initial bundle downloads and the streaming-asset preload side by side. It
 * then loads the login or custom settings scene. When logged in, it finishes the preload and
 * starts DoRequiredDownloads as a task guarded by static fields that persist across scene loads,
 * waits on those fields and on achievements, and runs a once-per-session database setup.
 * RestartGame clears this static state and most scene objects so the game can start over from a
 * fresh state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Core;
using DG.Tweening;
using ECGIAP;
using ca.melvario.analytics;
using I2.Loc;
using UnityEngine;
using UnityEngine.SceneManagement;

public class StartSceneManager : MonoBehaviour
{
    public const string SERVER_ADDRESS_DEV = "http://dev-gameserver.studio.example";
    public const string SERVER_ADDRESS_STABLE = "http://203.0.113.10";
    public const string SERVER_ADDRESS_RC = "http://stable-gameserver.studio.example";
    public const string SERVER_ADDRESS_TEST_LIVE = "http://203.0.113.11";
    public const string SERVER_ADDRESS_LIVE = "http://gameserver.studio.example";
    public static int m_buildNum = 0;

    /// <summary>
    /// Compared with QualitySettings.GetQualityLevel(); any other level counts as low quality,
    /// which means the 1280x720 resolution cap and the low framerate and anti-aliasing properties.
    /// </summary>
    private static readonly int HIGH_QUALITY_LEVEL = 1;
    /// <summary>
    /// Start checks this key on the current user: if present, the streaming bundle bytes are
    /// unloaded; if absent, the streaming preload is finished instead.
    /// </summary>
    private static readonly int INTRO_BATTLE_KEY = 151;

    /// <summary>
    /// Property ids read with GSProperties.ByIdAsInt in ApplyQualitySettings, so those properties
    /// must be loaded before that method runs.
    /// </summary>
    private static readonly string HIGH_QUALITY_TARGET_FRAMERATE = "high quality target framerate";
    private static readonly string LOW_QUALITY_TARGET_FRAMERATE = "low quality target framerate";
    private static readonly string HIGH_QUALITY_ANTI_ALIASING = "high quality anti aliasing";
    private static readonly string LOW_QUALITY_ANTI_ALIASING = "low quality anti aliasing";

    /// <summary>
    /// Copied from Settings.loadCustomSettingsScene in Start; when true, the not-logged-in path
    /// loads CustomSettings instead of LoginScene.
    /// </summary>
    private bool loadSettingsScene = false;
    public DebugCanvasManager debugCanvas;
    public BlitzPlayerPrefs.GameMode gameMode;
    public SettingsScriptableObject settings;
    public bool autoLoadDemoBattle;
    /// <summary>
    /// Reset to false in Start and set true only when autoLoadDemoBattle is enabled.
    /// </summary>
    private bool readyToPlay = false;
    public bool useStreamingAssetBundles = false;
    public GameObject rockAura;
    public float rockAuraDelay = 3.0f;
    public GameObject rockSpiral;
    public Animator rockAnimator;
    public GameObject loadingManager;
    public GameObject introTutorialPrefab;
    /// <summary>
    /// Static so the value survives reloads of this scene; Start's logged-in path waits on it,
    /// DoRequiredDownloads sets it, and RestartGame clears it.
    /// </summary>
    private static bool s_RequiredDownloadsDone = false;
    /// <summary>
    /// Non-null only while DoRequiredDownloads runs as a task; Start checks it together with the
    /// done flag so a second copy is never started, and RestartGame stops it.
    /// </summary>
    private static Core.TaskManager.Task s_RequiredDownloadsTask = null;

    /// <summary>
    /// Passed as the callback to EndpointManager.Initialize. It copies the endpoint fields into
    /// static Settings, and Start later checks Settings.serverAddress to decide whether the fetch
    /// worked. The url argument is only forwarded to AnalyticsManager.DoEndpoints.
    /// </summary>
    public static void InitializeFromEndpoints(string url, EndpointsObject endpointsObj)
    {
        Settings.serverAddress = endpointsObj.gameServer;
        Settings.assetBundleAddress = endpointsObj.assetBundleLocation;
        Settings.jsonAddress = endpointsObj.jsonLocation;
        Settings.enviroment = endpointsObj.enviroment;

        Debug.Log("::::::::::::::::::::: endpoint settings :::::::::::::::::::::");
        Debug.Log(Settings.serverAddress);
        Debug.Log(Settings.assetBundleAddress);
        Debug.Log(Settings.jsonAddress);
        Debug.Log(Settings.enviroment);
        Debug.Log("::::::::::::::::::::::::::::::::::::::::::::::::::::::::::");

        // "release", "stable" and "rc" map to their game modes; any other value, including null,
        // which a C# string switch matches to no case, leaves the mode as Dev.
        var gameMode = BlitzPlayerPrefs.GameMode.Dev;
        switch(Settings.enviroment)
        {
            case "release": gameMode = BlitzPlayerPrefs.GameMode.Release; break;
            case "stable": gameMode = BlitzPlayerPrefs.GameMode.Stable; break;
            case "rc": gameMode = BlitzPlayerPrefs.GameMode.RC; break;
        }

        // The game mode is set before the analytics attributes and the analytics endpoint are
        // updated from the same Settings values.
        BlitzPlayerPrefs.setupGameMode(gameMode);
        Analytics.Instance.UpdateCommonAttribute("environment", Settings.enviroment);
        Analytics.Instance.UpdateCommonAttribute("game_server", Settings.serverAddress);
        Analytics.Instance.UpdateCommonAttribute("assetbundle", Settings.assetBundleAddress);
		
		AnalyticsManager.Instance.SetUrl( endpointsObj.analyticsServer );
		AnalyticsManager.Instance.DoEndpoints(url, Settings.assetBundleAddress, Settings.serverAddress, Settings.jsonAddress, Settings.enviroment);
    }

    /// <summary>
    /// Lowers the screen resolution only when the native pixel count exceeds the cap of 1280x720
    /// (1920x1080 at the high quality level). When the screen isn't 16:9, one side of the cap is
    /// stretched to keep the native aspect. If Util.ASPECT_16_9 is 16/9: at low quality a 2960x1440
    /// screen has ratio 1.15625 to 16:9, so the width becomes about 1480 and the result is
    /// 1480x720. A 2048x1536 screen has ratio 0.75, so the height becomes 720 / 0.75 = 960, giving
    /// 1280x960.
    /// </summary>
    private void SetResolution()
    {
        int maxWidth = 1280;
        int maxHeight = 720;

        if (QualitySettings.GetQualityLevel() == HIGH_QUALITY_LEVEL)
        {
            maxWidth = 1920;
            maxHeight = 1080;
        }

        Debug.Log("TESTEST Mem: " + SystemInfo.graphicsMemorySize + " Level: " + SystemInfo.graphicsShaderLevel);

        // Lock resolution
        if (Screen.width * Screen.height > maxWidth * maxHeight)
        {
            // Stretch to 16/9
            float aspect = (float)Screen.width / (float)Screen.height;
            if (!Mathf.Approximately(aspect, Util.ASPECT_16_9))
            {
                if (aspect > Util.ASPECT_16_9)
                {
                    aspect /= Util.ASPECT_16_9;
                    maxWidth = Mathf.CeilToInt(aspect * maxWidth);
                    Debug.Log("QualityManager: Stretching horizontally");
                }
                else
                {
                    aspect /= Util.ASPECT_16_9;
                    maxHeight = Mathf.CeilToInt(1.0f / aspect * maxHeight);
                    Debug.Log("QualityManager: Stretching vertically");
                }
            }
            Debug.Log("QualityManager: Setting resolution to " + maxWidth + "x" + maxHeight + ", native " + Screen.width + "x" + Screen.height);
            // The third argument requests fullscreen; a screen at or under the cap's area keeps
            // its native resolution.
            Screen.SetResolution(maxWidth, maxHeight, true);
        }
    }

    /// <summary>
    /// Picks the device quality level first, because the branch below and SetResolution both read
    /// that level back. It then applies the matching framerate and anti-aliasing values from
    /// GSProperties. It is called at the end of DoRequiredDownloads, after the data it reads is
    /// loaded.
    /// </summary>
    private void ApplyQualitySettings()
    {
        string logStr;
        QualitySettings.SetQualityLevel(GSQuality.GetDeviceQuality(out logStr));
        int hqFramerate = GSProperties.ByIdAsInt(HIGH_QUALITY_TARGET_FRAMERATE);
        int lqFramerate = GSProperties.ByIdAsInt(LOW_QUALITY_TARGET_FRAMERATE);
        int hqAA = GSProperties.ByIdAsInt(HIGH_QUALITY_ANTI_ALIASING);
        int lqAA = GSProperties.ByIdAsInt(LOW_QUALITY_ANTI_ALIASING);
        if (QualitySettings.GetQualityLevel() == HIGH_QUALITY_LEVEL)
        {
            Application.targetFrameRate = hqFramerate;
            QualitySettings.antiAliasing = hqAA;
        }
        else
        {
            Application.targetFrameRate = lqFramerate;
            QualitySettings.antiAliasing = lqAA;
        }
        SetResolution();
        Debug.Log("StartSceneManager.Start: Set quality level to " + QualitySettings.GetQualityLevel() + ".\n"
            + logStr
            + "\nModel Name: \"" + SystemInfo.deviceModel
            + "\"\nGPU Name: \"" + SystemInfo.graphicsDeviceName + "\"");
    }

    /// <summary>
    /// Each bare yield return null lets one frame pass between steps. Every exit from the
    /// not-logged-in branch ends in yield break, so the IAP wait and notification init at the end
    /// run only on the logged-in path.
    /// </summary>
    IEnumerator Start()
    {
        yield return null;
        Debug.LogWarning("StartScene scene loaded");

        yield return null;
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            // Makes Mono's serialization use reflection instead of runtime code generation, which
            // iOS AOT builds cannot run.
            System.Environment.SetEnvironmentVariable("MONO_REFLECTION_SERIALIZER", "yes");
        }

        //REMOVE MULTITOUCH
        Input.multiTouchEnabled = false;
        
        if (!LoginManager.loggedIn)
        {
            // The endpoint fetch runs only while Settings.serverAddress is empty, that is, on
            // first launch or after RestartGame nulls it.
            if (string.IsNullOrEmpty(Settings.serverAddress))
            {
                //if not check if load bar is spawned already
                LoadingManager preExistingLoadingManager = FindObjectOfType<LoadingManager>();
                //if not spawn it
                if (preExistingLoadingManager == null)
                {
                    // Spawned only when no LoadingManager exists yet. DontDestroyOnLoad keeps the
                    // loading bar alive through the scene loads below, so reloading this scene
                    // never creates a second one.
                    GameObject loadingManagerObject = Instantiate(loadingManager);
                    DontDestroyOnLoad(loadingManagerObject);
                }

                Singleton<LoadingManager>.Instance.ApproachProgress(0.6f, 50f);
                yield return null;
                // The endpoint request starts only after the loading bar has finished fading.
                while (Singleton<LoadingManager>.Instance.isFading)
                {
                    yield return null;
                }

                yield return null;
                // Yields EndpointManager's own enumerator, so Start resumes only after that
                // coroutine ends and InitializeFromEndpoints has had its chance to fill Settings.
                yield return Singleton<EndpointManager>.Instance.Initialize(InitializeFromEndpoints);
                yield return null;
                //if endpoints returns nothing critical error out of the game
                if (string.IsNullOrEmpty(Settings.serverAddress))
                {
                    // With no server address, the coroutine simply stops and the game stays on
                    // this scene with the loading bar showing.
                    yield break;
                }
                yield return null;
            }

            bool doSocialCheck = true;

            // A user whose social check-in isn't done is sent to the SocialAccountCheck scene, and
            // none of the downloads below run in this pass.
            if (doSocialCheck && !SingletonWithoutMonoBehaviour<SocialManager>.Instance.userCheckinDone)
            {
                SceneManager.LoadScene("SocialAccountCheck");
                yield break;
            }

            // Written only when absent, so a stored value is never overwritten; the logged-in
            // branch reads this key together with devStart_doIntro.
            if (!PlayerPrefs.HasKey("devStart_newUser"))
            {
                PlayerPrefs.SetInt("devStart_newUser", 1);
            }
            BlitzHelper.internalVersion = settings.internalGameVersion.ToString();
            Singleton<LoadingManager>.Instance.ShowBigLoad(null, -1.0f);
            yield return null;

            yield return null;
            loadSettingsScene = Settings.loadCustomSettingsScene;
            readyToPlay = false;
            yield return null;
            // Waits until both the initial bundle downloads and the streaming-asset preload are
            // complete before choosing the next scene.
            yield return DoInitialDownloadsAndStreamingAssets();

            // With autoLoadDemoBattle set, no scene is loaded and the coroutine only sets
            // readyToPlay.
            if (autoLoadDemoBattle)
            {
                readyToPlay = true;
            }
            else if (loadSettingsScene)
            {
                yield return new WaitForSeconds(0.5f);
                SceneManager.LoadScene("CustomSettings");
            }
            else
            {
                SceneManager.LoadScene("LoginScene");
            }
            yield break;
        }
        else
        {
            // Logged-in path, reached when this scene is loaded again after login.
            if (BlitzHelper.currentUser.HasKey(StartSceneManager.INTRO_BATTLE_KEY))
            {
                StreamingBundlesManager.Instance.UnloadStreamingBundleBytes(null);
            }
            else
            {
                yield return StartCoroutine(FinishPreloadingStreamingAssets());
            }

            // Starts DoRequiredDownloads at most once: it is skipped while a task is still running
            // or after it has already finished.
            if (s_RequiredDownloadsTask == null && !s_RequiredDownloadsDone)
            {
                s_RequiredDownloadsTask = TaskManager.Instance.CreateTask(DoRequiredDownloads());
                s_RequiredDownloadsTask.Start();
            }

           // go forward for intro tutorial
            {
                bool introTakeOver = false;

                //Intro Tutorial Background
                Instantiate(introTutorialPrefab);

                introTakeOver = true;

                // When devStart_newUser is 1 and devStart_doIntro is 0, this branch grants the
                // experience AccountLevelDB gives for level 5 and adds the win key of every battle
                // on the intro map, so the intro counts as played.
                if (PlayerPrefs.HasKey("devStart_newUser") && PlayerPrefs.GetInt("devStart_newUser") == 1
                    && PlayerPrefs.HasKey("devStart_doIntro") && PlayerPrefs.GetInt("devStart_doIntro") == 0)
                {
                    ServerManager.Instance.SendMSG_giveUserExp(DB.AccountLevelDB.ExpToLevel(5));
                    
                    var winKeys = new List<int>();
                    foreach (var battleItem in DB.BattleDB.GetAllBattles().Values)
                    {
                        // Increment this if we add more stages to the intro
                        if (battleItem.mapID == IntroTutorialManager.INTRO_MAP_ID)
                        {
                            winKeys.Add(battleItem.winKey);
                        }
                    }

                    // The keys message is sent only when at least one battle is on the intro map.
                    if (winKeys.Count > 0)
                    {
                        // In case we ever add more than 1 battle to the intro
                        ServerManager.Instance.SendMSG_addKeys(winKeys.ToArray(), true);
                    }
                }
                // When devStart_doIntro is 0, tutorial completion is recorded only if the user
                // doesn't already hold the first tutorial-end key.
                if (PlayerPrefs.HasKey("devStart_doIntro") && PlayerPrefs.GetInt("devStart_doIntro") == 0
                    && !BlitzHelper.currentUser.keys.ContainsKey(IntroTutorialManager.KEY_TUTORIAL_END_1))
                {
                    TutorialProgressManager.tutorialCompleted();
                }

                // Achievement progress is requested and then polled once per frame until it is
                // loaded.
                Singleton<AchievementManager>.Instance.LoadPlayerAchievementProgress();
                while (!Singleton<AchievementManager>.Instance.IsPlayerProgressLoaded())
                {
                    yield return null;
                }

                // Blocks on the static flag that DoRequiredDownloads sets as its last step,
                // possibly from a task started on an earlier visit to this scene.
                if (!s_RequiredDownloadsDone)
                {
                    Debug.LogWarning("<color=maroon>Wait for required downloads</color>");
                    yield return new WaitUntil(() => s_RequiredDownloadsDone);
                }

                ELog.startTimer("onceOffStuff");
                // BlitzHelper.startSceneRan is set just below, so doOnceOffStuff runs once per
                // session until RestartGame clears the flag.
                if (!BlitzHelper.startSceneRan)
                {
                    yield return StartCoroutine(doOnceOffStuff());
                }
                ELog.endTimer("onceOffStuff");

                Resources.UnloadUnusedAssets();
                BlitzHelper.startSceneRan = true;

                // Marks partial loading progress at 0.6.
                Singleton<LoadingManager>.Instance.MarkPartialProgress(0.6f);

                if (!introTakeOver)
                {
                    ELog.startTimer("villageLoad");
                    PostBattleClearManager.Instance.EnterVillage();
                }
            }
        }

        yield return null;

        // Waits up to 1.0 second of unscaled time for IAP, subtracting each frame's delta; at 60
        // frames per second that is about 60 frames. Start goes on whether or not initialization
        // finished.
        float iapInitTimeout = 1.0f;
        Debug.Log("Initializing IAPPurchaser");
        if (IAPPurchaser.Instance != null)
        {
            while (!IAPPurchaser.Instance.IsInitialized() && iapInitTimeout > 0)
            {
                iapInitTimeout -= Time.unscaledDeltaTime;
                if (iapInitTimeout <= 0)
                {
                    Debug.LogWarning("IAPPurchaser failed to initialize within 2 seconds");
                }
                yield return null;
            }
        }

        NotificationManager.Instance.Init();
    }

    /// <summary>
    /// Returns the existing menus ABM if there is one. DoInitialDownloads and DoRequiredDownloads
    /// both call this, and the address is used only when the ABM is first created. The env and char
    /// variants below follow the same pattern.
    /// </summary>
    private ABM GetOrCreateMenusABM(string address)
    {
        if (MenusABM.Exists())
        {
            return MenusABM.Get();
        }
        return MenusABM.Create(address);
    }
    private ABM GetOrCreateEnvABM(string address)
    {
        if (EnvABM.Exists())
        {
            return EnvABM.Get();
        }
        return EnvABM.Create(address);
    }
    private ABM GetOrCreateCharABM(string address)
    {
        if (CharABM.Exists())
        {
            return CharABM.Get();
        }
        return CharABM.Create(address);
    }

    /// <summary>
    /// Runs both coroutines as concurrent TaskManager tasks. The completion callbacks only log the
    /// elapsed big-load time, and the loop polls both Complete flags once per frame.
    /// </summary>
    private IEnumerator DoInitialDownloadsAndStreamingAssets()
    {
        TaskManager.Task downloads = TaskManager.Instance.CreateTask(DoInitialDownloads());
        TaskManager.Task streamingAssets = TaskManager.Instance.CreateTask(StartPreloadingStreamingAssets());
        downloads.Start(() =>
        {
            Debug.LogWarningFormat("<color=maroon>DOWNLOADS COMPLETE</color> {0}", Singleton<LoadingManager>.Instance.GetBigLoadTime());
        });
        streamingAssets.Start(() =>
        {
            Debug.LogWarningFormat("<color=maroon>PRELOAD COMPLETE</color> {0}", Singleton<LoadingManager>.Instance.GetBigLoadTime());
        });
        while (!downloads.Complete || !streamingAssets.Complete)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Creates the three ABMs and waits for them, then requests the required bundle lists and shows
    /// a byte counter until all three handles finish. It then instantiates the audio and language
    /// sources from the menus bundles and waits for DMBundleUtil to initialize.
    /// </summary>
    private IEnumerator DoInitialDownloads()
    {
        Debug.LogFormat("<color=maroon>StartSceneManager.DoInitialDownloads() Initialize ABMs {0}</color>", Singleton<LoadingManager>.Instance.GetBigLoadTime());
        ABM menusABM = GetOrCreateMenusABM(Settings.assetBundleAddress);
        ABM envABM = GetOrCreateEnvABM(Settings.assetBundleAddress);
        ABM charABM = GetOrCreateCharABM(Settings.assetBundleAddress);

        while (!ABMs.Initialized())
        {
            yield return null;
        }

        Debug.LogFormat("<color=maroon>StartSceneManager.DoInitialDownloads() Start downloading required bundles {0}</color>", Singleton<LoadingManager>.Instance.GetBigLoadTime());
        var versionLoadList = new List<string>
        {
            "audiosource",
            "languagesource",
            "bindata"
        };
        // The menus bundle is appended after the three named bundles in the same list, so it is
        // requested with them.
        versionLoadList.Add( DMBundleUtil.ABM_MENUS_BUNDLE );

        BundleListHandle menusHandle = menusABM.LoadBundleList(versionLoadList, true);
        BundleListHandle envHandle = envABM.LoadBundleList(new List<string>() { DMBundleUtil.ABM_ENV_BUNDLE }, true);
        BundleListHandle charHandle = charABM.LoadBundleList(new List<string>() { DMBundleUtil.ABM_CHAR_BUNDLE }, true);
        // Requested without a handle, so the progress loop below does not wait for this bundle.
        charABM.LoadBundle("shardofwhispers_bundle", false, false);

        Singleton<LoadingManager>.Instance.SetDownloadingTextActive(true);
        while (!menusHandle.IsDone() || !envHandle.IsDone() || !charHandle.IsDone())
        {
            long recievedBytes = 0;
            long totalBytes = 0;
            ABMs.GetBytes(ref recievedBytes, ref totalBytes);
            // When the ABMs report a total of zero bytes, the counter is hidden instead of showing
            // zero of zero.
            if (totalBytes == 0)
            {
                Singleton<LoadingManager>.Instance.SetDownloadingTextActive(false);
            }
            else
            {
                Singleton<LoadingManager>.Instance.SetDownloadedBytesText(recievedBytes, totalBytes);
            }
            //Download status text
            yield return null;
        }
        Singleton<LoadingManager>.Instance.SetDownloadingTextActive(false);
        // These assets are loaded only after every list handle reports done, because they come
        // from bundles in the menus list.
        LoadedAudioSource(menusABM.LoadAsset<GameObject>("audiosource", "MasterAudio"));
        LoadedLanguageSource(menusABM.LoadAsset<GameObject>("languagesource", "LanguageSourceMain"));
        DMBundleUtil.Initialize();
        while (!DMBundleUtil.IsInitialized())
        {
            yield return null;
        }
        Debug.LogFormat("<color=maroon>StartSceneManager.DoInitialDownloads() Complete {0}</color>", Singleton<LoadingManager>.Instance.GetBigLoadTime());
    }

    // Database files, DBUtil bundle, and Fonts bundle
    private IEnumerator StartPreloadingStreamingAssets()
    {
        // The nullable flag stays null until the callback fires, and WaitWhile polls it each
        // frame. Both true and false results end the wait; the result is only logged.
        Debug.LogWarning("<color=maroon>Start preloading streaming assets</color>");
        bool? success = null;
        StreamingBundlesManager.Instance.StartPreloadingStreamingAssetBundles(result =>
        {
            success = result;
        });
        yield return new WaitWhile(() => success == null);
        Debug.LogFormat("<color=maroon>Started preloading streaming bundles with result: {0}</color>", success.Value);
    }
    /// <summary>
    /// Sets partial progress to 0.5 and moves the bar toward 0.8 while waiting for the callback. It
    /// uses the same nullable-flag wait as the start method.
    /// </summary>
    private IEnumerator FinishPreloadingStreamingAssets()
    {
        Debug.LogWarning("<color=maroon>Finish preloading streaming assets</color>");
        bool? success = null;

        Singleton<LoadingManager>.Instance.MarkPartialProgress(0.5f);
        Singleton<LoadingManager>.Instance.ApproachProgress(0.8f, 5f);

        StreamingBundlesManager.Instance.FinishPreloadingStreamingAssetBundles(result =>
        {
            success = result;
        });
        yield return new WaitWhile(() => success == null);
        Debug.LogFormat("<color=maroon>Finished preloading streaming bundles with result: {0}</color>", success.Value);
    }

    /// <summary>
    /// Runs as a background task started from Start. It initializes DMBundleUtil and the ABMs, then
    /// sets download slot counts from GSProperties. Next it marks server-listed bundles as required
    /// or queued, adds fixed intro, battle and village bundles, initializes ClassDB and applies
    /// quality settings. Last, it sets the static done flag.
    /// </summary>
    private IEnumerator DoRequiredDownloads()
    {
        DMBundleUtil.Initialize();
        while (!DMBundleUtil.IsInitialized())
        {
            yield return null;
        }

        Debug.Log("StartSceneManager.doBasicRequirements() Initialize menus ABM " + Singleton<LoadingManager>.Instance.GetBigLoadTime());
        ABM menusABM = GetOrCreateMenusABM(Settings.assetBundleAddress);
        ABM envABM = GetOrCreateEnvABM(Settings.assetBundleAddress);
        ABM charABM = GetOrCreateCharABM(Settings.assetBundleAddress);
        while (!ABMs.Initialized())
        {
            yield return null;
        }

        Debug.Log("StartSceneManager.doBasicRequirements() Start downloading required bundles " + Singleton<LoadingManager>.Instance.GetBigLoadTime());

        // Each ABM gets its own number of parallel download slots, read from GSProperties.
        menusABM.SetDownloadSlotCount(GSProperties.ByIdAsInt("menus ABM download slots"));
        envABM.SetDownloadSlotCount(GSProperties.ByIdAsInt("env ABM download slots"));
        charABM.SetDownloadSlotCount(GSProperties.ByIdAsInt("chars ABM download slots"));

        // Entries are processed in the order sortedDownloadQueue returns. An entry with a null
        // directory, or one that names no existing ABM, is logged and skipped.
        List<GSDownloadQueue> sortedQueue = GSDownloadQueue.sortedDownloadQueue();
        foreach (GSDownloadQueue iter in sortedQueue)
        {
            if (iter.directory == null || !ABMs.Exists(iter.directory))
            {
                Debug.LogError("StartSceneManager.doBasicRequirements: Download entry with id " + iter.id + " has a null directory.");
                continue;
            }

            // Required entries go through SetBundleRequired; all others are added to that ABM's
            // background download queue.
            if (iter.required)
            {
                ABMs.Get(iter.directory).SetBundleRequired(iter.assetbundle);
            }
            else
            {
                ABMs.Get(iter.directory).AddBundleToDownloadQueue(iter.assetbundle);
            }
        }

        // These intro, tutorial and battle bundles are marked required on the menus ABM whatever
        // the server list says.
        menusABM.SetBundleRequired("intro_part02");
        menusABM.SetBundleRequired("tutorial");
        menusABM.SetBundleRequired("sprite_intro_tutorial_bundle");
        menusABM.SetBundlesRequired(BattleManager.REQUIRED_BUNDLE_LIST);
        menusABM.SetBundleRequired(BattleManager.BATTLE_SCENE_BUNDLE);
        // At time of writing this vanilla will instantly set required, so we can add them to the queue first (so they're at the front)
        // and if after the update occurs they become "required", ABM.Update will remove them from the queue and re-add them as required
        menusABM.AddBundlesToDownloadQueue(VillageManager.REQUIRED_BUNDLE_LIST);
        menusABM.AddBundleToDownloadQueue(VillageManager.VILLAGE_SCENE_BUNDLE);
        menusABM.AddBundleToDownloadQueue(VillageManager.TUTORIAL_SCENE_BUNDLE);
        menusABM.AddBundleToDownloadQueue(VillageManager.MENUS_SCENE_BUNDLE);
        while (!DMBundleUtil.IsInitialized())
        {
            yield return null;
        }
        Debug.Log("StartSceneManager.doBasicRequirements() Required bundles downloaded " + Singleton<LoadingManager>.Instance.GetBigLoadTime());
        yield return null;

        // ClassDB is initialized before ApplyQualitySettings runs.
        DB.ClassDB.init();
        yield return null;

        ApplyQualitySettings();
        Debug.Log("StartSceneManager.doBasicRequirements() Done " + Singleton<LoadingManager>.Instance.GetBigLoadTime());
        // The done flag is set before the task handle is cleared; Start's WaitUntil notices the
        // flag on its next check.
        s_RequiredDownloadsDone = true;
        s_RequiredDownloadsTask = null;
    }

    /// <summary>
    /// A null asset only logs an error. Otherwise the asset is instantiated and kept across scene
    /// loads.
    /// </summary>
    public static void LoadedAudioSource(GameObject asset)
    {
        if (asset == null)
        {
            Debug.LogError("Audio Source could not be loaded from asset bundle!");
        }
        else
        {
            GameObject obj = Instantiate(asset);
            DontDestroyOnLoad(obj);
            Debug.Log("Successfully loaded " + asset.name);
        }
    }

    /// <summary>
    /// Replaces every registered localization source with the one on the bundled asset, then
    /// refreshes the sources and sets postIntroSourceLoaded. If the asset is null or has no
    /// LanguageSource, an error is logged and the existing sources are left in place.
    /// </summary>
    public static void LoadedLanguageSource(GameObject asset)
    {
        if (asset == null)
        {
            Debug.LogError("Language Source could not be loaded from asset bundle!");
        }
        else
        {
            LanguageSource source = asset.GetComponent<LanguageSource>();
            if (source != null)
            {
                // Removing index 0 until the list is empty avoids changing Sources while a foreach
                // enumerates it.
                while (LocalizationManager.Sources.Count > 0)
                {
                    LocalizationManager.RemoveSource(LocalizationManager.Sources[0]);
                }
                LocalizationManager.AddSource(source);
                LocalizationManager.UpdateSources();

                LocalizationManager.postIntroSourceLoaded = true;

                Debug.Log("Successfully loaded " + asset.name);
            }
            else
            {
                Debug.LogError("No language source on bundled asset " + asset.name + ".");
            }
        }
    }

    /// <summary>
    /// Initializes DOTween and sets up the debug box only if no debug canvas is registered with D.
    /// Otherwise it destroys this scene's copy so only one exists. It then initializes the battle,
    /// crafting and story databases.
    /// </summary>
    private IEnumerator doOnceOffStuff()
    {
        DOTween.Init();
        if (D.dcm == null)
        {
            debugCanvas.init();
            D.LogToScreen("debug box initialized");
        }
        else
        {
            GameObject.Destroy(debugCanvas.gameObject.gameObject);
        }

        DB.BattleDB.init();
        DB.CraftingDB.init();
        DB.StoryDB.Init();

        yield return null;
    }

    /// <summary>
    /// Returns a fixed JSON object whose keys "0" to "2" each hold an array of unit records with
    /// name, classID, maxHP, speed, skill and passive ids, and isBoss. Only the single record under
    /// "2" has isBoss true.
    /// </summary>
    public string getEnemyPreset()
    {
        return "{\"0\":[{\"name\":\"Blob\",\"classID\":4,\"maxHP\":15,\"speed\":10,\"skillIDs\":[13],\"id\":0,\"passiveIDs\":[],\"isBoss\":false},{\"name\":\"Blob 2\",\"classID\":4,\"maxHP\":15,\"speed\":10,\"skillIDs\":[13],\"id\":0,\"passiveIDs\":[],\"isBoss\":false},{\"name\":\"Crab\",\"classID\":2,\"maxHP\":25,\"speed\":10,\"skillIDs\":[4],\"id\":0,\"passiveIDs\":[],\"isBoss\":false}],\"1\":[{\"name\":\"Blob\",\"classID\":4,\"maxHP\":15,\"speed\":10,\"skillIDs\":[13],\"id\":0,\"passiveIDs\":[],\"isBoss\":false},{\"name\":\"Evil Barb\",\"classID\":5,\"maxHP\":35,\"speed\":10,\"skillIDs\":[5],\"id\":0,\"passiveIDs\":[],\"isBoss\":false},{\"name\":\"Crab\",\"classID\":2,\"maxHP\":20,\"speed\":10,\"skillIDs\":[4],\"id\":0,\"passiveIDs\":[],\"isBoss\":false}],\"2\":[{\"name\":\"Sand Golem\",\"classID\":13,\"maxHP\":80,\"speed\":10,\"skillIDs\":[1],\"id\":0,\"passiveIDs\":[],\"isBoss\":true}]}";
    }

    /// <summary>
    /// Returns a fixed JSON array of three unit records in the same shape as the enemy preset.
    /// </summary>
    public string getHeroPreset()
    {
        return "[{\"name\":\"Bear\",\"classID\":10,\"maxHP\":100,\"speed\":10,\"skillIDs\":[10,11],\"id\":0,\"passiveIDs\":[],\"isBoss\":false},{\"name\":\"Ivy Druid\",\"classID\":3,\"maxHP\":100,\"speed\":10,\"skillIDs\":[12,14],\"id\":0,\"passiveIDs\":[],\"isBoss\":false},{\"name\":\"Barbarian\",\"classID\":1,\"maxHP\":100,\"speed\":10,\"skillIDs\":[9,2],\"id\":0,\"passiveIDs\":[],\"isBoss\":false}]";
    }

    //only to be used in TESTING!!!
    public static void RestartGame()
    {
        // The order matters. The required-downloads task and all coroutines are stopped first, so
        // no Start loop keeps running. Static flags and Settings are cleared next, so the next
        // Start fetches endpoints again and reruns the once-off setup. After that, databases and
        // singletons are reset, and then most objects are destroyed.
        Debug.Log("-------------RESETTING THE GAME-------------");

        GameStateManager.Reset();

        if (s_RequiredDownloadsTask != null)
        {
            s_RequiredDownloadsTask.Stop();
            s_RequiredDownloadsTask = null;
        }

        MonoBehaviour[] components = GameObject.FindObjectsOfType<MonoBehaviour>();
        foreach (var iter in components)
        {
            iter.StopAllCoroutines();
        }

        // With loggedIn false and serverAddress null, the next Start takes the not-logged-in path
        // and runs the endpoint fetch again.
        LoginManager.loggedIn = false;

        BlitzHelper.startSceneRan = false;
        BlitzHelper.currentUser = null;

        s_RequiredDownloadsDone = false;

        ServerManager.Instance.ClearData();
        Settings.assetBundleAddress = null;
        Settings.jsonAddress = null;
        Settings.language = "EN";
        Settings.loadCustomSettingsScene = false;
        Settings.serverAddress = null;
        DOTween.KillAll(true);
        DOTween.Clear(true);

        IntroTutorialManager.checkpointsCleared = 0;
        DBTimeHelper.initialized = false;
        LocalizationManager.postIntroSourceLoaded = false;

        ABMs.Reset();
        StreamingBundlesManager.Instance.Restart();
        DB.AccountLevelDB.Reset();
        DB.AwakenDB.Reset();
        DB.BattleDB.Reset();
        DB.ClassDB.Reset();
        DB.CraftingDB.Reset();
        DB.FriendshipDB.Reset();
        DB.GoldMineDB.Reset();
        DB.ItemDB.Reset();
        DB.LocTextDB.Reset();
        DB.MapDB.Reset();
        DB.NewUserKeyDB.Reset();
        DB.PetDB.Reset();
        DB.PvpDB.Reset();
        DB.QuestDB.Reset();
        DB.ResetTimeDB.Reset();
        DB.SideQuestDB.Reset();
        DB.StaminaDB.Reset();
        DB.StoreDB.Reset();
        DB.StoryAvatarDB.Reset();
        DB.StoryDB.Reset();
        DBTimeHelper.Reset();
        GSStaticDataManager.Reset();

        BattleInitData.Reset();

        BattleOverData.Clear();
        QuestManager.Instance.ClearDamageData();

        // Each Singleton component is reset before its object is destroyed below, and the
        // SocialManager instance, which is not a MonoBehaviour, is reset separately.
        Singleton[] singletons = GameObject.FindObjectsOfType<Singleton>();
        foreach (var iter in singletons)
        {
            iter.Reset();
        }
        SingletonWithoutMonoBehaviour<SocialManager>.Instance.Reset();

        List<GameObject> destroyedObjects = new List<GameObject>();
        List<GameObject> singletonObjects = new List<GameObject>();
        GameObject[] allObjects = GameObject.FindObjectsOfType<GameObject>();
        // Objects carrying logging, push notification, IAP, analytics, shop purchase or ABM
        // components, or named "Unity IAP" or "IAPUtil", are kept. Every other object is queued
        // for destruction.
        foreach (var iter in allObjects)
        {
            if (iter.GetComponent<ELog>() != null)
            {
                continue;
            }
            if (iter.GetComponent<Pushwoosh>() != null)
            {
                continue;
            }
            if (iter.GetComponent<PushNotificationsIOS>() != null)
            {
                continue;
            }
            if (iter.GetComponent<PushNotificationsAndroid>() != null)
            {
                continue;
            }
            if (iter.GetComponent<IAPPurchaser>() != null)
            {
                continue;
            }
            if (iter.GetComponent<Analytics_TALDAVIO>() != null)
            {
                continue;
            }
            if (iter.GetComponent<ShopPurchaseManager>() != null)
            {
                continue;
            }
            if (iter.GetComponent<ABM>() != null)
            {
                continue;
            }
            if (string.Equals(iter.name, "Unity IAP"))
            {
                continue;
            }
            if (string.Equals(iter.name, "IAPUtil"))
            {
                continue;
            }

            // Objects with a Singleton component go in a separate list, which is destroyed after
            // all the other objects.
            if (iter.GetComponent<Singleton>())
            {
                singletonObjects.Add(iter);
            }
            else
            {
                destroyedObjects.Add(iter);
            }
        }

        foreach (var iter in destroyedObjects)
        {
            try
            {
                Destroy(iter);
            }
            catch
            {

            }
        }
        foreach (var iter in singletonObjects)
        {
            try
            {
                Destroy(iter);
            }
            catch
            {
            }
        }

        Resources.UnloadUnusedAssets();
        GC.Collect();

        // Created after the FindObjectsOfType scan above, so the helper is not in either destroy
        // list and survives the teardown.
        GameObject startSceneHelper = new GameObject("_restartHelper");
        startSceneHelper.AddComponent<StartSceneReloadHelper>();
    }
}
