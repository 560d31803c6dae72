/*
 * Fills one skill row with the skill's icon, name and description, and passes the skill to its
 * unusable overlay. An unassigned icon is skipped.
 */
using UnityEngine;
using UnityEngine.UI;

public class TeamPanelSkill : MonoBehaviour
{
	public Image icon;
	public Text displayName;
	public Text description;

	public SkillUnuseablePanel skillUnuseablePanel;

	public void Setup( Skill skill )
	{
		if( icon != null )
		{
			icon.sprite = DMBundleUtil.LoadAsset<Sprite>( skill.img );
		}

		displayName.text = skill.localizedDisplayName;
		description.text = skill.localizedDescription;

		skillUnuseablePanel.Initialize( skill );
	}
}
