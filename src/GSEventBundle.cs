/// <summary>
/// The menus an event type (the row id, a GSSchedule.EventType name) loads from the event menus bundle.
/// </summary>
[System.Serializable]
public class GSEventBundle : GSStaticData<GSEventBundle>
{
	public VillageManager.MenuType menuType;
	public VillageManager.MenuType menuType2;
}
