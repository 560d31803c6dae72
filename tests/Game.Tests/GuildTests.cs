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
        p.guild = new JObject { { "guildID", 77 }, { "name", "Night Owls" }, { "guildType", (int)GuildType.Open }, { "level", 1 }, { "numMembers", 2 } };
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

        menu_GuildMembers members = VillageManager.Instance.OpenMenu<menu_GuildMembers>(VillageManager.MenuType.Menu_GuildMembers);
        members.OnLeaveClicked();
        PopupManager.Instance().GetComponentsInChildren<GenericPopup>().Last().m_LeftButton.onClick.Invoke();
        Assert.True(World.Until(() => BlitzHelper.currentUser.guild == null));
        Assert.Null(Server.Record.guild);
        Assert.False(VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_Guild));
    }

    [Fact]
    public void TickerShowsAnotherMembersMessage()
    {
        InAGuild();
        bool done = false;
        GuildManager.Instance.GetLocalGuildInfo(true, false, true, false, r => done = true);
        Assert.True(World.Until(() => done));
        Text name = new GameObject("name").AddComponent<Text>(), rank = new GameObject("rank").AddComponent<Text>(), message = new GameObject("msg").AddComponent<Text>();
        GuildManager.Instance.GetNextTickerMessage(name, rank, message);
        Assert.Equal("Ally", name.text);
        Assert.Contains("hello guild", message.text);
        Server.Record.guild = null;
        BlitzHelper.currentUser.guild = null;
    }
}
