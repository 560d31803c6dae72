/*
 * Shows an overlay on a skill that cannot be used and greys it out. It shows one reason icon, with
 * silence ranked above lock and lock above cooldown.
 */
using UnityEngine;
using UnityEngine.UI;



public class SkillUnuseablePanel : MonoBehaviour
{
	[SerializeField]
	private UIDesaturater m_Desaturater;
	[SerializeField]
	private Text mTurnsUntilUseableText;
	[SerializeField]
	private GameObject mSilencedIcon;
	[SerializeField]
	private GameObject mSkillLockedIcon;
	[SerializeField]
	private GameObject mCooldownIcon;



	public void Initialize(Skill skill)
	{
		gameObject.SetActive(!skill.IsUseable());
		m_Desaturater.SetGreyscaled(!skill.IsUseable());

		mSilencedIcon.SetActive(skill.IsSilenced());
		mSkillLockedIcon.SetActive(!skill.IsSilenced() && skill.IsLocked());
		mCooldownIcon.SetActive(!skill.IsSilenced() && !skill.IsLocked() && skill.IsOnCooldown());

		mTurnsUntilUseableText.gameObject.SetActive(!skill.IsUseable());

		// The countdown uses the same ranking. With silence 2 and cooldown 3 it shows "2". If no
		// counter is positive, the text keeps its previous value.
		if (skill.silenceDurationRemaining > 0)
		{
			mTurnsUntilUseableText.text = skill.silenceDurationRemaining.ToString();
		}
		else if (skill.lockDurationRemaining > 0)
		{
			mTurnsUntilUseableText.text = skill.lockDurationRemaining.ToString();
		}
		else if(skill.currentCooldown > 0)
		{
			mTurnsUntilUseableText.text = skill.currentCooldown.ToString();
		}
	}
}
