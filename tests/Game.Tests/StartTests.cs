using Xunit;

public class StartTests
{
    [Fact]
    public void StartCreatesTheAccountAndLogsIn()
    {
        World.LogIn();
        Assert.Equal(GameServer.Server.Record.userID, BlitzHelper.currentUser.ID);
        Assert.Equal(GameServer.Server.Record.userID, BlitzPlayerPrefs.GetInt("userID"));
    }
}
