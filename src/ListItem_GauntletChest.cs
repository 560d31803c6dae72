/*
 * Shows one gauntlet chest marker, swapping between collected and not-collected panels. The
 * tooltip gives the chest number and either a collected note or the kills needed to earn it.
 */
using UnityEngine;

public class listitem_GauntletChest : MonoBehaviour
{
	[SerializeField]
	private GameObject m_NotCollectedPanel;

	[SerializeField]
	private GameObject m_CollectedPanel;

	[SerializeField]
	private TooltipButton m_TooltipButton;

	public void Initialize(int chestNumber, int killsRequired, bool collected)
	{
		if (collected)
		{
			m_TooltipButton.SetCustomTooltip(string.Format(I2.Loc.ScriptLocalization.Data_GSTooltip_headerText_GauntletChestCollected, chestNumber), I2.Loc.ScriptLocalization.Data_GSTooltip_infoText_GauntletChestCollected);
		}
		else
		{
			m_TooltipButton.SetCustomTooltip(string.Format(I2.Loc.ScriptLocalization.Data_GSTooltip_headerText_GauntletChestRequirements, chestNumber), 
				string.Format(I2.Loc.ScriptLocalization.Data_GSTooltip_infoText_GauntletChestRequirements, killsRequired));
		}

		m_NotCollectedPanel.SetActive(!collected);
		m_CollectedPanel.SetActive(collected);
	}
}
