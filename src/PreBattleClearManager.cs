/*
 * Clears out the current scene and asset bundles before a battle, then loads the battle's bundles
 * and scene and passes the loaded level and a character loader to BattleManager. EnterBattle only
 * sets a flag. The next Update consumes that flag, switches the game state, shows the big loading
 * screen and starts Transition. Transition waits out any fade, swaps to an empty scene, frees
 * bundles and assets, then runs one of two load coroutines. m_Done stays false from the request
 * until a load coroutine finishes, and callers poll it through IsDone.
 */
using UnityEngine;
using System.Collections;
using Core;
using UnityEngine.SceneManagement;

public class PreBattleClearManager : Singleton<PreBattleClearManager> {

    /// <summary>
    /// Set by EnterBattle and cleared by the next Update or by StopTransition, so one request
    /// starts one transition.
    /// </summary>
    bool m_EnterBattle;

    Coroutine m_Transition;

    /// <summary>
    /// Inner load coroutine started by Transition; it stays null until Transition reaches its load
    /// step.
    /// </summary>
    Coroutine m_Load;
        
    /// <summary>
    /// Starts true so IsDone reports nothing pending before the first request.
    /// </summary>
    bool m_Done = true;

    /// <summary>
    /// Frame countdown for the byte text in UpdateProgress; the initial -1 makes the first call
    /// refresh at once.
    /// </summary>
    int m_TimeSlice = -1;
    	
    public bool IsDone() {
        return m_Done;
    }

    public void EnterBattle() {
        Debug.Log("PreBattleClearManager.EnterVillage() Transition requested");
        m_EnterBattle = true;
        m_Done = false;
    }

    public void StopTransition()
    {
        if ( m_EnterBattle ) {
            Debug.Log("PreBattleClearManager.StopTransition() Transition stopped");
        }

        m_EnterBattle = false;
        // Coroutines are stopped only while a transition is pending, and m_Load is checked on its
        // own because it may not have been started yet.
        if ( m_Done == false && m_Transition != null ) {
            StopCoroutine(m_Transition);
            if ( m_Load != null ) {
                StopCoroutine(m_Load);
            }
        }
    }

    IEnumerator Transition() {
        Debug.Log("PreBattleClearManager.Transition() Start " + LoadingManager.Instance.GetBigLoadTime());
        while ( LoadingManager.Instance.isFading ) {
            yield return null;                
        }

        Debug.Log("PreBattleClearManager.Transition() Load empty scene " + LoadingManager.Instance.GetBigLoadTime());
        SceneManager.LoadScene("PreBattleClear");
        // Waits one frame so the empty scene has replaced the old one before bundles are cleared.
        yield return null;

        Debug.Log("PreBattleClearManager.Transition() Unload bundles " + LoadingManager.Instance.GetBigLoadTime());
        ABMs.Clear();
        SpriteSwapper.SetSpritesLoaded(false);

        yield return null;

        Debug.Log("PreBattleClearManager.Transition() Unloading assets and collect garbage " + LoadingManager.Instance.GetBigLoadTime());
        // Runs after the bundles are cleared and the old scene is gone, so assets referenced only
        // by them can be released.
        Resources.UnloadUnusedAssets();
        System.GC.Collect();

        yield return null;

        LoadingManager.Instance.progress = 0.0f;

        // If the start scene never ran and this is not a battle test, the flow goes back to
        // StartScene and m_Done is left false.
        if ( ! BlitzHelper.startSceneRan && ! BattleInitData.isBattleTest ) {
            SceneManager.LoadScene("StartScene");
            yield break;
        }
            
        if ( ! IntroTutorialManager.isIntroBattle ) {
            // Yielding the started coroutine keeps Transition running until the load finishes;
            // storing it in m_Load lets StopTransition stop it.
            yield return m_Load = StartCoroutine(DoNonIntroTutorialLoad());
        } else {
            yield return m_Load = StartCoroutine(DoIntroTutorialLoad());
        }        
    }

