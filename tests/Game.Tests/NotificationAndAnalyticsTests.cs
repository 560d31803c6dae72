using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ca.melvario.localnotifications;
using KHD;
using Xunit;

public class NotificationAndAnalyticsTests
{
    const int SUMMON_KEY_ITEM = 301;

    /// <summary>The queue that the start's NotificationManager.Init attached, emptied.</summary>
    static NotificationQueue Queue()
    {
        World.Village();
        Assert.True(World.Until(() => UnityEngine.Object.FindObjectOfType<NotificationQueue>() != null));
        NotificationQueue queue = NotificationManager.Instance.GetComponent<NotificationQueue>();
        Assert.NotNull(queue);
        Pause(queue, false);
        return queue;
    }

    /// <summary>What the engine does when the app goes to or comes back from the background.</summary>
    static void Pause(NotificationQueue queue, bool paused)
    {
        typeof(NotificationQueue).GetMethod("OnApplicationPause", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(queue, new object[] { paused });
    }

    [Fact]
    public void LeavingTheAppWithSummonKeysQueuesTheKeysReminder()
    {
        NotificationQueue queue = Queue();
        ItemManager.UpdateItems(new Dictionary<int, int> { { SUMMON_KEY_ITEM, 2 } }, "test");
        try
        {
            Pause(queue, true);
            NotificationQueue.QueuedNotificationEntry keys = queue.QueuedNotifications()["LeftAppWithKeys"];
            Assert.Equal(7200f, keys.delay);
            Assert.Equal(BlitzHelper.currentUser.GetItemCategoryCount((int)ItemCategories.SummonKeys), keys.badgeCount);
            Pause(queue, false);
            Assert.Empty(queue.QueuedNotifications());
        }
        finally
        {
            ItemManager.UpdateItems(new Dictionary<int, int> { { SUMMON_KEY_ITEM, -2 } }, "test");
        }
    }

    [Fact]
    public void ReminderWithinTheGapOfAnotherMovesTheLowerOrIsDropped()
    {
        NotificationQueue queue = Queue();
        NotificationManager.Instance.QueueNotification("LeftAppWithKeys", 10000);
        NotificationManager.Instance.QueueNotification("LeftAppWithUnclaimedGoals", 11000);
        Dictionary<string, NotificationQueue.QueuedNotificationEntry> queued = queue.QueuedNotifications();
        Assert.Equal(11000f, queued["LeftAppWithUnclaimedGoals"].delay);
        Assert.Equal(14600f, queued["LeftAppWithKeys"].delay);
        NotificationManager.Instance.QueueNotification("DailyReward1", 12000);
        Assert.False(queue.QueuedNotifications().ContainsKey("DailyReward1"));
        Pause(queue, false);
    }

    [Theory]
    [InlineData(12, 0, 0)]
    [InlineData(3, 30, 6 * 3600)]
    [InlineData(23, 40, -(3600 + 40 * 60))]
    public void ReminderInQuietHoursIsMovedOutOfThem(int hour, int minute, int shift)
    {
        NotificationQueue queue = Queue();
        DateTime now = DateTime.Now, at = now.Date.AddDays(1).AddHours(hour).AddMinutes(minute).AddSeconds(30);
        float delay = (float)Math.Round((at - now).TotalSeconds);
        NotificationManager.Instance.QueueNotification("DailyReward1", delay);
        Assert.Equal(delay + shift, queue.QueuedNotifications()["DailyReward1"].delay);
        Pause(queue, false);
    }

    [Fact]
    public void CurrencyChangeIsTrackedAndSentToTheAnalyticsServices()
    {
        World.LogIn();
        long coins = CurrencyManager.getCurrency(2);
        int logged = FlurryAnalytics.Instance.LoggedEvents.Count;
        CurrencyManager.updateCurrency(new Dictionary<int, long> { { 2, coins + 10 } }, "test");
        CurrencyManager.updateCurrency(new Dictionary<int, long> { { 2, coins } }, "test");
        List<KeyValuePair<string, Dictionary<string, string>>> sent = FlurryAnalytics.Instance.LoggedEvents.Skip(logged).ToList();
        Assert.Equal(2, sent.Count);
        Assert.Equal("currency_updated", sent[0].Key);
        Assert.Equal("10", sent[0].Value["coins_earned"]);
        Assert.Equal("10", sent[1].Value["coins_spent"]);
        Assert.Equal("test", sent[1].Value["source"]);
    }

    [Theory]
    [InlineData(4.99f, true)]
    [InlineData(0f, false)]
    public void PurchaseIsReportedAsPaymentAndAsRevenueOnlyWithAUsdPrice(float priceUSD, bool revenue)
    {
        World.LogIn();
        int payments = FlurryAnalyticsAndroid.LoggedPayments.Count, tracked = AppsFlyer.TrackedEvents.Count;
        AnalyticsManager.Instance.PurchaseMade("starter pack", "pack_1", 1, 4.99, "CAD", "t1", "2", priceUSD);
        Assert.Equal("pack_1", FlurryAnalyticsAndroid.LoggedPayments.Last().ProductId);
        Assert.Equal(payments + 1, FlurryAnalyticsAndroid.LoggedPayments.Count);
        Assert.Equal(tracked + (revenue ? 1 : 0), AppsFlyer.TrackedEvents.Count);
        Assert.Equal(BlitzHelper.currentUser.ID.ToString(), AppsFlyer.CustomerUserID);
    }

    [Fact]
    public void AwsEventSplitsNumbersIntoMetricsAndTextIntoAttributesAndIsDeliveredInABatch()
    {
        World.LogIn();
        Amazon.KinesisFirehose.AmazonKinesisFirehoseClient firehose = (Amazon.KinesisFirehose.AmazonKinesisFirehoseClient)typeof(Analytics_AWS)
            .GetField("c", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Analytics_AWS.Instance);
        int delivered = firehose.Delivered.Count;
        Analytics_AWS.Instance.sendEvent("aws_test", new Dictionary<string, object> { { "count", 3 }, { "name", "x" } },
            new Dictionary<string, object> { { "level", 5 } }, new Dictionary<string, object> { { "platform", "other" } });
        Amazon.MobileAnalytics.Model.Event recorded = Amazon.MobileAnalytics.MobileAnalyticsManager.MobileAnalyticsManager
            .GetOrCreateInstance("YOUR_MOBILE_ANALYTICS_APP_ID", null, null).Recorded.Last();
        Assert.Equal("aws_test", recorded.EventType);
        Assert.Equal(3d, recorded.Metrics["count"]);
        Assert.Equal(5d, recorded.Metrics["level"]);
        Assert.Equal("x", recorded.Attributes["name"]);
        Assert.Equal("other", recorded.Attributes["platform"]);
        Assert.Equal(delivered, firehose.Delivered.Count);
        Assert.True(World.Until(() => firehose.Delivered.Count > delivered, 120));
        Newtonsoft.Json.Linq.JObject row = Newtonsoft.Json.Linq.JObject.Parse(System.Text.Encoding.UTF8.GetString(firehose.Delivered.Last().Value));
        Assert.Equal("aws_test", (string)row["event_type"]);
        Assert.Equal(3, (int)row["m_count"]);
        Assert.Equal("x", (string)row["a_name"]);
        Assert.False(string.IsNullOrEmpty((string)row["client_id"]));
    }
}
