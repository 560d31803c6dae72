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
