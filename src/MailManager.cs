using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Mail
{
    /// <summary>
    /// This ID is not used inside this file.
    /// </summary>
    public static readonly int MYSTERIOUS_LETTER_ID = 101;

    public int mailID;
    public int userMailID;
    public bool isMailEx;
    public long sentTS;
    public long readTS;
    public string head;
    public string body;
    public string localizedHead;
    public string localizedBody;
    public List<mailItem> items;
    public Dictionary<int, int> currencies;
    public int exp;
    public int trophies;

    public static Mail ConvertFromMailEx(ServerObjects.MailEx mailEx)
    {
        Mail mail = new Mail();
        mail.mailID = mailEx.mailID;
        // Extended mail has no separate user-mail ID, so mailID serves for both. MarkMailRead
        // matches on it.
        mail.userMailID = mailEx.mailID;
        mail.isMailEx = true;
        // The subject and body arrive already in the requested language, so they go into the
        // localized fields directly.
        mail.localizedHead = mailEx.subject;
        mail.localizedBody = mailEx.body;

        if (mailEx.itemID != 0 && mailEx.itemQty > 0)
        {
            mail.items = new List<mailItem>();
            mail.items.Add(new mailItem(mailEx.itemID, mailEx.itemQty));
        }
        mail.currencies = new Dictionary<int, int>();
        if (mailEx.coins > 0)
        {
            mail.currencies.Add((int)LocalUser.CurrencyEnum.coins, mailEx.coins);
        }
        if (mailEx.crowns > 0)
        {
            mail.currencies.Add((int)LocalUser.CurrencyEnum.crowns, mailEx.crowns);
        }
        if (mailEx.exp > 0)
        {
            mail.exp = mailEx.exp;
        }
        if (mailEx.trophies > 0)
        {
            mail.trophies = mailEx.trophies;
        }

        return mail;
    }

    public bool IncludesItems()
    {
        if (items != null && items.Count > 0)
        {
            return true;
        }

        if (trophies > 0 || exp > 0)
        {
            return true;
        }

        // This covers currency IDs none, crowns and coins, which is 0 through 2.
        for (int i = (int)LocalUser.CurrencyEnum.none; i <= (int)LocalUser.CurrencyEnum.coins; i++)
        {
            if (currencies != null && currencies.ContainsKey(i) && currencies[i] > 0)
            {
                return true;
            }
        }

        return false;
    }
}

public class mailItem
{
    public int itemID;
    public int quantity;

    public mailItem(int id, int qty)
    {
        itemID = id;
        quantity = qty;
    }
}

public class MailManager
{
    public delegate void MailUpdated(List<Mail> mailUpdated);

    static List<Mail> userMail = new List<Mail>();

    public static event MailUpdated onMailUpdated;

    /// <summary>
    /// Below the mail unlock level, no request is made and onComplete runs at once. Otherwise both
    /// requests start, and each one appends to the same fresh list.
    /// </summary>
    public static void CheckForMail(System.Action onComplete = null)
    {
        if (BlitzHelper.currentUser.GetLevel() < GSLevelUnlock.ByFeature("mail"))
        {
            if (onComplete != null)
            {
                onComplete();
            }
            return;
        }

        // The list is replaced before the requests go out, so mail from an earlier check
        // disappears. Both replies add to this list in whatever order they arrive.
        userMail = new List<Mail>();
        ServerManager.Instance.SendMSG_GetMail(delegate (ServerObjects.ServerObj_Response resp)
        {
            // A failed regular-mail request still calls onComplete. A failed extended-mail request
            // does not, so onComplete can run once or twice.
            if (resp == null)
            {
                if (onComplete != null)
                {
                    onComplete();
                }
                return;
            }

            // merge response mail
            List<Mail> respMail = new List<Mail>();
            if (resp.mail != null)
            {
                respMail = resp.mail.ToList();
            }

            for (int i = 0; i < respMail.Count; i++)
            {
                if (!Core.Str.IsEmpty(respMail[i].head))
                {
                    respMail[i].localizedHead = LocUtil.Localize(respMail[i].head);
                }

                if (!Core.Str.IsEmpty(respMail[i].body))
                {
                    respMail[i].localizedBody = LocUtil.Localize(respMail[i].body);
                }
            }

            if (respMail.Count > 0)
            {
                userMail.AddRange(respMail);
            }

            // This call is kept for its side effect of rebuilding the unread alerts. Its result is
            // ignored.
            bool newMailFound = IsNewMailFound();
            if (onMailUpdated != null)
            {
                // Listeners get only the unread mail, where readTS is zero or less.
                onMailUpdated(userMail.Where(x => x.readTS <= 0).ToList());
            }

            if (onComplete != null)
            {
                onComplete();
            }
        });

        string LangKey = "I2 Language";
        // The saved I2 language choice comes first, and the device language is the fallback.
        string currentLang = UnityEngine.PlayerPrefs.GetString(LangKey, string.Empty);
        if (string.IsNullOrEmpty(currentLang))
        {
            currentLang = Application.systemLanguage.ToString();
        }
        ServerManager.Instance.SendMSG_getMailEx(currentLang, delegate(ServerObjects.ServerObj_Response resp)
        {
            if (resp != null)
            {
                if (resp.mails != null)
                {
                    var mails = resp.mails.ToList();

                    foreach (ServerObjects.MailEx mailEx in mails)
                    {
                        userMail.Add(Mail.ConvertFromMailEx(mailEx));
                    }
                    bool newMailFound = IsNewMailFound();
                    if (onMailUpdated != null)
                    {
                        onMailUpdated(userMail.Where(x => x.readTS <= 0).ToList());
                    }

                    if (onComplete != null)
                    {
                        onComplete();
                    }
                }
            }
        });
    }

    public static void MarkMailRead(int umID, long ts)
    {
        if (userMail == null)
            return;

        for (int i = 0; i < userMail.Count; i++)
        {
            if (userMail[i].userMailID == umID)
            {
                Mail m = userMail[i];
                m.readTS = ts;
                // The alert is keyed by mailID while the lookup uses userMailID, and the two are
                // equal only for extended mail.
                AlertManager.Unnotify(m.mailID, AlertManager.AlertType.New, AlertManager.AlertCategory.Mail);

                if (onMailUpdated != null)
                {
                    onMailUpdated(new List<Mail>() { m });
                }

                return;
            }
        }

        // This runs only when nothing matched. The new-mail alerts are cleared when the list is
        // empty.
        if (userMail.Count <= 0)
        {
            AlertManager.Get().ClearNotifications(AlertManager.AlertType.New, AlertManager.AlertCategory.Mail, true);
        }
    }

    public static bool IsNewMailFound()
    {
        // All mail alerts are cleared first and then raised again for each unread mail, so
        // repeated calls don't stack alerts.
        AlertManager.Get().ClearNotifications(AlertManager.AlertType.New, AlertManager.AlertCategory.Mail, true);

        bool newMailFound = false;
        if (userMail == null)
            return newMailFound;

        foreach (Mail m in userMail)
        {
            if (m.readTS <= 0)
            {
                AlertManager.Notify(m.mailID, 1, AlertManager.AlertType.New, AlertManager.AlertCategory.Mail);
                newMailFound = true;
            }
        }

        return newMailFound;
    }

    /// <summary>
    /// This returns the live list, not a copy.
    /// </summary>
    public static List<Mail> GetMail()
    {
        return userMail;
    }
}
