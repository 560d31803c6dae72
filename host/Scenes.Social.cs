// Scene and prefab content of the social screens (guilds, the guild chat ticker, PvP leaderboard,
// the shop's daily heroes): what their scenes and prefabs hold that the code reads.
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
    }

    /// <summary>The village's guild chat ticker (under the top bar) and the cameras that render the guardians.</summary>
    static void SocialVillage(VillageManager village)
    {
        Ui<ChatTicker>("ChatTicker", village.GetComponentInChildren<menu_VillageTop>(true).transform);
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

        menu_Shop shop = menus.GetComponentInChildren<menu_Shop>(true);
        Shop_HeroDealItem[] deals = new Shop_HeroDealItem[3];
        for (int i = 0; i < deals.Length; i++)
            deals[i] = Ui<Shop_HeroDealItem>("HeroDeal" + i, shop.transform);
        Set(shop, "heroDealItems", deals);
        menu_ShopBuyConfirmHeroes confirm = Ui<menu_ShopBuyConfirmHeroes>("menu_ShopBuyConfirmHeroes", shop.transform);
        confirm.gameObject.SetActive(false);
        foreach (string sprites in new[] { "imageRefRarity", "m_RaritySprites", "m_AffinityTokenSprites" })
            Set(confirm, sprites, SocialSprites(sprites, sprites == "m_AffinityTokenSprites" ? GSCharacter.affinities.Count : 5));
        Set(shop, "menuConfrmHeroes", confirm);
    }

    static Sprite[] SocialSprites(string name, int count)
    {
        Sprite[] sprites = new Sprite[count];
        for (int i = 0; i < count; i++)
            sprites[i] = Resources.Load<Sprite>(name + i);
        return sprites;
    }
}
