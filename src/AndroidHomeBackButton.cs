/*
 * On release of the Escape key, asks through a yes/no popup whether to minimize the game. On
 * confirmation it moves the Android activity's task to the back.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.Events;

public class AndroidHomeBackButton : MonoBehaviour
{
	[SerializeField] private bool m_OnLoadingScreen;
	private void ConfirmSendToBackground(bool confirmed)
	{
		if (!confirmed)
		{
			return;
		}
		
		Debug.Log("AndroidHomeBackButton.SendToBackground: Android home button press.");
		AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
		currentActivity.Call<bool>("moveTaskToBack", true);
	}
	private void Update()
	{
		if (Input.GetKeyUp(KeyCode.Escape))
		{
			// && binds tighter than ||. On the loading screen the popup opens only when no popup
			// is active. Elsewhere it opens only when the back-button stack is empty.
			if (m_OnLoadingScreen && !PopupManager.Instance().IsPopupActive() || !m_OnLoadingScreen && AndroidBackButton.IsStackEmpty())
				PopupManager.Instance().NewYesNoPopup(ScriptLocalization.TXT_SCRIPTS_LeavingPopup_LeavingSoSoon, ScriptLocalization.TXT_SCRIPTS_LeavingPopup_MinimizeTheGame, ConfirmSendToBackground);		
		}
	}
}
