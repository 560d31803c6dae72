/*
 * Bootstraps the app over several frames. It creates and initialises the error log once per
 * process and initialises analytics with the build number. It then trims the asset bundle caches,
 * sets common analytics attributes and creates a persistent audio listener, plus a LoadingManager
 * if none exists yet. Finally it shows the big loading screen, whose callback loads StartScene.
 */
using UnityEngine;
using System.Collections;
using ca.melvario.analytics;
using UnityEngine.SceneManagement;
using Core;

public class RealStartSceneManager : MonoBehaviour
{


    /// <summary>
    /// Static, so it survives scene reloads and a second pass through Start does not create another
    /// log object.
    /// </summary>
    static bool hasInstantiatedELog = false;
    public GameObject elogPrefab;
    public GameObject loadingManagerPrefab;
    public GameObject audioListenerPrefab;

    IEnumerator Start()
    {
        Debug.Log("real_start_scene start()");
        yield return null;

        Debug.Log("ELog.initAndSetAutoInit");

        if (!hasInstantiatedELog)
        {
            hasInstantiatedELog = true;
            Instantiate(elogPrefab);
            ELog.initAndSetAutoInit("http://tools.example/phpTools/elog_log.php", true, true);
         }



        yield return null;
        yield return null;
        Debug.Log("Analytics_TALDAVIO.Instance.init");

        yield return null;
        var bucketName = "darkmoonfirehose";
        var ver = StartSceneManager.m_buildNum.ToString();
        Analytics_TALDAVIO.Instance.init("YOUR_COGNITO_IDENTITY_POOL_ID", "us-east-1", bucketName, ver);
               
        // Each cache at or above the byte threshold is cleared; every cache gets its expiration
        // delay set, in seconds.
        for ( int i = 0; i < Caching.cacheCount; i++ ) {
            Cache c = Caching.GetCacheAt(i);
            if ( c.spaceOccupied >= 3000000000L ) {
                c.ClearCache();
            }
            c.expirationDelay = 2592000;
        }
        
        yield return null;

    	Debug.Log("setting some common attributes");
        Analytics.Instance.UpdateCommonAttribute("buildnum", StartSceneManager.m_buildNum);	

        Analytics.Instance.UpdateCommonAttribute("platform", Application.platform.ToString());        



        var audioListener = Instantiate(audioListenerPrefab);
        DontDestroyOnLoad(audioListener);
        
        Analytics.Instance.UpdateCommonAttribute("livemode", "true");

        Debug.Log("Instantiate(loadingManagerPrefab);");
        // The LoadingManager persists across loads, so one left over from an earlier pass is
        // reused rather than duplicated.
        var preExistingLoadingManager = FindObjectOfType<LoadingManager>();
        if (preExistingLoadingManager == null){
            var managerObj = Instantiate(loadingManagerPrefab);
            DontDestroyOnLoad(managerObj);
        }
        yield return null;
        yield return null;
        Debug.Log("loadind startscene");
        yield return null;

		LoadingManager.Instance.ShowBigLoad(delegate {
			SceneManager.LoadScene("StartScene");    	
    	});
    }
}
