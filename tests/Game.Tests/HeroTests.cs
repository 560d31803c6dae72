using System;
using System.Collections.Generic;
using System.Linq;
using GameServer;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class HeroTests
{
    /// <summary>The village's hero button, the grid, a hero's profile: crystals level it up, a skill is upgraded, the hero ranks up.</summary>
    [Fact]
    public void HeroFromTheVillageGridLevelsUpUpgradesASkillAndRanksUp()
    {
        World.Village();
        Assert.True(World.Until(() => !IntroTutorialManager.isTutorial));
        Character knight = Reply.Hero("hero_knight", 9400);
        LocalUser user = BlitzHelper.currentUser;
        user.items[401] = Server.Record.items[401] = 3;
        VillageManager village = VillageManager.Instance;
        try
        {
            village.ButtonHeroCollection();
            // Owned heroes lead the grid; the knight is the only one owned.
            village.GetMenu<menu_HeroGrid>().GetComponentsInChildren<listItem_Character>().First().Tapped();
            menu_HeroCollections menu = village.GetMenu<menu_HeroCollections>();
            Assert.Same(knight, menu.m_SelectedUnit);
            Assert.False(village.IsMenuOpen(VillageManager.MenuType.Menu_HeroGrid));

            menu.ButtonTemp_Exp();
            Reply.Decide("village.consumeUnitEXPItemsWithQuantities", new { unitExp = new[] { new Unit(9400, 1, 3, 450, 1, "", null) } });
            menu.GetComponentInChildren<menu_ExpItems>().GetComponentsInChildren<listItem_ExpCrystal>().Single().ButtonPressed();
            Assert.True(World.Until(() => knight.level == 3));
            Assert.Equal(2, Server.Record.items[401]);

            menu.SetMenuState((int)menu_HeroCollections.MenuState.SKILLS);
            menu.GetComponentInChildren<subMenu_HeroSkills>().GetLevelableSkillListItem().m_Button.onClick.Invoke();
            GSSkillUpgrade next = GSSkillUpgrade.GetNextSkillUpgrade(knight);
            user.items[next.gemItemID] = next.quantity;
            user.currency[2] = 1000;
            Reply.Decide("user.upgradeSkill", new { unitKeysAdded = new[] { new { unitID = 9400, keyID = next.addKeyID, quantity = 1 } }, cur = new Dictionary<int, long> { { 2, 500 } } });
            menu.GetComponentInChildren<SkillInfoPopup>().ButtonUpgradeSkill();
            Assert.True(World.Until(() => knight.awakenedLevel == 1));

            menu.SetMenuState((int)menu_HeroCollections.MenuState.PROFILE);
            user.items[201] = 12;
            user.currency[2] = 1000;
            Reply.Decide("village.rankUpUnit", new
            {
                unitData = new Dictionary<int, Unit> { { 9400, new Unit(9400, 1, 3, 450, 2, "", null) } },
                cur = new Dictionary<int, long> { { 2, 0 } },
                removedItems = new[] { new { itemID = 201, quantity = 10 } }
            });
            menu.Button_Rankup();
            Assert.True(World.Until(() => knight.rank == 2 && UnityEngine.Object.FindObjectOfType<RankupCameraController>() != null));
            Assert.Equal(2, user.items[201]);
            Assert.Equal(0, user.currency[2]);
            UnityEngine.Object.FindObjectOfType<RankupCameraController>().ButtonClose();
        }
        finally
        {
            village.CloseAllMenus();
            UnitManager.removeUnit(9400, "test");
        }
    }

    [Theory]
    [InlineData(0, "401:500", 2)]
    [InlineData(6750, "", 3)]
    public void CrystalPickerUsesACrystalOnlyBelowTheRanksLevelCap(int exp, string used, int left)
    {
        Character knight = Reply.Hero("hero_knight", 9405, exp);
        BlitzHelper.currentUser.items[401] = 3;
        menu_ExpItems picker = Reply.Screen<menu_ExpItems>();
        List<string> calls = new List<string>();
        try
        {
            picker.Setup(knight, (item, xp) => calls.Add(item + ":" + xp));
            listItem_ExpCrystal row = picker.GetComponentsInChildren<listItem_ExpCrystal>().Single();
            row.ButtonPressed();
            Assert.Equal(used, string.Join(",", calls));
            Assert.Equal("x" + left, row.GetComponentsInChildren<Text>(true).First(t => t.name == "m_TxtQuantity").text);
        }
        finally
        {
            UnityEngine.Object.Destroy(picker.gameObject);
            UnitManager.removeUnit(9405, "test");
        }
    }

    [Fact]
    public void StatsTabShowsTheHeroWithItsActivePetsBonus()
    {
        Character knight = Reply.Hero("hero_knight", 9404);
        PetManager.addPets(new[] { new Pet { petID = 9414, itemID = 601, level = 2, unitID = 9404, active = true, primaryStat = PetStatType.Health } }, "test");
        menu_HeroCollections menu = Reply.Screen<menu_HeroCollections>();
        menu.m_SelectedUnit = knight;
        try
        {
            menu.SetMenuState((int)menu_HeroCollections.MenuState.STATS);
            subMenu_HeroStats stats = menu.GetComponentInChildren<subMenu_HeroStats>();
            Assert.False(menu.IsSkillMenuOpen());
            Assert.Equal(Mathf.RoundToInt(knight.maxHP) + "<color=#" + ColorUtility.ToHtmlStringRGBA(ColorConstants.skillNameYellow) + ">+40</color>", stats.m_txtHp.text);
        }
        finally
        {
            UnityEngine.Object.Destroy(menu.gameObject);
            PetManager.RemovePet(9414, "test");
            UnitManager.removeUnit(9404, "test");
        }
    }

    [Fact]
    public void FavouriteHeroOpensItsHeroInfo()
    {
        World.Village();
        Character knight = Reply.Hero("hero_knight", 9406);
        listItem_FavoriteHero favourite = Reply.Screen<listItem_FavoriteHero>();
        try
        {
            favourite.Setup(knight);
            favourite.GetComponent<Button>().onClick.Invoke();
            Assert.True(VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_HeroInfo));
            Menu_HeroInfo info = VillageManager.Instance.GetMenu<Menu_HeroInfo>();
            Assert.StartsWith(knight.localizedDisplayName.ToUpper(), info.GetComponentsInChildren<Text>(true).First(t => t.name == "m_HeroNameText").text);
        }
        finally
        {
            UnityEngine.Object.Destroy(favourite.gameObject);
            VillageManager.Instance.CloseAllMenus();
            UnitManager.removeUnit(9406, "test");
        }
    }

    [Theory]
    [InlineData(1, 800, 10)]
    [InlineData(5, 2400, 30)]
    [InlineData(6, 0, 0)]
    public void RankUpCostsFollowRarityAndRank(int rank, int coins, int tokens)
    {
        World.LogIn();
        GSCharacterRankUp cost = GSCharacterRankUp.GetRankUpCosts(Character.FromCharacter(GSCharacter.ByID("hero_knight"), 0, rank));
        Assert.Equal(coins, cost == null ? 0 : cost.coinCost);
        Assert.Equal(tokens, cost == null ? 0 : cost.tokenQuantity);
    }

    [Fact]
    public void SkillUpgradeAwakensTheHeroAndMovesToItsNextUpgrade()
    {
        Character knight = Reply.Hero("hero_knight", 9403);
        try
        {
            GSSkillUpgrade next = GSSkillUpgrade.GetNextSkillUpgrade(knight);
            Assert.Equal("su mirror 2 1", next.id);
            Reply.Decide("user.upgradeSkill", new { unitKeysAdded = new[] { new { unitID = 9403, keyID = next.addKeyID, quantity = 1 } } });
            Assert.True(Reply.To(cb => ServerManager.Instance.SendMSG_UpgradeSkill(9403, next.id, cb)).success);
            Assert.Equal(1, knight.awakenedLevel);
            Assert.Equal("su knight 2", GSSkillUpgrade.GetNextSkillUpgrade(knight).id);
        }
        finally { UnitManager.removeUnit(9403, "test"); }
        Assert.Null(GSSkillUpgrade.GetNextSkillUpgrade(Character.FromCharacter(GSCharacter.ByID("hero_rogue"))));
    }
}
