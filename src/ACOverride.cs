using System.Collections;
using UnityEngine;

/// <summary>
/// A follow-up action that plays right after another action controller's hits (a friendship
/// combo, a reused skill): its own action controller, set up on its own caster and targets.
/// </summary>
public class ACOverride : MonoBehaviour
{
	public ActionController overrideActionController;
	public bool playComboText = true;

	protected ActionController m_OriginalActionController;

	public virtual void setAC(ActionController ac)
	{
		m_OriginalActionController = ac;
		overrideActionController.autoStart = false;
	}

	/// <summary>Plays the follow-up to its end, then removes this override.</summary>
	public virtual IEnumerator Play()
	{
		if (playComboText && overrideActionController.character != null)
		{
			BattleCharacter comboCharacter = overrideActionController.character.GetComponent<BattleCharacter>();
			if (comboCharacter != null && comboCharacter.character.friendshipSkill != null && BattleUIManager.Instance() != null)
			{
				BattleUIManager.Instance().ShowSkillActivation(comboCharacter.character.friendshipSkill);
			}
		}
		overrideActionController.gameObject.SetActive(true);
		yield return overrideActionController.startAction();
		Destroy(gameObject);
	}
}
