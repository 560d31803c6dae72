using Core;
using UnityEngine;
using Xunit;

public class CoreRuleTests
{
    [Theory]
    [InlineData(90061, TimeStringConverter.timeFormat.dayHourMinSec_Letters, "1d 1h 1m 1s")]
    [InlineData(7204, TimeStringConverter.timeFormat.dayHourMinSec_Letters, "2h 4s")]
    [InlineData(7204, TimeStringConverter.timeFormat.dayHourMinSec_Letters_ShowZeros, "2h 0m 4s")]
    [InlineData(-5, TimeStringConverter.timeFormat.dayHourMinSec_Letters, "0s")]
    [InlineData(3725, TimeStringConverter.timeFormat.hourMinSec_Dashes, "01-02-05")]
    public void SecondsFormatAsTimers(int seconds, TimeStringConverter.timeFormat format, string expected)
    {
        Assert.Equal(expected, TimeStringConverter.SecToString(seconds, format));
    }

    [Fact]
    public void StrCollectsLinesUntilFinishEmptiesTheBuffer()
    {
        Str.Add("a", 1);
        Str.AddLine("b");
        Assert.Equal("a1b\n", Str.Finish());
        Assert.Equal("", Str.Finish());
        Assert.True(((string)null).IsEmpty());
    }

    [Fact]
    public void LocalizeTranslatesTermsFillsPlaceholdersAndKeepsUnknownText()
    {
        World.Start();
        Assert.Equal("Okay", LocUtil.Localize("TXT_UI_Generic_OKAY"));
        Assert.Equal("no such term", LocUtil.Localize("no such term"));
        Assert.Equal("This device is linked to Ann (level 7). Your current account is Bo (level 2).",
            LocUtil.Localize("TXT_SCRIPTS_AccountConflict_Description", new { a = "Ann", b = 7, c = "Bo", d = 2 }));
    }

    [Fact]
    public void ServerTimeRunsOnTheFrameClockAndAlignsPeriods()
    {
        World.LogIn();
        long now = DBTimeHelper.GetCurrentDBTimestamp();
        Engine.RunFrames(60);
        Assert.InRange(DBTimeHelper.GetCurrentDBTimestamp(), now + 1, now + 3);
        Assert.InRange(DBTimeHelper.SecondsUntilTimestamp(now + 100), 96, 100);
        long next = DBTimeHelper.NextUTCAlignedPeriod(28800, 3600);
        Assert.Equal(0, (next - 3600) % 28800);
        Assert.InRange(next - DBTimeHelper.GetCurrentDBTimestamp(), 1, 28800);
        Assert.InRange(DBTimeHelper.GetSecsTillNextDay(), 1, 86400);
    }

    [Fact]
    public void PrefsOfOneGameModeAreNotSeenInAnother()
    {
        World.Start();
        BlitzPlayerPrefs.setupGameMode(BlitzPlayerPrefs.GameMode.Stable);
        BlitzPlayerPrefs.SetInt("coreRuleTestKey", 5);
        Assert.Equal(5, BlitzPlayerPrefs.GetInt("coreRuleTestKey"));
        BlitzPlayerPrefs.setupGameMode(BlitzPlayerPrefs.GameMode.Dev);
        Assert.False(BlitzPlayerPrefs.HasKey("coreRuleTestKey"));
        Assert.Equal(-1, BlitzPlayerPrefs.GetInt("coreRuleTestKey", -1));
    }
}
