/*
 * Checks game data and small UI behaviours: hero level against experience and rarity, the
 * confirmation popup's buttons, the village's fallback avatar, and the tooltip shown when a guild
 * search is refused. Each test first logs in or enters the village before it reads game data or
 * managers.
 */
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class DataTests
{
    /// <summary>
    /// With total(3, RARE) = 450, 449 experience is one point short of level 3 and stays at level
    /// 2. For LEGENDARY, 300 experience also gives level 2.
    /// </summary>
    [Theory]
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
        // A level beyond the table gives 0 rather than failing.
        Assert.Equal(0, GSLevelExperience.total(9999, ItemRarity.COMMON));
        // An unknown rarity value gives 0 in the same way.
        Assert.Equal(0, GSLevelExperience.toNext(2, 99));
    }

    [Fact]
    public void PopupButtonClosesItAndFiresItsCallback()
    {
        World.LogIn();
        // Noted first so that the check after closing compares against whatever popups were
        // already open, instead of assuming that none were.
        bool othersOpen = PopupManager.Instance().IsPopupActive();
        string answer = null;
        GenericPopup popup = PopupManager.Instance().NewConfirmationPopup("t", "m", "L", "R", () => answer = "left", () => answer = "right");
        Assert.True(PopupManager.Instance().IsPopupActive());
        Assert.Equal("m", popup.m_MessageText.text);
        popup.m_RightButton.onClick.Invoke();
        Assert.Equal("right", answer);
        Assert.Equal(othersOpen, PopupManager.Instance().IsPopupActive());
        // Unity destroys objects at the end of a frame, so only after one frame does the popup
        // compare equal to null.
        Engine.RunFrames(1);
        Assert.True(popup == null);
    }

    /// <summary>A new player has no avatar of their own: the village shows the fallback avatar's portrait, and finding it logs no error.</summary>
    [Fact]
    public void VillageShowsTheFallbackAvatarOfANewPlayer()
    {
        World.Village();
        List<string> errors = new List<string>();
        // Only error-level messages are collected. Warnings and plain logs are ignored.
        Application.LogCallback onLog = (text, stackTrace, type) => { if (type == LogType.Error) errors.Add(text); };
        Application.logMessageReceived += onLog;
        try
        {
            VillageManager.Instance.UpdateAvatar();
        }
        finally
        {
            // Removed in finally so that the handler does not keep collecting messages after the
            // test.
            Application.logMessageReceived -= onLog;
        }
        Assert.Empty(errors);
        Sprite shown = VillageManager.Instance.m_villageMain.GetComponentInChildren<PlayerAvatar>().GetComponentInChildren<SpriteSwapper>().myImg.sprite;
        // The sprite's name must match the image of the character with the fallback avatar's class
        // ID.
        Assert.Equal(GSCharacter.ByClassID(UI.Util.FALLBACK_AVATAR_ID).image, shown.name);
    }

    /// <summary>A refused action opens its tooltip by id: the player reads the reason, not the id or a term.</summary>
    [Fact]
    public void TooShortGuildSearchIsRefusedWithItsTooltip()
    {
        World.Village();
        Assert.Null(BlitzHelper.currentUser.guild);
        VillageManager.Instance.ButtonGuilds();
        menu_GuildHub hub = VillageManager.Instance.GetMenu<menu_GuildHub>();
        try
        {
            // A two-character query that the hub refuses.
            hub.searchFieldInput.text = "ab";
            hub.SearchClick();
            Assert.True(Tooltip.Get().IsOpen());
            GSTooltip refusal = GSTooltip.ByID("NotEnoughCharacters");
            // The true argument also gathers inactive texts, so a hidden label still counts as
            // shown.
            string[] shown = Tooltip.Get().GetComponentsInChildren<Text>(true).Select(t => t.text).ToArray();
            foreach (string term in new[] { refusal.headerText, refusal.infoText })
            {
                // Each term must have a translation, and that translation, not the term, must
                // appear among the tooltip's texts.
                Assert.NotNull(LocalizationManager.GetTranslation(term));
                Assert.Contains(LocalizationManager.GetTranslation(term), shown);
            }
        }
        finally
        {
            // The tooltip and the hub are closed even on failure, so the village is left without
            // open menus.
            Tooltip.Get().CloseTooltip();
            hub.CloseMenu();
        }
    }
}
