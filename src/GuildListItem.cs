/*
 * Shows one guild in a guild list. Initialize builds a Guild from the server info and fills the
 * flag, name, level, member count and public/private texts. It sets the affinity sprite when the
 * guild has a titan. A click shows a short loading indicator and then opens the guild members menu
 * set up with that stored Guild.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using I2.Loc;

public class GuildListItem : MonoBehaviour, IPointerClickHandler
{
	public SpriteSwapper guildIcon;
	public Text guildName;
	public Text guildType;
	public Text guildOpen;
	public SpriteSwapper icon1;
	public SpriteSwapper icon2;
	public Text guildLevelText;
	public Text guildMemberCountText;
	public SpriteSwapper property;
	
	private Guild guild;
	
	public void Initialize (ServerObjects.GuildInfo info)
	{
		guild = new Guild();
		guild.PopulateFromGuildInfo(info);
	
		guildIcon.SetSprite(VillageManager.Instance.GetGuildFlag(info.flag),false);
		guildName.text = info.name;
		guildLevelText.text = ScriptLocalization.TXT_SCRIPTS_Generic_LV+" "+guild.guildInfo.level;
		guildMemberCountText.text = guild.guildInfo.numMembers.ToString();

		Debug.Log("guildInfo.guildTitanID        = " + guild.guildInfo.guildTitanID);
		if (guild != null && guild.Titan != null)
		{
			Debug.Log("guildInfo.Titan.affinityImage = " + guild.Titan.affinityImage);
			property.SetSprite(guild.Titan.affinityImage,false);
		}
		else
		{
			
		}
		
		guildType.text = info.guildType == (int)GuildType.Open ? ScriptLocalization.TXT_SCRIPTS_GuildMembers_Public : ScriptLocalization.TXT_SCRIPTS_GuildMembers_Private;
		// Fewer than 50 members shows the open label; 50 or more shows the full label.
		guildOpen.text = info.numMembers < 50 ? ScriptLocalization.TXT_SCRIPTS_GuildListItem_Open : ScriptLocalization.TXT_SCRIPTS_GuildListItem_Full;
	}
	
	public void OnPointerClick(PointerEventData eventData)
	{
		Debug.Log("Clicked GuildListItem");
		// The loading indicator is shown for 0.6 seconds, and the members menu opens in its
		// completion callback.
		float loadingWaitTime = 0.6f;
		Singleton<LoadingManager>.Instance.ShowSmallLoad(loadingWaitTime, () => {
			VillageManager.Instance.OpenMenu<menu_GuildMembers>(
				VillageManager.MenuType.Menu_GuildMembers,
				(menu_GuildMembers menu) => {
					menu.Setup(this.guild);
			});
		}, -1);
	}
}
