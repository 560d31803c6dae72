using System.Linq;
using GameServer;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class GuildTests
{
    /// <summary>The server holds the player in a guild with one other member, who has written in its chat; the login told the client the guild.</summary>
    static void InAGuild()
    {
        World.Village();
        PlayerRecord p = Server.Record;
        p.guild = new JObject { { "guildID", 77 }, { "name", "Night Owls" }, { "guildType", (int)GuildType.Open }, { "guildTitanID", 295 }, { "currentTitanLvl", 1 }, { "level", 1 }, { "numMembers", 2 } };
        p.guildMembers = new JArray(new JObject { { "userID", p.userID }, { "username", p.username }, { "rank", (int)GuildRank.GuildLeader } },
            new JObject { { "userID", 500 }, { "username", "Ally" }, { "rank", (int)GuildRank.Scholar } });
        p.guildChat.Clear();
        p.guildChat.Add(new JObject { { "msgNum", 1 }, { "userID", 500 }, { "username", "Ally" }, { "msg", "hello guild" }, { "ts", Server.Now() } }.ToString());
        BlitzHelper.currentUser.guild = new Guild();
        BlitzHelper.currentUser.guild.PopulateFromGuildInfo(new ServerObjects.GuildInfo { guildID = 77 });
    }

    [Fact]
    public void GuildMenuLoadsTheGuildFromTheServerAndLeavingDropsIt()
    {
        InAGuild();
        VillageManager.Instance.ButtonGuilds();
        Assert.True(VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_Guild));
        Assert.True(World.Until(() => BlitzHelper.currentUser.guild.Members != null && BlitzHelper.currentUser.guild.Members.Count == 2));
        Assert.Equal("Night Owls", BlitzHelper.currentUser.guild.guildInfo.name);
        Assert.Contains(GuildManager.Instance.ChatStack, c => c.m_ChatType == ChatType.message && c.m_UserId == 500);

        // The members button lists both members, and the player's own guild offers leave, not join.
        VillageManager.Instance.GetMenu<menu_Guild>().MembersClick();
        menu_GuildMembers members = VillageManager.Instance.GetMenu<menu_GuildMembers>();
        Assert.Equal(new[] { "Ally", Server.Record.username }.OrderBy(n => n), members.GetComponentsInChildren<GuildMemberItem>().Select(m => m.nameText.text).OrderBy(n => n));
        Assert.True(members.leaveButton.activeSelf);
        Assert.False(members.joinButton.activeSelf);
        members.OnLeaveClicked();
        PopupManager.Instance().GetComponentsInChildren<GenericPopup>().Last().m_LeftButton.onClick.Invoke();
        Assert.True(World.Until(() => BlitzHelper.currentUser.guild == null));
        Assert.Null(Server.Record.guild);
        Assert.False(VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_Guild));
    }

    static void Leave()
    {
        VillageManager.Instance.CloseAllMenus();
        World.Until(() => false, 2);
        Server.Record.guild = null;
        BlitzHelper.currentUser.guild = null;
    }

    /// <summary>Without a guild the village opens the hub; a guardian picked in the guardian menu and a name create the guild, and the guild menu opens.</summary>
    [Fact]
    public void HubCreatesAGuildWithTheGuardianChosenInTheGuardianMenu()
    {
        World.Village();
        Leave();
        long coins = BlitzHelper.currentUser.currency[(int)LocalUser.CurrencyEnum.coins];
        BlitzHelper.currentUser.currency[(int)LocalUser.CurrencyEnum.coins] = 1000;
        try
        {
            VillageManager.Instance.ButtonGuilds();
            menu_GuildHub hub = VillageManager.Instance.GetMenu<menu_GuildHub>();
            Assert.True(VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_GuildHub));
            hub.SwitchGod();
            menu_GuildGods gods = VillageManager.Instance.GetMenu<menu_GuildGods>();
            Assert.True(VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_GuildGods));
            gods.godListItems[0].ButtonClick();
            Assert.True(World.Until(() => !VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_GuildGods)));
            hub.guildNameInput.text = "Stone Wardens";
            hub.GuildCreateClick();
            Assert.True(World.Until(() => VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_Guild)));
            Assert.Equal(295, (int)Server.Record.guild["guildTitanID"]);
            Assert.Equal("Stone Wardens", BlitzHelper.currentUser.guild.guildInfo.name);
            Assert.True(World.Until(() => !VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_GuildHub)));
        }
        finally
        {
            BlitzHelper.currentUser.currency[(int)LocalUser.CurrencyEnum.coins] = coins;
            Leave();
        }
    }

    /// <summary>Another member's message shows as a chat row of the guild menu and on the village's chat ticker.</summary>
    [Fact]
    public void ChatRowAndTickerShowAnotherMembersMessage()
    {
        InAGuild();
        try
        {
            VillageManager.Instance.ButtonGuilds();
            menu_Guild guild = VillageManager.Instance.GetMenu<menu_Guild>();
            Assert.True(World.Until(() => guild.GetComponentsInChildren<GuildActivityLogItem>().Any(r => r.Itemtype == GuildActivityLogItem.GuildLogItemType.Chat && r.messageText.text == "hello guild")));
            Assert.Equal("Ally", guild.GetComponentsInChildren<GuildActivityLogItem>().First(r => r.messageText.text == "hello guild").messagePlayerNameText.text);
            // The ticker sits in the village's top bar, which the guild menu hides.
            VillageManager.Instance.CloseMenu(VillageManager.MenuType.Menu_Guild);
            ChatTicker ticker = VillageManager.Instance.GetComponentInChildren<ChatTicker>();
            // The ticker moves on to the next message every "chat refresh time" seconds.
            Assert.True(World.Until(() => ticker.GetComponentsInChildren<Text>(true).Any(t => t.text.Contains("hello guild")), 3000));
        }
        finally
        {
            Leave();
        }
    }

    /// <summary>
    /// The guild menu opens at the guardian's top level and names its passive bonus; the guild's heroes
    /// fight a battle from the map with it (defense raised by the level's 20%), and without a guild the next battle has none.
    /// </summary>
    [Fact]
    public void GuildsHeroesFightWithTheirGuardiansPassiveBonusUntilTheyLeave()
    {
        InAGuild();
        Server.Record.guild["currentTitanLvl"] = 3;
        Server.Record.guild["currentTitanExp"] = 2150;
        try
        {
            VillageManager.Instance.ButtonGuilds();
            menu_Guild guild = VillageManager.Instance.GetMenu<menu_Guild>();
            Assert.True(World.Until(() => BlitzHelper.currentUser.guild.guildInfo.currentTitanLvl == 3 && guild.titanBonusText.text != ""));
            Assert.Equal(GSSkill.BySkillID("skill_guardian_ward_3")[0].localizedDescription, guild.titanBonusText.text);
            // The donation bar counts inside the top level's chest of 300 points, from 2100.
            Assert.Equal("50/300", guild.progressText.text);
            VillageManager.Instance.CloseAllMenus();
            MapTests.Fight(MapTests.OpenMap());
            BattleTests.AutoBattle(false);
            foreach (BattleCharacter hero in BattleManager.Instance().GetHeroTeam())
            {
                Assert.Equal("skill_guardian_ward_3", hero.titanPassiveBonusSkill.id);
                Assert.Equal(hero.character.GetStatValue(StatType.defenseUnbuffed) * 1.2f, hero.character.Defense, 3);
            }
            BattleTests.Flee();
            Leave();
            MapTests.Fight(MapTests.OpenMap());
            BattleTests.AutoBattle(false);
            Assert.All(BattleManager.Instance().GetHeroTeam(), hero => Assert.Null(hero.titanPassiveBonusSkill));
            BattleTests.Flee();
        }
        finally
        {
            Server.Record.guild = null;
            MapTests.Restore();
        }
    }

    /// <summary>A chest from the server waits in the guild menu; its button opens it, its despawn leads to the reward screen, and closing that uses the chest up.</summary>
    [Fact]
    public void ChestOpensItsRewardScreenAndClosingItUsesTheChestUp()
    {
        InAGuild();
        Server.Record.pending["guild.getGuildInfo"] = new JObject { { "unopenedChests", new JArray(new JObject { { "titanID", 295 }, { "titanExp", 100 } }) } };
        Server.Record.pending["guild.openChest"] = JObject.Parse("{'curAdded':[{'currencyType':2,'amount':400}]}");
        try
        {
            VillageManager.Instance.ButtonGuilds();
            menu_Guild guild = VillageManager.Instance.GetMenu<menu_Guild>();
            Assert.True(World.Until(() => guild.gauntletChestButton.gameObject.activeSelf));
            guild.TitanChestCollectButton();
            Assert.True(World.Until(() => VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_RewardSequence), 300));
            VillageManager.Instance.GetMenu<RewardSequenceScreen>().CloseMenu();
            Assert.Null(GuildManager.Instance.NextChest);
            Assert.True(World.Until(() => !guild.gauntletChestButton.gameObject.activeSelf && guild.donationArea.activeSelf));
        }
        finally
        {
            Leave();
        }
    }

    /// <summary>The guild's gifts from the server are listed from the guild menu; claiming one shows its reward and drops it.</summary>
    [Fact]
    public void GiftIsListedAndClaimingItShowsItsReward()
    {
        InAGuild();
        try
        {
            VillageManager.Instance.ButtonGuilds();
            Server.Record.pending["guild.getGuildItems"] = new JObject { { "gGifts", new JArray(new JObject { { "guildGiftId", 31 }, { "giftId", "gift_chest" }, { "giverName", "Ally" } }) } };
            VillageManager.Instance.GetMenu<menu_Guild>().OpenGuildItemMenu();
            Assert.True(World.Until(() => VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_GuildGifts)));
            listItem_GuildGifts gift = VillageManager.Instance.GetMenu<menu_GuildGifts>().GetComponentInChildren<listItem_GuildGifts>();
            Assert.Equal(31, gift.Gift.guildGiftId);
            gift.ClaimGift();
            Assert.True(World.Until(() => VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_RewardSequence)));
            Assert.Equal(0, BlitzHelper.currentUser.GuildGiftsCount());
        }
        finally
        {
            Leave();
        }
    }
    /// <summary>The hub lists the server's open guilds (a private one is left out); a listed guild's join makes it the player's guild.</summary>
    [Fact]
    public void HubListsOpenGuildsAndJoiningOneOpensIt()
    {
        World.Village();
        Leave();
        Server.Record.otherGuilds = new JArray(new JObject { { "guildID", 88 }, { "name", "Open Door" }, { "guildType", (int)GuildType.Open }, { "guildTitanID", 295 }, { "level", 2 }, { "numMembers", 1 },
                { "guildMembers", new JArray(new JObject { { "userID", 600 }, { "username", "Founder" }, { "rank", (int)GuildRank.GuildLeader } }) } },
            new JObject { { "guildID", 89 }, { "name", "Closed Door" }, { "guildType", 1 }, { "guildTitanID", 295 }, { "level", 2 }, { "numMembers", 5 } });
        try
        {
            VillageManager.Instance.ButtonGuilds();
            menu_GuildHub hub = VillageManager.Instance.GetMenu<menu_GuildHub>();
            Assert.True(World.Until(() => hub.GetComponentsInChildren<GuildListItem>(true).Length > 0));
            GuildListItem row = hub.GetComponentsInChildren<GuildListItem>(true).Single();
            Assert.Equal("Open Door", row.guildName.text);
            row.OnPointerClick(null);
            Assert.True(World.Until(() => VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_GuildMembers)));
            // The other guild's view shows its members and its join button.
            menu_GuildMembers members = VillageManager.Instance.GetMenu<menu_GuildMembers>();
            Assert.True(World.Until(() => members.canvasGroup.alpha == 1f));
            Assert.Equal("Founder", members.GetComponentsInChildren<GuildMemberItem>().Single().nameText.text);
            Assert.True(members.joinButton.activeSelf);
            members.OnJoinClicked();
            Assert.True(World.Until(() => VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_Guild)));
            Assert.Equal(88, BlitzHelper.currentUser.guild.guildInfo.guildID);
            Assert.Equal(88, (int)Server.Record.guild["guildID"]);
            Assert.True(World.Until(() => !VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_GuildHub)));
        }
        finally
        {
            Server.Record.otherGuilds = new JArray();
            Leave();
        }
    }
}
