// Scene and prefab content of the social screens (guilds, the guild chat ticker, PvP leaderboard,
// team select and battle logs, the shop's daily heroes, options and the account name): what their
// scenes and prefabs hold that the code reads.
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>The guild guardians the hub and the guardian menu show (their models are the guardian characters').</summary>
    public static readonly int[] SOCIAL_GUARDIANS = { 295 };

    static partial void RegisterSocialScreens()
    {
        Engine.RegisterPrefab(ResourcePaths.LISTITEM_PVPLEADERBOARD_RESOURCES_PATH, g => g.AddComponent<listItem_PvpLeaderboard>());
        Engine.RegisterPrefab(ResourcePaths.LISTITEM_PVPLEADERBOARDEND_RESOURCES_PATH, g => g.AddComponent<listItem_PvpLeaderboardEnd>());
        Engine.RegisterPrefab("GuildListItem", g => g.AddComponent<GuildListItem>());
        Engine.RegisterPrefab("GuildFlagItem", g => g.AddComponent<GuildFlagItem>());
        Engine.RegisterPrefab("GuildLanguageItem", g => g.AddComponent<GuildLanguageItem>());
        Engine.RegisterPrefab("listItem_GuildGifts", g => g.AddComponent<listItem_GuildGifts>());
        Engine.RegisterPrefab("GuildMemberItem", g => g.AddComponent<GuildMemberItem>());
        // A battle log's hero card: its height follows the log row's; tapping it shows the hero.
        Engine.RegisterPrefab(ResourcePaths.LISTITEM_UNITPVP_RESOURCES_PATH, g => { g.AddComponent<listItem_UnitPvp>(); g.AddComponent<LayoutElement>(); g.AddComponent<Button>(); });
    }

    /// <summary>The village's guild chat ticker (under the top bar) and the cameras that render the guardians.</summary>
    static void SocialVillage(VillageManager village)
    {
        // The ticker sits in the top bar's chat section; the options' guild chat switch shows or hides it.
        menu_VillageTop top = village.GetComponentInChildren<menu_VillageTop>(true);
        Transform chat = SocialRect("ChatSection", top.transform, 0f);
        Set(top, "chatSection", chat.gameObject);
        village.ChatObject = Ui<ChatTicker>("ChatTicker", chat).gameObject;
        village.guildGodCameras = new Camera[SOCIAL_GUARDIANS.Length];
        for (int i = 0; i < SOCIAL_GUARDIANS.Length; i++)
            village.guildGodCameras[i] = New<Camera>("GuildGodCamera" + i, village.transform);
    }

    /// <summary>The guild menus' guardian poses and list item prefabs, the PvP leaderboard's and tournament end's scroll boxes, the shop's daily hero cards.</summary>
    static void SocialMenus(MenuManager menus)
    {
        menu_GuildHub hub = menus.GetComponentInChildren<menu_GuildHub>(true);
        menu_GuildGods gods = menus.GetComponentInChildren<menu_GuildGods>(true);
        menu_Guild guild = menus.GetComponentInChildren<menu_Guild>(true);
        int n = SOCIAL_GUARDIANS.Length;
        guild.titanValues = new menu_Guild.PositionData[n];
        guild.cameraValues = new menu_Guild.PositionData[n];
        hub.titanValues = new menu_GuildHub.PositionData[n];
        hub.cameraValues = new menu_GuildHub.PositionData[n];
        gods.titanValues = new menu_GuildGods.PositionData[n];
        gods.rawImageRects = new RectTransform[n];
        gods.rawImages = new RawImage[n];
        for (int i = 0; i < n; i++)
        {
            int id = SOCIAL_GUARDIANS[i];
            hub.titanValues[i] = new menu_GuildHub.PositionData { id = id, rot = new Vector3(0f, 180f, 0f), size = 1f };
            hub.cameraValues[i] = new menu_GuildHub.PositionData { id = id, pos = new Vector3(0f, 1f, -5f), size = 2f };
            guild.titanValues[i] = new menu_Guild.PositionData { id = id, rot = new Vector3(0f, 180f, 0f), size = 1f };
            guild.cameraValues[i] = new menu_Guild.PositionData { id = id, pos = new Vector3(0f, 1f, -5f), size = 2f };
            gods.titanValues[i] = new menu_GuildGods.PositionData { id = id, rot = new Vector3(0f, 180f, 0f) };
            gods.rawImages[i] = Ui<RawImage>("God" + i, gods.transform);
            gods.rawImageRects[i] = gods.rawImages[i].rectTransform;
            GodListItem item = Ui<GodListItem>("GodListItem" + i, gods.rawImages[i].transform);
            Set(item, "m_TitanID", id);
            gods.godListItems.Add(item);
        }
        hub.guildListItemPrefab = Prefab("GuildListItem");
        hub.guildFlagItemPrefab = Prefab("GuildFlagItem");
        hub.guildLanguageItemPrefab = Prefab("GuildLanguageItem");
        Set(menus.GetComponentInChildren<menu_GuildGifts>(true), "m_GiftPrefab", Prefab("listItem_GuildGifts"));

        // The leaderboard's scroll box shows ten rows at a time.
        ScrollBox2 board = Ui<ScrollBox2>("ScrollBox", menus.GetComponentInChildren<menu_PvpLeaderboard>(true).transform);
        ((RectTransform)board.transform).sizeDelta = new Vector2(800f, 1000f);
        Set(menus.GetComponentInChildren<menu_PvpLeaderboard>(true), "m_ScrollBox", board);
        // The PvP menu's tournament-end popup lists the final standings in a scroll box of the same size.
        menu_Pvp pvp = menus.GetComponentInChildren<menu_Pvp>(true);
        pvp.subMenuTournamentEnd = Ui<subMenu_TournamentEnd>("subMenu_TournamentEnd", pvp.transform);
        ScrollBox2 standings = Ui<ScrollBox2>("ScrollBox", pvp.subMenuTournamentEnd.transform);
        ((RectTransform)standings.transform).sizeDelta = new Vector2(800f, 1000f);
        Set(pvp.subMenuTournamentEnd, "m_ScrollBox", standings);
        pvp.subMenuTournamentEnd.gameObject.SetActive(false);
        // Each chest's despawn animation calls its menu's reward screen when it ends, as the prefab's animation event does.
        guild.gauntletChestDespawnAnimation = ChestDespawn(guild);
        pvp.gauntletChestDespawnAnimation = ChestDespawn(pvp);

        menu_Shop shop = menus.GetComponentInChildren<menu_Shop>(true);
        Shop_HeroDealItem[] deals = new Shop_HeroDealItem[3];
        for (int i = 0; i < deals.Length; i++)
            deals[i] = Ui<Shop_HeroDealItem>("HeroDeal" + i, shop.transform);
        Set(shop, "heroDealItems", deals);
        menu_ShopBuyConfirmHeroes confirm = Ui<menu_ShopBuyConfirmHeroes>("menu_ShopBuyConfirmHeroes", shop.transform);
        confirm.gameObject.SetActive(false);
        foreach (string sprites in new[] { "imageRefRarity", "m_RaritySprites", "m_AffinityTokenSprites" })
            Set(confirm, sprites, HeroSprites(sprites, sprites == "m_AffinityTokenSprites" ? GSCharacter.affinities.Count : 5));
        Set(shop, "menuConfrmHeroes", confirm);

        // The guild's activity log scrolls its rows in a viewport; the members menu lists one row per member.
        guild.activityLogScrollRect = SocialScroll("ActivityLog", guild.transform);
        guild.activityLogTransform = guild.activityLogScrollRect.content;
        menus.GetComponentInChildren<menu_GuildMembers>(true).guildMemberPrefab = Prefab("GuildMemberItem");
        // The options' language list scrolls its language items in a viewport.
        menu_Options02 options = menus.GetComponentInChildren<menu_Options02>(true);
        ScrollRect languages = SocialScroll("LanguageList", options.transform);
        Set(options, "m_LanguageScrollRect", languages);
        Set(options, "m_LanguageTransform", languages.content);
        // The account name field calls the menu as the player types and when the field is left.
        menu_AccountName account = menus.GetComponentInChildren<menu_AccountName>(true);
        account.txtInputName = Ui<AccountNameCustomInputField>("InputName", account.transform);
        account.gameObject.AddComponent<AccountNameFieldEvents>().m_Menu = account;
        // The PvP team select, in the versus menu (the tournament menu's is in its prefab).
        menu_PvpVersusMenu versus = menus.GetComponentInChildren<menu_PvpVersusMenu>(true);
        versus.m_TeamSelect = TeamSelect(versus.transform);
    }

    /// <summary>A chest's despawn: one animation (a second long) whose end event calls the menu back.</summary>
    static UIAnimationSequence ChestDespawn(GameMenu menu)
    {
        UIAnimationSequence sequence = Ui<UIAnimationSequence>("GauntletChestDespawnAnimation", menu.transform);
        ChestDespawnEvent end = Ui<ChestDespawnEvent>("ChestDespawn", sequence.transform);
        end.m_Animation = end.gameObject.AddComponent<UI.UIBaseAnimationHandler>();
        end.m_Menu = menu;
        Set(sequence, "m_Animations", new System.Collections.Generic.List<UI.UIBaseAnimationHandler> { end.m_Animation });
        return sequence;
    }

    /// <summary>
    /// A team select: five panels for the opponent's heroes, four slots for the player's with an
    /// empty-slot marker each that bounces (ScaleBounce), the hero list's row, and the fight button,
    /// greyed while no hero is in a slot.
    /// </summary>
    static SubMenu_PvpTeamSelect TeamSelect(Transform menu)
    {
        SubMenu_PvpTeamSelect select = Ui<SubMenu_PvpTeamSelect>("TeamSelect", menu);
        select.m_EnemyPanels = new MapHeroPanel[5];
        for (int i = 0; i < select.m_EnemyPanels.Length; i++)
            select.m_EnemyPanels[i] = HeroPanel("EnemyPanel" + i, select.transform);
        select.m_SelectedPanels = new MapHeroPanel[SubMenu_PvpTeamSelect.MAX_SELECTABLE_UNITS];
        Transform[] emptySlots = new Transform[select.m_SelectedPanels.Length];
        for (int i = 0; i < select.m_SelectedPanels.Length; i++)
        {
            select.m_SelectedPanels[i] = HeroPanel("SelectedPanel" + i, select.transform);
            emptySlots[i] = SocialRect("EmptySlot", select.m_SelectedPanels[i].transform, 0f);
        }
        select.gameObject.AddComponent<ScaleBounce>().m_TargetTransforms = emptySlots;
        // The row of the player's hero list (a template, hidden).
        select.m_UnitPanelPrefab = HeroPanel("UnitPanel", select.transform);
        select.m_UnitPanelPrefab.gameObject.SetActive(false);
        select.m_StartGameButton = Ui<Button>("StartGameButton", select.transform);
        select.m_StartGameButton.gameObject.AddComponent<UIDesaturater>();
        return select;
    }

    /// <summary>A scroll view: a viewport 600 high and the content under it.</summary>
    static ScrollRect SocialScroll(string name, Transform parent)
    {
        ScrollRect scroll = Ui<ScrollRect>(name, parent);
        scroll.viewport = SocialRect("Viewport", scroll.transform, 600f);
        scroll.content = SocialRect("Content", scroll.viewport, 0f);
        return scroll;
    }

    static RectTransform SocialRect(string name, Transform parent, float height)
    {
        RectTransform rect = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
        rect.SetParent(parent, false);
        rect.sizeDelta = new Vector2(0f, height);
        return rect;
    }
}

/// <summary>
/// The account name field's events as menu_AccountName's scene sets them: each change calls
/// InputChanged, leaving the field calls InputDone (on the menu's copy too, as Unity's scene events).
/// </summary>
public class AccountNameFieldEvents : MonoBehaviour
{
    public menu_AccountName m_Menu;

    void Awake()
    {
        m_Menu.txtInputName.onValueChanged.AddListener(text => m_Menu.InputChanged());
        m_Menu.txtInputName.onEndEdit.AddListener(text => m_Menu.InputDone());
    }
}

/// <summary>
/// A chest's despawn animation event as its prefab sets it: when the animation ends, it calls the
/// menu's InitializeRewardsSequenceEvent (on each copy too, as a prefab's animation event).
/// </summary>
public class ChestDespawnEvent : MonoBehaviour
{
    public UI.UIBaseAnimationHandler m_Animation;
    public GameMenu m_Menu;

    void Awake()
    {
        m_Animation.AddAnimationEvent(-1f, () => m_Menu.SendMessage("InitializeRewardsSequenceEvent"));
    }
}
