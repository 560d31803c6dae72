/// <summary>
/// Paths under Resources of the prefabs that are loaded by path: the list items and the generic popup.
/// </summary>
public static class ResourcePaths
{
    /// <summary>
    /// Each value is a path relative to a Resources folder, written with forward slashes and no
    /// file extension, the form Resources.Load takes; moving or renaming a prefab means updating
    /// its string here, since a wrong path only shows up when the load runs.
    /// </summary>
    public const string LISTITEM_CHARACTER_RESOURCES_PATH = "ListItems/listItem_Character";
    public const string LISTITEM_COLLECTIONPET_RESOURCES_PATH = "ListItems/listItem_CollectionPet";
    public const string LISTITEM_DAILYQUEST_RESOURCES_PATH = "ListItems/listItem_DailyQuest";
    public const string LISTITEM_DAILYREWARDS_RESOURCES_PATH = "ListItems/listItem_DailyRewards";
    /// <summary>
    /// The constant says EVENTREWARD but the prefab name is plural, listItem_EventRewards; the
    /// string, not the constant name, has to match the asset.
    /// </summary>
    public const string LISTITEM_EVENTREWARD_RESOURCES_PATH = "ListItems/listItem_EventRewards";
    public const string LISTITEM_EXPCRYSTAL_RESOURCES_PATH = "ListItems/listItem_ExpCrystal";
    public const string LISTITEM_GENERICNAMED_RESOURCES_PATH = "ListItems/listItem_GenericItemNamed";
    public const string LISTITEM_GENERIC_RESOURCES_PATH = "ListItems/listItem_GenericItem";
    public const string LISTITEM_HERO_PIECE_RESOURCES_PATH = "ListItems/listItem_HeroPiece";
    public const string LISTITEM_HORIZONTALREWARD_RESOURCES_PATH = "ListItems/listItem_HorizontalReward";
    public const string LISTITEM_LEAGUEHEADER_RESOURCES_PATH = "ListItems/listItem_LeagueHeader";
    public const string LISTITEM_NOTE_ITEM_RESOURCES_PATH = "ListItems/listItem_NoteItem";
    /// <summary>
    /// These two prefabs carry the expandListItem_ prefix rather than listItem_, though their
    /// constant names do not show it.
    /// </summary>
    public const string LISTITEM_PETEGGS_RESOURCES_PATH = "ListItems/expandListItem_PetEggs";
    public const string LISTITEM_PET_RESOURCES_PATH = "ListItems/expandListItem_Pet";
    public const string LISTITEM_PLAYERPROFILECHARACTER_RESOURCES_PATH = "ListItems/listItem_PlayerProfileCharacter";
    public const string LISTITEM_PVPBATTLELOG_RESOURCES_PATH = "ListItems/listItem_PvpBattleLog";
    public const string LISTITEM_PVPLEADERBOARDEND_RESOURCES_PATH = "ListItems/listItem_PvpLeaderboardEnd";
    public const string LISTITEM_PVPLEADERBOARDMINI_RESOURCES_PATH = "ListItems/listItem_PvpLeaderboardMini";
    public const string LISTITEM_PVPLEADERBOARD_RESOURCES_PATH = "ListItems/listItem_PvpLeaderboard";
    public const string LISTITEM_PVPMAINHORIZONTALREWARD_RESOURCES_PATH = "ListItems/listItem_PvpMainHorizontalReward";
    public const string LISTITEM_PVPOPPONENT_RESOURCES_PATH = "ListItems/listItem_PvpOpponent";
    /// <summary>
    /// The asset name spells out TournyWeekReward, longer than the constant name.
    /// </summary>
    public const string LISTITEM_PVPTOURNYREWARD_RESOURCES_PATH = "ListItems/listItem_PvpTournyWeekReward";
    public const string LISTITEM_SPECIALOFFER_RESOURCES_PATH = "ListItems/listItem_SpecialOfferItem";
    public const string LISTITEM_UNITPVP_RESOURCES_PATH = "ListItems/listItem_UnitPvp";
    public const string LISTITEM_UNIT_RESOURCES_PATH = "ListItems/listItem_Unit";
    /// <summary>
    /// This is the one path outside ListItems: the popup prefab sits under a Popups folder.
    /// </summary>
    public const string GENERIC_POPUP_RESOURCES_PATH = "Popups/GenericPopup";
}
