/*
 * Checks the game's start from end to end. The first start must create the server's account, store
 * its ID and password, and reach a ready village. After a restart, the guild must be polled at the
 * interval the login gives, and the password must never reach the log. The village map must also
 * open and close.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void StartCreatesTheAccountLogsInAndReachesTheVillage()
    {
        World.Village();
        Assert.Equal(GameServer.Server.Record.userID, BlitzHelper.currentUser.ID);
        Assert.Equal(GameServer.Server.Record.userID, BlitzPlayerPrefs.GetInt("userID"));
        Assert.Equal(GameServer.Server.Record.pass, BlitzHelper.currentUser.password);
        Assert.True(VillageManager.Instance.IsReady());
        Assert.NotNull(MenuManager.GetMenu<menu_Mail>(VillageManager.MenuType.Menu_Mail));
    }

    [Fact]
    public void AfterARestartTheGuildIsPolledAtTheLoginsInterval()
    {
        World.Village();
        List<int> polls = new List<int>();
        bool passwordLogged = false;
        Application.LogCallback log = (text, stackTrace, type) =>
        {
            if (text.EndsWith("sending guild.getGuildInfo"))
                polls.Add(Time.frameCount);
            passwordLogged |= text.Contains(GameServer.Server.Record.pass);
        };
        Application.logMessageReceived += log;
        try
        {
            StartSceneManager.RestartGame();
            Assert.True(World.Until(() => LoginManager.loggedIn && BlitzHelper.currentUser != null, 3000));
            // The login request, which carries the password, is logged without its fields.
            Assert.False(passwordLogged);
            World.Village();
            // The interval in frames is the login's guildChatUpdateTime divided by the frame step,
            // rounded; for example, 10 at a step of 0.02 gives 500.
            int interval = (int)Math.Round(GameServer.Server.Record.guildChatUpdateTime / Engine.FrameStep);
            int seen = polls.Count;
            Assert.True(World.Until(() => polls.Count >= seen + 2, 2 * interval + 30));
            // The gap between the last two polls may be one frame off the interval because of
            // rounding.
            Assert.InRange(polls[polls.Count - 1] - polls[polls.Count - 2], interval - 1, interval + 1);
        }
        finally
        {
            Application.logMessageReceived -= log;
        }
    }
}

public class VillageTests
{
    [Fact]
    public void MapOpensFromTheVillageAndCloses()
    {
        World.Village();
        VillageManager village = VillageManager.Instance;
        village.ButtonMap();
        Assert.True(village.IsMenuOpen(VillageManager.MenuType.Menu_Map));
        village.GetMenu(VillageManager.MenuType.Menu_Map).CloseMenu();
        Assert.False(village.IsMenuOpen(VillageManager.MenuType.Menu_Map));
        // Closing destroys the map menu, so GetMenu returns null afterwards.
        Assert.Null(village.GetMenu(VillageManager.MenuType.Menu_Map));
    }
}
