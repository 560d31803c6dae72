using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The end of a lost battle once the server has taken the result: shows the account exp that was
/// still gained, and its continue button leaves for the village.
/// </summary>
public class DefeatSequence : MonoBehaviour
{
	public Text m_ExpText;
	public Button m_ContinueButton;

	private bool m_Leaving;

	public void Setup(ServerObjects.ServerObj_Response response)
	{
		int exp = response.userExpAdded != null ? response.userExpAdded.Sum() : 0;
		m_ExpText.text = "+" + exp;
		m_Leaving = false;
		m_ContinueButton.onClick.RemoveListener(Continue);
		m_ContinueButton.onClick.AddListener(Continue);
		gameObject.SetActive(true);
		ZoopAnimation.StartZoop(gameObject);
	}

	private void Continue()
	{
		if (m_Leaving)
		{
			return;
		}
		m_Leaving = true;
		Singleton<PostBattleClearManager>.Instance.EnterVillage();
	}
}
