/*
 * Flag tile in a selection list. Initialize shows the flag sprite and highlights the tile whose id
 * matches the current guild's flag, or id 0 when there is no guild. It records that tile in the
 * static currentFlagSelected. Click unhighlights the previous tile before the base handler runs.
 */
using UnityEngine;
using UnityEngine.UI;

public class GuildFlagItem : GuildSelectItem
{
	public SpriteSwapper flagImage;

	public static GuildFlagItem currentFlagSelected = null;
	
	public override void Initialize (int id)
	{
		flagImage.SetSprite(VillageManager.Instance.GetGuildFlag(id), false);
		if (BlitzHelper.currentUser.guild != null)
		{
			if (id == BlitzHelper.currentUser.guild.guildInfo.flag)
			{
				this.ID = id;
				SetHighlight(true);
				currentFlagSelected = this;
			}
		}
		else
		{
			if (id == 0)
			{
				this.ID = id;
				SetHighlight(true);
				currentFlagSelected = this;
			}			
		}
		base.Initialize(id);
		
	}
	
	public override void Click()
	{
		if (currentFlagSelected != null)
		{
			currentFlagSelected.SetHighlight(false);
		}
		currentFlagSelected = this;
		
		base.Click();
	}
}
