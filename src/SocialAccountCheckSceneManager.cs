using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;


public class SocialAccountCheckSceneManager : MonoBehaviour
{

    enum ConflictCaseResolution
    {
        noConflict,
        UseSocialData,
        UseLocalData,
    };

    ServerObjects.AccountConflictObj conflictObj;


    void Awake()
    {
        StartCoroutine(ConflictCheckProcess());
    }

    IEnumerator ConflictCheckProcess()
    {
        Debug.LogWarning("[SOCIAL SCENE TEST] starting conflict check");
        bool authenticationDone = false;
        bool authenticationSuccessful = false;
        SingletonWithoutMonoBehaviour<SocialManager>.Instance.Authenticate((success) =>
        {
            authenticationDone = true;
            authenticationSuccessful = success;
        });
        float breakOut = Time.realtimeSinceStartup + 180;//3 minutes... this is probably a while
        while (!authenticationDone && Time.realtimeSinceStartup < breakOut)
        {
            yield return null;
        }
        if (string.IsNullOrEmpty(SingletonWithoutMonoBehaviour<SocialManager>.Instance.PlatformID()))
        {
            Proceed(ConflictCaseResolution.UseLocalData,11);
            yield break;
        }

        ServerManager.Instance.SendMSG_checkLinkedAccounts(SingletonWithoutMonoBehaviour<SocialManager>.Instance.GetPlatformString(), SingletonWithoutMonoBehaviour<SocialManager>.Instance.PlatformID(), (ServerObjects.ServerObj_Response resp) =>
		{
			Debug.LogWarning("[SOCIAL SCENE TEST] response received: " +resp.success);
			if (resp.success && resp.accountConflicts != null)
			{
				Debug.LogWarning("[SOCIAL SCENE TEST] response received 2");
				Debug.LogWarning("[SOCIAL SCENE TEST] r userID: " +resp.accountConflicts.userID);
				Debug.LogWarning("[SOCIAL SCENE TEST] r platuserID: " + SingletonWithoutMonoBehaviour<SocialManager>.Instance.PlatformID());
				
				conflictObj = resp.accountConflicts;//stash it away
				if (!BlitzPlayerPrefs.HasKey("userID"))
				{
					Proceed(ConflictCaseResolution.UseSocialData,2); //automatically use this account
				}
				else if (BlitzPlayerPrefs.HasKey("userID") && BlitzPlayerPrefs.GetInt("userID", 0) == conflictObj.userID)
				{
					Proceed(ConflictCaseResolution.UseLocalData, 3);
				}
				else
				{
					PopupManager.Instance().NewConfirmationPopup(I2.Loc.ScriptLocalization.TXT_UI_AccountConflict_AccountFound,
						string.Format(I2.Loc.ScriptLocalization.TXT_SCRIPTS_AccountConflict_FoundWantToLoad,
							GameUtil.DecodeNonAsciiString(conflictObj.username),
							conflictObj.level),
						I2.Loc.ScriptLocalization.TXT_UI_Generic_Yes.ToUpper(),
						I2.Loc.ScriptLocalization.TXT_UI_Generic_No.ToUpper(),
						delegate
						{
							Proceed(ConflictCaseResolution.UseSocialData,4);
						},
						delegate
						{
							PopupManager.Instance().NewConfirmationPopup(I2.Loc.ScriptLocalization.TXT_SCRIPTS_AccountConflict_ReplaceAccount,
								string.Format(I2.Loc.ScriptLocalization.TXT_SCRIPTS_AccountConflict_ReplaceStoredProgress, GameUtil.DecodeNonAsciiString(conflictObj.username), conflictObj.level),
							I2.Loc.ScriptLocalization.TXT_UI_Generic_Yes.ToUpper(),
							I2.Loc.ScriptLocalization.TXT_UI_Generic_No.ToUpper(),
							delegate
							{
								ServerManager.Instance.SendMSG_removeSocialLink(conflictObj.platform, conflictObj.platformID, conflictObj.userID, conflictObj.password, (ServerObjects.ServerObj_Response removeLinkResp) =>
								{
                                    Proceed(ConflictCaseResolution.UseLocalData,4);
								});
							},
							delegate
							{
							SingletonWithoutMonoBehaviour<SocialManager>.Instance.authenticationSuccessful = false;
							Proceed(ConflictCaseResolution.UseLocalData,4);
							}
						);
						},
						ColorConstants.buttonYellow,
						ColorConstants.buttonRed
					);
				}
            }else{
                Proceed(ConflictCaseResolution.UseLocalData,1);
            }
		});
    }


    void Proceed(ConflictCaseResolution solution,int debugNum)
    {
        StopAllCoroutines();
        Debug.LogWarning("[SOCIAL SCENE TEST]: proceeding with: " + solution + " num: "+debugNum);
        SingletonWithoutMonoBehaviour<SocialManager>.Instance.userCheckinDone = true;
        switch (solution)
        {
            case ConflictCaseResolution.UseSocialData:
                PlayerPrefs.DeleteAll();
                BlitzPlayerPrefs.SetInt("userID", conflictObj.userID);
                BlitzPlayerPrefs.SetString("userPass", conflictObj.password);
                StartSceneManager.RestartGame();
                break;
            case ConflictCaseResolution.noConflict:
                //its game on time
            default:
                SceneManager.LoadScene("StartScene", LoadSceneMode.Single);
                break;
        }
    }

    string GetPlatformString()
    {
#if UNITY_ANDROID
        return "GP";
#elif UNITY_IOS
        return "IOS";
#elif UNITY_WSA
        return "WS";
#else
        return "GP";
#endif
    }
}