    IEnumerator DoNonIntroTutorialLoad() {
        Debug.Log("PreBattleClearManager.Transition() Start loading bundles " + LoadingManager.Instance.GetBigLoadTime());

        var charLoader = new CharLoader();
        charLoader.Initialize();
             
        // An empty map asset name gives no level handle, so StartInitialization later receives a
        // null level.
        BundleAssetHandle<GameObject> levelHandle = BattleInitData.map.assetName.IsEmpty() ? null : DMBundleUtil.LoadAssetAsync<GameObject>(BattleInitData.map.assetName);
        MenusABM.Get().LoadBundleList(BattleManager.REQUIRED_BUNDLE_LIST, false);                  
        CharABM.Get().LoadBundle("fx", false, true);
        CharABM.Get().LoadBundle("tutorial_fx", false, true);
        BundleLevelHandle mainSceneHandle = MenusABM.Get().LoadSceneAsync(BattleManager.BATTLE_SCENE_BUNDLE, "Battle");
                        
        LoadingManager.Instance.SetDownloadingTextActive(true);

        // Waits in two phases, first for all bundle loads and then for required downloads,
        // updating the progress display every frame.
        while ( ABMs.IsLoading() ) {
            UpdateProgress();
            yield return null;
        }

        Debug.Log("PreBattleClearManager.Transition() Wait for requried downloads " + LoadingManager.Instance.GetBigLoadTime());

        while ( ABMs.IsDownloadingRequiredBundles() ) {
            UpdateProgress();
            yield return null;
        }

        LoadingManager.Instance.SetDownloadingTextActive(false);
        SpriteSwapper.SetSpritesLoaded(true);

        BattleManager.Instance().StartInitialization(levelHandle != null ? levelHandle.GetAsset() : null, charLoader);

        Debug.Log("PreBattleClearManager.Transition() Done " + LoadingManager.Instance.GetBigLoadTime());
        m_Done = true;
    }

    IEnumerator DoIntroTutorialLoad() {
        var charLoader = new CharLoader();
        charLoader.Initialize();
             
        BundleAssetHandle<GameObject> levelHandle = BattleInitData.map.assetName.IsEmpty() ? null : DMBundleUtil.LoadAssetAsync<GameObject>(BattleInitData.map.assetName);

        // The intro path skips the required bundle list, the fx bundles and progress updates. It
        // takes the battle scene from the streaming manager only when not in sim mode and that
        // bundle is already loaded there.
        BundleLevelHandle mainSceneHandle = null;
        if ( ABM.IsSimMode() ) {
            mainSceneHandle = MenusABM.Get().LoadSceneAsync(BattleManager.BATTLE_SCENE_BUNDLE, "Battle");   
        } else if ( StreamingBundlesManager.Instance.IsBundleLoaded(BattleManager.BATTLE_SCENE_BUNDLE) ) {
            mainSceneHandle = StreamingBundlesManager.Instance.LoadSceneAsync(BattleManager.BATTLE_SCENE_BUNDLE, "Battle");
        } else {
            mainSceneHandle = MenusABM.Get().LoadSceneAsync(BattleManager.BATTLE_SCENE_BUNDLE, "Battle");   
        }

        Debug.Log("PreBattleClearManager.Transition() Tutorial wait for scene " + LoadingManager.Instance.GetBigLoadTime());
        while ( ! mainSceneHandle.IsDone() ) {
            yield return null;
        }

        Debug.Log("PreBattleClearManager.Transition() Tutorial wait for level " + LoadingManager.Instance.GetBigLoadTime());
        SpriteSwapper.SetSpritesLoaded(true);
        // A null level handle skips this wait.
        while ( levelHandle != null && ! levelHandle.IsDone() ) {
            yield return null;
        }

        BattleManager.Instance().StartInitialization(levelHandle != null ? levelHandle.GetAsset() : null, charLoader);

        Debug.Log("PreBattleClearManager.Transition() Done " + LoadingManager.Instance.GetBigLoadTime());
        m_Done = true;
    }

    /// <summary>
    /// Maps bundle progress onto 90% of the bar, so 0.5 shows as 0.45. The byte text refreshes on
    /// every sixth call: after a refresh sets 5, the next five calls count down to 0 and return
    /// early. When nothing has been requested, the downloading text is hidden instead.
    /// </summary>
    void UpdateProgress() {
        float total = ABMs.GetProgress();
        LoadingManager.Instance.progress = total * 0.9f;

        if ( m_TimeSlice > 0 ) {
            m_TimeSlice -= 1;
            return;
        }

        m_TimeSlice = 5;

        long downloaded = 0;
        long requested = 0;
        ABMs.GetBytes(ref downloaded, ref requested);

        if ( requested == 0 ) {
            LoadingManager.Instance.SetDownloadingTextActive(false);
        } else {
            LoadingManager.Instance.SetDownloadedBytesText(downloaded, requested);
        }
    }

    void Update()
    {
        if ( m_EnterBattle )
        {
            // The flag is cleared first so the transition starts only once per request.
            m_EnterBattle = false;
            GameStateManager.SetGameState(GameState.Battle);
            m_Done = false;

            LoadingManager.Instance.ShowBigLoad();
            m_Transition = StartCoroutine(Transition());
        }
    }
}
