/*
 * Tests of the hero screens, driven through the village UI as a player would: opening a hero's
 * profile, levelling with a crystal, upgrading a skill, ranking up, the stats tab with a pet
 * bonus, and a keys-state row, plus rank-up and skill-upgrade lookups. Each server answer is
 * queued with Reply.Decide before the button that sends its request is pressed. Every test undoes
 * the units, pets, menus or shared game data it changed in a finally block, so later tests start
 * from the same village.
 */
using System.Collections.Generic;
using System.Linq;
using GameServer;
using UnityEngine;
using Xunit;

public class HeroTests
{
    /// <summary>The village's hero button, the grid's first row, then the next-hero button until the hero's profile shows.</summary>
    internal static menu_HeroCollections OpenHero(Character hero)
    {
        World.Village();
        VillageManager village = VillageManager.Instance;
        village.ButtonHeroCollection();
        village.GetMenu<menu_HeroGrid>().GetComponentsInChildren<listItem_Character>().First().Tapped();
        menu_HeroCollections menu = village.GetMenu<menu_HeroCollections>();
        Assert.False(village.IsMenuOpen(VillageManager.MenuType.Menu_HeroGrid));
        // The loop is capped at the number of owned units, so a hero missing from the collection
        // cannot spin forever; the Assert.Same below then fails instead. If the hero is the third
        // unit, for example, this presses next twice.
        for (int i = 0; menu.m_SelectedUnit != hero && i < BlitzHelper.currentUser.units.Count; i++)
            menu.ButtonNextHero();
        Assert.Same(hero, menu.m_SelectedUnit);
        return menu;
    }

    /// <summary>The village's back button; the closed menus are gone a frame later.</summary>
    internal static void Back()
    {
        VillageManager.Instance.ButtonContextualBack();
        // The condition never holds, so this only lets one frame pass; its false result is
        // ignored.
        World.Until(() => false, 1);
    }

    /// <summary>
    /// A hero's profile from the village grid: a crystal takes it to its rank's level cap, where the
    /// crystal picker closes itself; a skill is upgraded; the hero ranks up, and the crystal button
    /// opens the picker again.
    /// </summary>
    [Fact]
    public void HeroFromTheVillageGridLevelsUpUpgradesASkillAndRanksUp()
    {
        World.Village();
        Character knight = Reply.Hero("hero_knight", 9400, 6400);
        LocalUser user = BlitzHelper.currentUser;
        // Both the client and the server record get three crystals, so the server-side count can
        // be checked after use: 3 becomes 2 below.
        user.items[401] = Server.Record.items[401] = 3;
        try
        {
            menu_HeroCollections menu = OpenHero(knight);
            Assert.Equal(9, knight.level);
            menu.ButtonTemp_Exp();
            menu_ExpItems picker = menu.GetComponentInChildren<menu_ExpItems>();
            // The queued reply brings unit 9400 back at level 10. The wait below checks that the
            // picker has closed itself at that cap.
            Reply.Decide("village.consumeUnitEXPItemsWithQuantities", new { unitExp = new[] { new Unit(9400, 1, 10, 6900, 1, "", null) } });
            picker.GetComponentsInChildren<listItem_ExpCrystal>().Single().ButtonPressed();
            Assert.True(World.Until(() => knight.level == 10 && !picker.gameObject.activeSelf));
            Assert.Equal(2, Server.Record.items[401]);

            menu.SetMenuState((int)menu_HeroCollections.MenuState.SKILLS);
            menu.GetComponentInChildren<subMenu_HeroSkills>().GetLevelableSkillListItem().m_Button.onClick.Invoke();
            GSSkillUpgrade next = GSSkillUpgrade.GetNextSkillUpgrade(knight);
            // The hero gets exactly the gems the next upgrade needs, and 1000 of currency 2, so
            // the upgrade can be afforded; the reply then sets that currency to 500.
            user.items[next.gemItemID] = next.quantity;
            user.currency[2] = 1000;
            Reply.Decide("user.upgradeSkill", new { unitKeysAdded = new[] { new { unitID = 9400, keyID = next.addKeyID, quantity = 1 } }, cur = new Dictionary<int, long> { { 2, 500 } } });
            menu.GetComponentInChildren<SkillInfoPopup>().ButtonUpgradeSkill();
            Assert.True(World.Until(() => knight.awakenedLevel == 1));

            menu.SetMenuState((int)menu_HeroCollections.MenuState.PROFILE);
            // 12 of item 201 with the reply removing 10 leaves the 2 asserted below; the reply
            // also sets currency 2 to 0.
            user.items[201] = 12;
            user.currency[2] = 1000;
            Reply.Decide("village.rankUpUnit", new
            {
                unitData = new Dictionary<int, Unit> { { 9400, new Unit(9400, 1, 10, 6900, 2, "", null) } },
                cur = new Dictionary<int, long> { { 2, 0 } },
                removedItems = new[] { new { itemID = 201, quantity = 10 } }
            });
            menu.Button_Rankup();
            // The rank-up camera controller appears only after the rank change, so the wait covers
            // both.
            Assert.True(World.Until(() => knight.rank == 2 && Object.FindObjectOfType<RankupCameraController>() != null));
            Assert.Equal(2, user.items[201]);
            Assert.Equal(0, user.currency[2]);
            Object.FindObjectOfType<RankupCameraController>().ButtonClose();
            // After ranking up, the crystal button must open the picker again, even though it
            // closed at the old cap.
            menu.ButtonTemp_Exp();
            Assert.True(picker.gameObject.activeSelf);
        }
        finally
        {
            Back();
            // The added unit is removed even when an assertion fails, so its ID can be reused.
            UnitManager.removeUnit(9400, "test");
        }
    }

