/*
 * Tests the mail flow against a fake server record: each test puts mail JSON into
 * Server.Record.mail, sets the user's exp, runs a mail check, then drives the mail menu and
 * alerts. Checked is the shared step: it starts MailManager.CheckForMail and runs frames until its
 * callback fires. Each test puts back the exp and removes its mail in a finally block, so later
 * tests see the record as it was.
 */
using GameServer;
using Newtonsoft.Json.Linq;
using Xunit;

public class MailTests
{
    /// <summary>
    /// Index of coins in the currency enum. It keys both the record's currency array and, as a
    /// string, the mail's "currencies" object.
    /// </summary>
    static readonly int COINS = (int)LocalUser.CurrencyEnum.coins;

    /// <summary>
    /// True only if the check's callback ran before World.Until gave up. A check that never calls
    /// back fails the test's assert rather than hanging.
    /// </summary>
    static bool Checked()
    {
        bool done = false;
        MailManager.CheckForMail(() => done = true);
        return World.Until(() => done);
    }

    [Fact]
    public void MailFromTheServerIsListedAndClaimingItGivesItsCoins()
    {
        World.Village();
        LocalUser user = BlitzHelper.currentUser;
        // The record's coins before the claim are the base for the +250 expected later.
        long exp = user.exp, coins = Server.Record.currency[COINS];
        JObject mail = new JObject { { "mailID", 901 }, { "userMailID", 9001 }, { "head", "" }, { "body", "" }, { "currencies", new JObject { { COINS.ToString(), 250 } } } };
        Server.Record.mail.Add(mail);
        // Exp 150 lets the check fetch mail; BelowTheMailLevelNoMailIsFetched shows that at exp 0
        // nothing is fetched.
        user.exp = 150;
        try
        {
            Assert.True(Checked());
            VillageManager.Instance.ButtonMail();
            Assert.True(VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_Mail));
            listItem_Mail item = VillageManager.Instance.GetMenu<menu_Mail>().GetComponentInChildren<listItem_Mail>();
            item.ButtonReadPresed();
            // Reading the mail stamps its readTS. The lookup is by userMailID 9001, not by mailID
            // 901.
            Assert.True(MailManager.GetMail().Find(m => m.userMailID == 9001).readTS > 0);
            // The read tab lists it, so the no-mail text is hidden.
            menu_Mail menu = VillageManager.Instance.GetMenu<menu_Mail>();
            menu.ButtonShowOldMail();
            Assert.NotNull(menu.GetComponentInChildren<listItem_Mail>());
            Assert.False(menu.transform.Find("m_NoMailText").gameObject.activeSelf);
            // The claim runs over frames. If the record held 1000 coins, the client's total must
            // reach 1250.
            Assert.True(World.Until(() => CurrencyManager.getCurrency(CurrencyManager.CurrencyType.coins) == coins + 250));
            // A second check must still find every mail marked read, so the read state comes back
            // from the server and is not only local.
            Assert.True(Checked());
            Assert.DoesNotContain(MailManager.GetMail(), m => m.readTS <= 0);
        }
        finally
        {
            user.exp = exp;
            Server.Record.mail.Remove(mail);
            VillageManager.Instance.CloseAllMenus();
        }
    }

    /// <summary>Each unread mail keeps its alert through a second check and when the mail screen opens.</summary>
    [Fact]
    public void UnreadMailsKeepTheirAlerts()
    {
        World.Village();
        LocalUser user = BlitzHelper.currentUser;
        long exp = user.exp;
        JObject[] mails = { new JObject { { "mailID", 903 }, { "userMailID", 9003 }, { "head", "" }, { "body", "" } },
            new JObject { { "mailID", 904 }, { "userMailID", 9004 }, { "head", "" }, { "body", "" } } };
        Server.Record.mail.AddRange(mails);
        user.exp = 150;
        // Alerts are looked up by mailID (903, 904), not by userMailID.
        System.Func<bool> alerted = () => AlertManager.Get().HasNotification(903, AlertManager.AlertType.New, AlertManager.AlertCategory.Mail)
            && AlertManager.Get().HasNotification(904, AlertManager.AlertType.New, AlertManager.AlertCategory.Mail);
        try
        {
            Assert.True(Checked());
            Assert.True(alerted());
            // A repeated check must not clear alerts of mail that is still unread.
            Assert.True(Checked());
            Assert.True(alerted());
            VillageManager.Instance.ButtonMail();
            Assert.True(VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_Mail));
            Assert.True(alerted());
            VillageManager.Instance.GetMenu<menu_Mail>().CloseMenu();
        }
        finally
        {
            user.exp = exp;
            foreach (JObject mail in mails)
                Server.Record.mail.Remove(mail);
        }
    }

    [Fact]
    public void BelowTheMailLevelNoMailIsFetched()
    {
        World.Village();
        JObject mail = new JObject { { "mailID", 902 }, { "userMailID", 9002 }, { "head", "" }, { "body", "" } };
        Server.Record.mail.Add(mail);
        long exp = BlitzHelper.currentUser.exp;
        // Exp 0 is below the level that mail needs, so the check completes but must not list 9002.
        BlitzHelper.currentUser.exp = 0;
        try
        {
            Assert.True(Checked());
            Assert.DoesNotContain(MailManager.GetMail(), m => m.userMailID == 9002);
        }
        finally
        {
            BlitzHelper.currentUser.exp = exp;
            Server.Record.mail.Remove(mail);
        }
    }

    [Theory]
    [InlineData(0, 0, 0, 0, false)]
    [InlineData(5, 0, 0, 0, true)]
    [InlineData(0, 10, 0, 0, true)]
    [InlineData(0, 0, 3, 0, true)]
    [InlineData(0, 0, 0, 7, true)]
    public void ExtendedMailCarriesWhatItGives(int itemQty, int coins, int crowns, int trophies, bool includes)
    {
        // IncludesItems is false only when itemQty, coins, crowns and trophies are all 0. itemID 1
        // with quantity 0 counts as nothing, and the row with only trophies 7 gives true. The
        // MailEx's mailID becomes the Mail's userMailID.
        Mail mail = Mail.ConvertFromMailEx(new ServerObjects.MailEx { mailID = 5, itemID = 1, itemQty = itemQty, coins = coins, crowns = crowns, trophies = trophies });
        Assert.Equal(5, mail.userMailID);
        Assert.Equal(includes, mail.IncludesItems());
    }
}
