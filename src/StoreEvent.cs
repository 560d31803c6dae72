/*
 * Scheduled store event that pairs a static store event row with a schedule and exposes it through
 * ISchedulable. FromStatic copies the row's serialized fields into a new instance. Clicking the
 * badge in the main phase opens the event's featured store item or the shop at the event's
 * category. The badge shows only while at least one of the event's items is visible in the store.
 * The ISchedulable text members forward to the same-named members of the base type.
 */
using I2.Loc;
using AOT;

public class StoreEvent : GSStoreEvent, ISchedulable
{
    public GSSchedule schedule {get; set;}

    #region cloning
    public static StoreEvent FromStatic(string id, GSSchedule schedule)
	{
		var static_item = GSStoreEvent.ByID(id);

		// The item list is not copied; the new instance builds its own on first access by matching
		// its id.
		return new StoreEvent
		{
			id = static_item.id,
			storeCategory = static_item.storeCategory,
			storeItemID = static_item.storeItemID,
			shopButtonOverride = static_item.shopButtonOverride,
			daily = static_item.daily,
			schedule = schedule
		};
	}
	#endregion

    public void BadgeClicked()
    {
        // Only the main phase acts; clicks in the pre and post phases do nothing.
        switch(schedule.state)
        {
            case ScheduleState.PrePhase:
                break;
            case ScheduleState.MainPhase:
				// A positive store item id opens that item. Otherwise the shop opens at the
				// event's category.
				if (storeItemID > 0)
				{
					OpenStoreEventMenu(this);
				}
				else
				{
					VillageManager.Instance.OpenMenu<menu_Shop>(VillageManager.MenuType.Menu_Shop, aMenu => 
					{ 
						aMenu.Setup(this.storeCategory, false, false, LocalUser.UserResoureType.none);
					});
				}
				break;
            case ScheduleState.PostPhase:
                break;
        }
    }

    public bool BadgeVisible()
	{

		// Items whose store entry cannot be found are skipped. An event with no items never shows
		// its badge.
		foreach (var item in items)
		{
			var sitem = DB.StoreDB.GetStoreItemFaster(item.storeItemID);

			if (sitem != null)
			{
				if (DB.StoreDB.IsItemVisible(sitem))
				{
					return true;
				}
			}
		}

		return false;
	}

	private void OpenStoreEventMenu(StoreEvent storeEvent)
    {
        GSStoreItems storeItem = DB.StoreDB.GetStoreItem(storeEvent.storeItemID);
        // An unresolvable store item id is logged and the click does nothing.
        if (storeItem == null)
        {
            UnityEngine.Debug.LogError("listItem_TrackerBadge.OpenStoreEventMenu: Store event with id \"" + storeEvent.id + "\" has an invalid store item id \"" + storeEvent.storeItemID + "\".");
            return;
        }

        DB.StoreDB.OpenStoreMenu(storeItem);
    }

    public void UpdateNotifications()
    {
    }

    public void MarkSeen()
    {

    }

    #region ISchedulable
    string ISchedulable.Title
    {
        get { return Title; }
    }

    string ISchedulable.Desc
    {
        get { return Desc; }
    }

    string ISchedulable.MainBackgroundImage
    {
        get { return MainBackgroundImage; }
    }

    string ISchedulable.ActionButtonImage
    {
        get { return ActionButtonImage; }
    }

    string ISchedulable.InfoTooltipID
    {
        get { return InfoTooltipID; }
    }

    string ISchedulable.RulesTitleText
    {
        get { return RulesTitleText; }
    }

    string ISchedulable.RulesTooltipHeaderText
    {
        get { return RulesTooltipHeaderText; }
    }

    string ISchedulable.RulesTooltipInfoText
    {
        get { return RulesTooltipInfoText; }
    }
    #endregion
}
