using System.Collections.Generic;
using System.Linq;
using Xunit;

public class SummonTests
{
    [Fact]
    public void ABronzeKeySummonsTheServersHeroAndIsUsedUp()
    {
        World.LogIn();
        BlitzHelper.currentUser.items[301] = 2;
        GSSummonKey key = GSSummonKey.ByItemID(301);
        Reply.Decide("village.summon", new
        {
            unitsAdded = new Dictionary<int, Unit> { { 9501, new Unit(9501, 2, 1, 0, 1, "", null) } },
            removedItems = new[] { new { itemID = 301, quantity = 1 } }
        });
        try
        {
            Assert.True(Reply.To(cb => ServerManager.Instance.SendMSG_villageSummon(key.id, 1, cb)).success);
            Assert.Equal("hero_druid", BlitzHelper.currentUser.units[9501].id);
            Assert.Equal(1, BlitzHelper.currentUser.items[301]);
        }
        finally { UnitManager.removeUnit(9501, "test"); }
    }

    [Theory]
    [InlineData("hero_knight", "key_bronze")]
    [InlineData("hero_mage", "")]
    public void KeysThatSummonAHeroAreThoseOfItsGroups(string hero, string keys)
    {
        World.LogIn();
        Assert.Equal(keys, string.Join(",", GSSummonKey.KeysThatSummonHero(hero).Select(k => k.id)));
    }
}
