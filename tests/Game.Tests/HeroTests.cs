using System;
using System.Collections.Generic;
using System.Linq;
using GameServer;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class HeroTests
{
    [Fact]
    public void ExpCrystalsLevelTheHeroUpAndAreUsedUp()
    {
        Character knight = Reply.Hero("hero_knight", 9401);
        BlitzHelper.currentUser.items[401] = 3;
        Server.Record.items[401] = 3;
        Character leveled = null;
        Action<Character, string> listen = (c, s) => leveled = c;
        UnitManager.OnUnitLevelUp += listen;
        try
        {
            Reply.Decide("village.consumeUnitEXPItemsWithQuantities", new { unitExp = new[] { new Unit(9401, 1, 3, 450, 1, "", null) } });
            Assert.True(Reply.To(cb => ServerManager.Instance.SendMSG_villageConsumeUnitEXPItems(9401, new Dictionary<int, int> { { 401, 2 } }, cb)).success);
        }
        finally
        {
            UnitManager.OnUnitLevelUp -= listen;
            UnitManager.removeUnit(9401, "test");
        }
        Assert.Equal(3, knight.level);
        Assert.Same(knight, leveled);
        Assert.Equal(1, BlitzHelper.currentUser.items[401]);
        Assert.Equal(1, Server.Record.items[401]);
        Assert.Equal(450, BattleOverData.unitExpGained[9401]);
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
    public void RankUpButtonSpendsCoinsAndTokensForTheNextRank()
    {
        Character knight = Reply.Hero("hero_knight", 9402);
        LocalUser user = BlitzHelper.currentUser;
        user.items[201] = 12;
        user.currency[2] = 1000;
        menu_HeroCollections menu = Reply.Screen<menu_HeroCollections>();
        menu.SetSubmenusActive(menu_HeroCollections.MenuState.PROFILE);
        menu.m_SelectedUnit = knight;
        Reply.Decide("village.rankUpUnit", new
        {
            unitData = new Dictionary<int, Unit> { { 9402, new Unit(9402, 1, 1, 0, 2, "", null) } },
            cur = new Dictionary<int, long> { { 2, 200 } },
            removedItems = new[] { new { itemID = 201, quantity = 10 } }
        });
        try
        {
            menu.Button_Rankup();
            Assert.True(World.Until(() => knight.rank == 2));
        }
        finally
        {
            UnityEngine.Object.Destroy(menu.gameObject);
            UnitManager.removeUnit(9402, "test");
        }
        Assert.Equal(200, user.currency[2]);
        Assert.Equal(2, user.items[201]);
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
