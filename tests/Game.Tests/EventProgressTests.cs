using Xunit;

public class EventProgressTests
{
    [Fact]
    public void ChallengeEventProgressAnswersFromItsBattleLists()
    {
        var progress = new ChallengeEventProgress { battleCompleted = new[] { "b1", "b2" }, battleCollected = new[] { "b1" } };
        Assert.True(progress.IsCompleted("b2"));
        Assert.False(progress.IsCompleted("b3"));
        Assert.True(progress.IsCollected("b1"));
        Assert.False(progress.IsCollected("b2"));
    }
}