    [Fact]
    public void StatsTabShowsTheHeroWithItsActivePetsBonus()
    {
        Character knight = Reply.Hero("hero_knight", 9404);
        PetManager.addPets(new[] { new Pet { petID = 9414, itemID = 601, level = 2, unitID = 9404, active = true, primaryStat = PetStatType.Health } }, "test");
        try
        {
            menu_HeroCollections menu = OpenHero(knight);
            menu.SetMenuState((int)menu_HeroCollections.MenuState.STATS);
            subMenu_HeroStats stats = menu.GetComponentInChildren<subMenu_HeroStats>();
            Assert.False(menu.IsSkillMenuOpen());
            // The expected text is the rounded max HP followed by the pet's +40, wrapped in a
            // colour tag built from skillNameYellow.
            Assert.Equal(Mathf.RoundToInt(knight.maxHP) + "<color=#" + ColorUtility.ToHtmlStringRGBA(ColorConstants.skillNameYellow) + ">+40</color>", stats.m_txtHp.text);
        }
        finally
        {
            Back();
            PetManager.RemovePet(9414, "test");
            UnitManager.removeUnit(9404, "test");
        }
    }

    /// <summary>
    /// The hero collection from the village's hero button: the row of an unowned hero in keys state
    /// shows one icon per ordinary key that summons it, the bronze key.
    /// </summary>
    [Fact]
    public void HeroInKeysStateShowsTheOrdinaryKeysThatSummonIt()
    {
        World.Village();
        VillageManager village = VillageManager.Instance;
        GSCharacterEvent rogue = GSCharacterEvent.ByClassId(GSCharacter.ByID("hero_rogue").classID);
        HeroState main = rogue.m_MainState, post = rogue.m_PostState;
        // These states are shared game data, so the old values are saved above and put back in
        // finally.
        rogue.m_MainState = rogue.m_PostState = HeroState.InKeys;
        try
        {
            village.ButtonHeroCollection();
            Assert.True(World.Until(() => village.IsMenuOpen(VillageManager.MenuType.Menu_HeroGrid)));
            // Assert.Single finds the one grid row whose notification shows the localized in-keys
            // text, and fails if there is none or more than one.
            listItem_Character row = Assert.Single(village.GetMenu<menu_HeroGrid>().GetComponentsInChildren<listItem_Character>(),
                r => r.m_NotificationText.text == LocUtil.Localize("TXT_SCRIPTS_ListItemCharacter_InKeys"));
            // The key icons are read from under the parent of m_ObtainFromKey; only the bronze key
            // is expected there, and m_ObtainFromKey itself stays hidden.
            SpriteSwapper[] icons = row.m_ObtainFromKey.transform.parent.GetComponentsInChildren<SpriteSwapper>();
            Assert.Equal(new[] { "Key_Bronze" }, icons.Select(i => i.myImg.sprite.name));
            Assert.False(row.m_ObtainFromKey.activeSelf);
            village.CloseMenu(VillageManager.MenuType.Menu_HeroGrid);
            Assert.True(World.Until(() => !village.IsMenuOpen(VillageManager.MenuType.Menu_HeroGrid)));
        }
        finally
        {
            rogue.m_MainState = main;
            rogue.m_PostState = post;
        }
    }

    [Fact]
    public void AHeroAtTheTopRankHasNoRankUpCost()
    {
        World.LogIn();
        // A knight built at the top rank has no further rank, so the cost lookup returns null.
        Assert.Null(GSCharacterRankUp.GetRankUpCosts(Character.FromCharacter(GSCharacter.ByID("hero_knight"), 0, 6)));
    }

    [Fact]
    public void SkillUpgradeAwakensTheHeroAndMovesToItsNextUpgrade()
    {
        Character knight = Reply.Hero("hero_knight", 9403);
        try
        {
            GSSkillUpgrade next = GSSkillUpgrade.GetNextSkillUpgrade(knight);
            // Before any upgrade, the knight's next upgrade is the first one in its chain.
            Assert.Equal("su mirror 2 1", next.id);
            Reply.Decide("user.upgradeSkill", new { unitKeysAdded = new[] { new { unitID = 9403, keyID = next.addKeyID, quantity = 1 } } });
            // Reply.To sends the request through its callback and returns the reply, which must
            // report success.
            Assert.True(Reply.To(cb => ServerManager.Instance.SendMSG_UpgradeSkill(9403, next.id, cb)).success);
            Assert.Equal(1, knight.awakenedLevel);
            Assert.Equal("su knight 2", GSSkillUpgrade.GetNextSkillUpgrade(knight).id);
        }
        finally { UnitManager.removeUnit(9403, "test"); }
        // The rogue has no skill upgrade at all, so the lookup returns null.
        Assert.Null(GSSkillUpgrade.GetNextSkillUpgrade(Character.FromCharacter(GSCharacter.ByID("hero_rogue"))));
    }
}
