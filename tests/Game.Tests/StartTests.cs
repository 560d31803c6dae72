using Xunit;

public class StartTests
{
    [Fact]
    public void StartCreatesTheAccountLogsInAndReachesTheVillage()
    {
        World.Village();
        Assert.Equal(GameServer.Server.Record.userID, BlitzHelper.currentUser.ID);
        Assert.Equal(GameServer.Server.Record.userID, BlitzPlayerPrefs.GetInt("userID"));
        Assert.True(VillageManager.Instance.IsReady());
        Assert.NotNull(MenuManager.GetMenu<menu_Mail>(VillageManager.MenuType.Menu_Mail));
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
        Assert.Null(village.GetMenu(VillageManager.MenuType.Menu_Map));
    }
}
