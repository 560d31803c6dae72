/*
 * Moves the game from a finished battle back to the village in stages spread over several frames.
 * EnterVillage only raises a flag. The next Update switches the game state, shows the loading
 * screen and starts the Transition coroutine. That coroutine waits for the fade, loads an empty
 * scene, clears bundles, unloads assets and collects garbage, then loads the village scenes and
 * bundles while updating progress, and finally hands the village asset to VillageManager. m_Done
 * is false from the request until the coroutine reaches its end; in battle-test mode the coroutine
 * loads the tester scene and leaves m_Done false.
 */
using Core;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class PostBattleClearManager : Singleton<PostBattleClearManager>
{
    /// <summary>
    /// Pending request flag; Update clears it and starts the transition on the next frame.
    /// </summary>
    private bool m_EnterVillage = false;
    /// <summary>
    /// True while idle or after the village transition has finished.
    /// </summary>
    private bool m_Done = true;

    private Coroutine m_Transition = null;
    
    /// <summary>
    /// Countdown of calls until the next refresh of the byte text; the starting value of -1 makes
    /// the first call refresh at once.
    /// </summary>
    private int m_TimeSlice = -1;
    
    public bool IsDone()
    {
        return m_Done;
    }

    public void EnterVillage()
    {
        Debug.Log("PostBattleClearManager.EnterVillage() Transition requested");
        m_EnterVillage = true;
        m_Done = false;
    }

    /// <summary>
    /// Cancels a request that has not started yet and stops a running coroutine. m_Done stays false
    /// after a stop, so IsDone keeps reporting false.
    /// </summary>
    public void StopTransition()
    {
        if (m_EnterVillage)
        {
            Debug.Log("PostBattleClearManager.StopTransition() Transition stopped");
        }

        m_EnterVillage = false;

        if (!m_Done && m_Transition != null)
        {
            StopCoroutine(m_Transition);
        }
    }

    private IEnumerator Transition()
    {
        Debug.Log("PostBattleClearManager.Transition() Start " + Singleton<LoadingManager>.Instance.GetBigLoadTime());

        // Unloading waits for any fade in progress to finish.
        while (Singleton<LoadingManager>.Instance.isFading)
        {
            yield return null;
        }

        Debug.Log(Str.Build("PostBattleClearManager.Transition() Load empty scene ", Singleton<LoadingManager>.Instance.GetBigLoadTime().ToString()));
        // Battle objects are released by switching to an empty scene before bundles are cleared.
        // Scene loads through LoadScene take effect on the next frame, hence the yield.
        SceneManager.LoadScene("PostBattleClear");
        yield return null;

        Debug.Log(Str.Build("PostBattleClearManager.Transition() Unloading bundles ", Singleton<LoadingManager>.Instance.GetBigLoadTime().ToString()));

        // In the intro battle, the "intro_part02" bundle is marked persistent only for the
        // duration of the Clear call.
        if (!IntroTutorialManager.isIntroBattle)
        {
            ABMs.Clear();
        }
        else
        {
            MenusABM.Get().SetBundlePersistent("intro_part02");

            ABMs.Clear();

            MenusABM.Get().UnsetBundlePersistent("intro_part02");
        }

        SpriteSwapper.SetSpritesLoaded(false);

        yield return null;

        Debug.Log(Str.Build("PostBattleClearManager.Transition() Unloading assets and collect garbage ", Singleton<LoadingManager>.Instance.GetBigLoadTime().ToString()));
        // Asset unloading and garbage collection run after the bundles are cleared, so objects
        // that only those bundles referenced can be freed.
        Resources.UnloadUnusedAssets();
        GC.Collect();
        yield return null;

        if (BattleInitData.isBattleTest)
        {
            SceneManager.LoadScene("BattleTester");
        }
        else
        {
            Debug.Log(Str.Build("PostBattleClearManager.Transition() Start loading bundles ", Singleton<LoadingManager>.Instance.GetBigLoadTime().ToString()));

            Singleton<LoadingManager>.Instance.progress = 0.0f;

            int dailyRewardUnlock = GSProperties.ByIdAsInt(menu_DailyRewards.DAILY_REWARDS_REQUIRED_KEY_PROPERTY);
            // The daily reward is requested when the unlock property is 0 or less, meaning no key
            // is required, or when the user already holds the required key.
            if (dailyRewardUnlock <= 0 || BlitzHelper.currentUser.HasKey(dailyRewardUnlock))
            {
                ServerManager.Instance.SendMSG_getDailyReward(false);
            }

            // Tutorial bundles are fully loaded before any village scene load begins.
            if (IntroTutorialManager.isTutorial)
            {
                List<string> bundles = new List<string>()
                {
                    "intro_part02",
                    "tutorial"
                };
                var handle = MenusABM.Get().LoadBundleList(bundles);
                while (handle.IsDone() == false)
                {
                    yield return null;
                }
            }

            BundleLevelHandle menusSceneHandle = null;

            // Tutorial progress up to the second pre-battle checkpoint uses the tutorial menus
            // scene; later progress uses the normal menus.
            if (IntroTutorialManager.isTutorial && IntroTutorialManager.GetIntroTutorialProgress() <= IntroTutorialManager.PRE_SKEIN_BATTLE_TWO_CHECKPOINT)
            {
                menusSceneHandle = MenusABM.Get().LoadSceneAsync(VillageManager.TUTORIAL_SCENE_BUNDLE, "VillageMenus_Tutorial");
            }
            else
            {
                menusSceneHandle = MenusABM.Get().LoadSceneAsync(VillageManager.MENUS_SCENE_BUNDLE, "VillageMenus");
            }
            BundleLevelHandle mainSceneHandle = MenusABM.Get().LoadSceneAsync(VillageManager.VILLAGE_SCENE_BUNDLE, "Village");

            BundleListHandle listHandle = MenusABM.Get().LoadBundleList(VillageManager.REQUIRED_BUNDLE_LIST);
            var villageHandle = DMBundleUtil.LoadAssetAsync<GameObject>("Village03_Main");
            Singleton<LoadingManager>.Instance.SetDownloadingTextActive(true);
            // The bundle list, village asset and both scenes load in parallel, and the loop ends
            // only when all four are done.
            while (!listHandle.IsDone() || !villageHandle.IsDone() || !mainSceneHandle.IsDone() || !menusSceneHandle.IsDone())
            {
                UpdateProgress();
                yield return null;
            }

            Debug.Log("PostBattleClearManager.Transition() Wait for requried downloads " + Singleton<LoadingManager>.Instance.GetBigLoadTime());

            while (ABMs.IsDownloadingRequiredBundles())
            {
                UpdateProgress(); //re-update progress since it has been 10-30 seconds without updating UI.
                yield return null;
            }

            Singleton<LoadingManager>.Instance.SetDownloadingTextActive(false);

            Debug.Log(Str.Build("PostBattleClearManager.Transition() All bundles finished ", Singleton<LoadingManager>.Instance.GetBigLoadTime().ToString()));
            SpriteSwapper.SetSpritesLoaded(true);
            VillageManager.Instance.StartInitialization(villageHandle.GetAsset());

            Debug.Log(Str.Build("PostBattleClearManager.Transition() Done ", Singleton<LoadingManager>.Instance.GetBigLoadTime().ToString()));

            m_Done = true;
        }
    }

    /// <summary>
    /// Bundle progress fills 70% of the loading bar; for example, 0.5 shows as 0.35. The byte text
    /// is refreshed on every sixth call, because after a refresh the counter starts at 5 and counts
    /// down. A total size of 0 hides the text.
    /// </summary>
    private void UpdateProgress()
    {
        float progress = ABMs.GetProgress();
        Singleton<LoadingManager>.Instance.progress = progress * 0.7f;

        if (m_TimeSlice > 0)
        {
            m_TimeSlice--;
        }
        else
        {
            m_TimeSlice = 5;

            long downloaded = 0, size = 0;
            ABMs.GetBytes(ref downloaded, ref size);

            if (size == 0)
            {
                Singleton<LoadingManager>.Instance.SetDownloadingTextActive(false);
            }
            else
            {
                Singleton<LoadingManager>.Instance.SetDownloadedBytesText(downloaded, size);
            }
        }
    }

    void Update()
    {
        // Awful, but it works. Coroutines cannot yield on a "Wait for n update cycles" condition. WaitForEndOfFrame
        // sometimes does not give us time to unload upon fade-out thus sometimes our battle below 32MB dips. Feels worse
        // than doing this terrible stuff.
        if (m_EnterVillage)
        {
            // The flag is cleared before the coroutine starts, so each request starts the
            // transition only once.
            m_EnterVillage = false;
            GameStateManager.SetGameState(GameState.Village);

            m_Done = false;
            Singleton<LoadingManager>.Instance.ShowBigLoad(null);
            m_Transition = StartCoroutine(Transition());
        }
    }
}
