/*
 * Checks the local reminder queue and the analytics reporting. Reminders queued through
 * NotificationManager end up in its NotificationQueue component, where the tests read their delays
 * and badge counts; pausing the app fills that queue and resuming it empties it. Queue() brings up
 * the village, waits for the queue to exist and resumes the app so each test starts from an empty
 * queue, and the reminder tests resume again at their end. The analytics tests count each
 * recorder's entries before acting and then look only at what was added afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Amazon.KinesisFirehose;
using ca.melvario.localnotifications;
using KHD;
using Xunit;

public class NotificationAndAnalyticsTests
{
    /// <summary>
    /// Item whose count gives the player summon keys; the test adds two and takes the same two
    /// back.
    /// </summary>
    const int SUMMON_KEY_ITEM = 301;

    /// <summary>The queue that the start's NotificationManager.Init attached, emptied as the app comes back.</summary>
    static NotificationQueue Queue()
    {
        World.Village();
        // The queue component is attached during start-up rather than with the village, so the
        // test waits for it instead of reading it at once.
        Assert.True(World.Until(() => UnityEngine.Object.FindObjectOfType<NotificationQueue>() != null));
        NotificationQueue queue = NotificationManager.Instance.GetComponent<NotificationQueue>();
        Assert.NotNull(queue);
        UnityEngine.Engine.ApplicationPause(false);
        return queue;
    }

    [Fact]
    public void LeavingTheAppWithSummonKeysQueuesTheKeysReminderBesideThoseOfPlay()
    {
        NotificationQueue queue = Queue();
        // UpdateItems takes a change in quantity, as the finally's -2 shows, so this adds two keys
        // on top of whatever the player already holds.
        ItemManager.UpdateItems(new Dictionary<int, int> { { SUMMON_KEY_ITEM, 2 } }, "test");
        try
        {
            NotificationManager.Instance.QueueNotification("DailyReward1", 50000);
            // Pausing now queues the keys reminder, because the player holds summon keys, next to
            // the daily reward queued just before.
            UnityEngine.Engine.ApplicationPause(true);
            Assert.True(queue.QueuedNotifications().ContainsKey("DailyReward1"));
            NotificationQueue.QueuedNotificationEntry keys = queue.QueuedNotifications()["LeftAppWithKeys"];
            Assert.Equal(7200f, keys.delay);
            // The badge shows the player's whole summon-key count, not just the two keys added
            // here.
            Assert.Equal(BlitzHelper.currentUser.GetItemCategoryCount((int)ItemCategories.SummonKeys), keys.badgeCount);
            UnityEngine.Engine.ApplicationPause(false);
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
        // Keys at 10000 s and goals at 11000 s are closer than the allowed gap, so the lower one,
        // keys, is pushed to 11000 + 3600 = 14600 s.
        NotificationManager.Instance.QueueNotification("LeftAppWithKeys", 10000);
        NotificationManager.Instance.QueueNotification("LeftAppWithUnclaimedGoals", 11000);
        Dictionary<string, NotificationQueue.QueuedNotificationEntry> queued = queue.QueuedNotifications();
        Assert.Equal(11000f, queued["LeftAppWithUnclaimedGoals"].delay);
        Assert.Equal(14600f, queued["LeftAppWithKeys"].delay);
        // 12000 s falls within the gap of both 11000 and 14600, so the daily reward is dropped
        // rather than queued.
        NotificationManager.Instance.QueueNotification("DailyReward1", 12000);
        Assert.False(queue.QueuedNotifications().ContainsKey("DailyReward1"));
        UnityEngine.Engine.ApplicationPause(false);
    }

    [Theory]
    [InlineData(12, 0, 12, 0)]
    [InlineData(3, 30, 9, 30)]
    [InlineData(23, 40, 21, 59)]
    public void ReminderInQuietHoursIsMovedOutOfThem(int hour, int minute, int landingHour, int landingMinute)
    {
        NotificationQueue queue = Queue();
        // The target is tomorrow at hour:minute plus 30 seconds; the half-minute pad keeps the
        // rounded delay inside the same minute, so the landing is compared by hour and minute
        // only. Noon stays put, while 03:30 is expected to land at 09:30 and 23:40 at 21:59.
        DateTime now = DateTime.Now, at = now.Date.AddDays(1).AddHours(hour).AddMinutes(minute).AddSeconds(30);
        float delay = (float)Math.Round((at - now).TotalSeconds);
        NotificationManager.Instance.QueueNotification("DailyReward1", delay);
        DateTime landing = now.AddSeconds(queue.QueuedNotifications()["DailyReward1"].delay);
        Assert.Equal((landingHour, landingMinute), (landing.Hour, landing.Minute));
        UnityEngine.Engine.ApplicationPause(false);
    }

    [Fact]
    public void CurrencyChangeIsTrackedAndSentToTheAnalyticsServices()
    {
        World.LogIn();
        // updateCurrency takes absolute totals: raising coins to coins + 37 and then setting them
        // back logs 37 earned and then 37 spent, and the balance ends where it began.
        long coins = CurrencyManager.getCurrency(2);
        int logged = FlurryAnalytics.Instance.LoggedEvents.Count;
        int delivered = AmazonKinesisFirehoseClient.Delivered.Count;
        CurrencyManager.updateCurrency(new Dictionary<int, long> { { 2, coins + 37 } }, "test");
        CurrencyManager.updateCurrency(new Dictionary<int, long> { { 2, coins } }, "test");
        List<KeyValuePair<string, Dictionary<string, string>>> sent = FlurryAnalytics.Instance.LoggedEvents.Skip(logged).ToList();
        Assert.Equal(2, sent.Count);
        Assert.Equal("currency_updated", sent[0].Key);
        Assert.Equal("37", sent[0].Value["coins_earned"]);
        Assert.Equal("37", sent[1].Value["coins_spent"]);
        Assert.Equal("test", sent[1].Value["source"]);
        // The studio's stream gets them in a batch through the Firehose client.
        Func<string, bool> streamed = text => AmazonKinesisFirehoseClient.Delivered.Skip(delivered).Any(d => d.Key == "darkmoonfirehose" && Encoding.UTF8.GetString(d.Value).Contains(text));
        // The check polls with a limit of 120, and each fragment must appear in the UTF-8 body of
        // some delivery to that stream made after the count taken above.
        Assert.True(World.Until(() => streamed("\"coins_earned\":\"37\"") && streamed("\"coins_spent\":\"37\""), 120));
    }

    [Theory]
    [InlineData(4.99f, true)]
    [InlineData(0f, false)]
    public void PurchaseIsReportedAsPaymentAndAsRevenueOnlyWithAUsdPrice(float priceUSD, bool revenue)
    {
        World.LogIn();
        int payments = FlurryAnalyticsAndroid.LoggedPayments.Count, tracked = AppsFlyer.TrackedEvents.Count;
        // The charged price is 4.99 CAD in both cases and only the USD price changes: the payment
        // is always logged, but a zero USD price adds no revenue event.
        AnalyticsManager.Instance.PurchaseMade("starter pack", "pack_1", 1, 4.99, "CAD", "t1", "2", priceUSD);
        Assert.Equal("pack_1", FlurryAnalyticsAndroid.LoggedPayments.Last().ProductId);
        Assert.Equal(payments + 1, FlurryAnalyticsAndroid.LoggedPayments.Count);
        Assert.Equal(tracked + (revenue ? 1 : 0), AppsFlyer.TrackedEvents.Count);
        Assert.Equal(BlitzHelper.currentUser.ID.ToString(), AppsFlyer.CustomerUserID);
    }
}
