/*
 * Language tile in a selection list. Initialize shows the language flag and highlights the tile
 * matching the guild's language, or id 0 when the user has no guild. It stores that tile in the
 * static currentLanguageSelected, and Click unhighlights the previously stored tile first.
 */
using UnityEngine;
using UnityEngine.UI;

public class GuildLanguageItem : GuildSelectItem
{
	public SpriteSwapper flagImage;
	public Text languageText;
	
	public static GuildLanguageItem currentLanguageSelected = null;
	
	public override void Initialize(int id)
	{
		flagImage.SetSprite(VillageManager.Instance.GetLanguageFlag(id), false);
		if (BlitzHelper.currentUser.guild != null)
		{
			if (id == BlitzHelper.currentUser.guild.guildInfo.language)
			{
				this.ID = id;
				SetHighlight(true);
				currentLanguageSelected = this;
			}
		}
		else
		{
			if (id == 0)
			{
				this.ID = id;
				SetHighlight(true);
				currentLanguageSelected = this;
			}
		}
		base.Initialize(id);
	}
	
	public override void Click ()
	{
		if (currentLanguageSelected != null)
		{
			currentLanguageSelected.SetHighlight(false);
		}
		currentLanguageSelected = this;
		
		base.Click();
	}

}
