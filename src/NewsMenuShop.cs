using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// News prefab for the shop type news item.
/// </summary>
public class NewsMenuShop : NewsMenuContent {

	[SerializeField] Text m_TimerTitle;
	[SerializeField] Text m_TimeText;
	[SerializeField] Button m_ShopButton;

	/// <summary>
	/// SpriteSwappers for the three shop contents slots. Add a fourth one if
	/// we've ever allow a fourth content to be in a news shop.
	/// </summary>
	[SerializeField] List<SpriteSwapper> m_Contents;

	// Hero image for the display
	[SerializeField] Image m_HeroImage;

	// The event's ScheduleID that would indicate where this button should go in
	// the menu. The schedule manager can be looked at to get a Schedulable from
	// this ID and call OnBadgeClicked to trigger that navigation.
	string m_ScheduleID;

	/// <summary>
	/// Initialize the view with the news object.
	/// </summary>
	/// <param name="content">Content that we're displaying.</param>
	public override void Initialize(ServerObjects.News content) {
		if(content == null) {
			return;
		}
		base.Initialize(content);

		if(!string.IsNullOrEmpty(content.shopPackItemMain)) {
			LoadSprite(m_HeroImage, content.shopPackItemMain);
			m_HeroImage.gameObject.SetActive(true);
		} else {
			m_HeroImage.gameObject.SetActive(false);
		}
		m_TimerTitle.text = LocUtil.Localize("TXT_UI_Shop_Sale_Ending_Countdown");
		// Assumes the sale has not ended; the countdown is end time minus the current DB time in
		// seconds.
		m_TimeText.text = TimeStringConverter.SecToString((int)content.endTime - (int)DBTimeHelper.GetCurrentDBTimestamp(),
			TimeStringConverter.timeFormat.dayHourMinSec_Letters);

		// Only the first three item IDs are supported and each needs a matching m_Contents entry;
		// a null ID leaves that slot's previous sprite in place.
		if(content.shopPackItemID0 != null) {
			PopulateShopContent(m_Contents[0], content.shopPackItemID0);
		}
		if(content.shopPackItemID1 != null) {
			PopulateShopContent(m_Contents[1], content.shopPackItemID1);
		}
		if(content.shopPackItemID2 != null) {
			PopulateShopContent(m_Contents[2], content.shopPackItemID2);
		}

		// The destination of the Event News will be set up on the schedulable
		m_ScheduleID = content.EventScheduleID;
		gameObject.SetActive(true);
	}

	private void PopulateShopContent(SpriteSwapper spriteSwapper, string itemID) {
		var shopContent = GSItem.ByNameId(itemID);
		if(shopContent == null) {
			Debug.Log(string.Format("Failed to find GSItem for id: {0}", itemID));
			spriteSwapper.gameObject.SetActive(false);
			return;
		}

		// An explicit item image takes priority over any category-specific lookup.
		if(shopContent.img != null) {
			spriteSwapper.SetSprite(shopContent.img, false);
			return;
		}

		switch(shopContent.category) {
		case ItemDataCategory.Item:
			// Find the hero for the sprite
			var attribs = DB.ItemDB.GetItemAttributes(shopContent.ID);
			// Uses the first attribute's val1 as the character class ID; no attributes would make
			// FirstOrDefault return the default.
			var itemCharacter = GSCharacter.ByClassID(attribs.FirstOrDefault().val1);
			if(itemCharacter != null) {
				spriteSwapper.SetSprite(itemCharacter.image, false);
			}
			break;
		// These categories keep whatever sprite the slot already shows.
		case ItemDataCategory.Shard:
			break;
		case ItemDataCategory.RankupItem:
			// We need to find the GSCharacter for this item.
			var rankupCharacter = GSCharacter.ByClassID(DB.ClassDB.GetRankupItemClass(shopContent.ID));
			if(rankupCharacter != null) {
				spriteSwapper.SetSprite(rankupCharacter.image, false);
			}
			break;
		case ItemDataCategory.Currency:
			spriteSwapper.SetSprite(DB.ItemDB.CurrencySpritePath(shopContent.ID, false), false);
			break;
		case ItemDataCategory.ProfileIcon:
		case ItemDataCategory.Accessory:
		case ItemDataCategory.RuneShards:
		case ItemDataCategory.Pet:
			break;
		}
	}

	/// <summary>
	/// Button click handler that goes to the shop.
	/// </summary>
	public void OnShopButtonClicked() {
		if(string.IsNullOrEmpty(m_ScheduleID)) {
			return;
		}

		var scheduleItem = GSSchedule.ByScheduleItemID(m_ScheduleID);
		if(scheduleItem != null) {
			GSSchedule.GetSchedulable(scheduleItem).BadgeClicked();
			VillageManager.TryGetMenu<menu_Mail>().CloseMenu();
		}
	}
}
