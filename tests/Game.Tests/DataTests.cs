using UnityEngine;
using Xunit;

public class DataTests
{
    [Fact]
    public void BindataTableReloadsThroughTheMenusBundleManager()
    {
        World.LogIn();
        GSLevelExperience before = GSLevelExperience.ByID("level 2");
        before.ClearStaticCache();
        Assert.True(MenusABM.Exists());
        Assert.NotNull(MenusABM.Get().LoadAsset<TextAsset>("bindata", "LevelExperience"));
        GSLevelExperience after = GSLevelExperience.ByID("level 2");
        Assert.NotSame(before, after);
        Assert.Equal(100, after.commonTotal);
    }

    [Theory]
    [InlineData("level 3", true)]
    [InlineData("level 9999", false)]
    [InlineData("", false)]
    [InlineData(null, false)]
    public void StaticDataLookupFindsOnlyShippedIds(string id, bool found)
    {
        World.LogIn();
        Assert.Equal(found, GSLevelExperience.IDExists(id));
        Assert.Equal(found, GSLevelExperience.ByID(id) != null);
    }

    [Theory]
    [InlineData(ItemRarity.COMMON, 0, 1)]
    [InlineData(ItemRarity.COMMON, 180, 2)]
    [InlineData(ItemRarity.COMMON, 300, 3)]
    [InlineData(ItemRarity.RARE, 449, 2)]
    [InlineData(ItemRarity.LEGENDARY, 300, 2)]
    public void HeroLevelFollowsExperienceByRarity(int rarity, int exp, int level)
    {
        World.LogIn();
        Assert.Equal(level, GSLevelExperience.levelFromExperience(rarity, exp));
    }

    [Fact]
    public void LevelTotalsAndStepsDependOnRarity()
    {
        World.LogIn();
        Assert.Equal(450, GSLevelExperience.total(3, ItemRarity.RARE));
        Assert.Equal(500, GSLevelExperience.toNext(2, ItemRarity.EPIC));
        Assert.Equal(0, GSLevelExperience.total(9999, ItemRarity.COMMON));
        Assert.Equal(0, GSLevelExperience.toNext(2, 99));
    }

    [Theory]
    [InlineData(0, 1)]
    [InlineData(449, 2)]
    [InlineData(450, 3)]
    public void AccountLevelFollowsTheAccountLevelTable(long exp, int level)
    {
        World.LogIn();
        Assert.Equal(level, DB.AccountLevelDB.GetAccountLevel(exp));
        Assert.Equal(450, DB.AccountLevelDB.ExpToLevel(3));
    }

    [Fact]
    public void PopupButtonClosesItAndFiresItsCallback()
    {
        World.LogIn();
        bool othersOpen = PopupManager.Instance().IsPopupActive();
        string answer = null;
        GenericPopup popup = PopupManager.Instance().NewConfirmationPopup("t", "m", "L", "R", () => answer = "left", () => answer = "right");
        Assert.True(PopupManager.Instance().IsPopupActive());
        Assert.Equal("m", popup.m_MessageText.text);
        popup.m_RightButton.onClick.Invoke();
        Assert.Equal("right", answer);
        Assert.Equal(othersOpen, PopupManager.Instance().IsPopupActive());
        Engine.RunFrames(1);
        Assert.True(popup == null);
    }
}
