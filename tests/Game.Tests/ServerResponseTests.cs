/*
 * Runs server answers through ServerResponseHandler and checks what reaches the local user: keys,
 * currency totals, items, units, and the popups for answers that log the player out. Apply
 * deserializes a JSON answer and passes it to ProcessWWWResponse. It records in order that the raw
 * text callback and then the processed callback ran, and asserts the processed callback got the
 * same object. Other tests go through ServerManager requests to GameServer's queued answers,
 * waiting over frames for them.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ServerObjects;
using UnityEngine;
using Xunit;

public class ServerResponseTests
{
    const int ITEM = 101;

    /// <summary>
    /// The order list receives "raw" and then "processed", so callers can assert that the text
    /// callback runs first.
    /// </summary>
    static ServerObj_Response Apply(string json, List<string> order)
    {
        ServerObj_Response resp = JsonConvert.DeserializeObject<ServerObj_Response>(json);
        ServerObj_Response processed = null;
        new ServerResponseHandler().ProcessWWWResponse("test", json, resp, t => order.Add("raw"), r => { order.Add("processed"); processed = r; });
        Assert.Same(resp, processed);
        return resp;
    }

    [Fact]
    public void KeyAddedByTheServerReachesLocalUser()
    {
        World.LogIn();
        int before;
        // TryGetValue leaves before at 0 when the key is missing, so before + 2 is the expected
        // count either way.
        BlitzHelper.currentUser.keys.TryGetValue(990001, out before);
        ServerManager.Instance.SendMSG_addKey(990001, 2, false);
        Assert.True(World.Until(() => BlitzHelper.currentUser.keys.ContainsKey(990001) && BlitzHelper.currentUser.keys[990001] == before + 2));
        // The server's record holds the same total as the local user.
        Assert.Equal(before + 2, GameServer.Server.Record.keys[990001]);
    }

    [Fact]
    public void ResponseSetsCurrencyTotalsAndNetsItemChanges()
    {
        World.LogIn();
        LocalUser user = BlitzHelper.currentUser;
        Dictionary<int, long> oldCurrency = new Dictionary<int, long>(user.currency);
        int oldItems;
        user.items.TryGetValue(ITEM, out oldItems);
        List<string> order = new List<string>();
        try
        {
            // Raises item 101 by 1 first. The answer then adds 5 and removes 2, so the net is 1 +
            // 5 − 2 = 4 over oldItems.
            ItemManager.UpdateItems(new Dictionary<int, int> { { ITEM, 1 } }, "test");
            // cur sets totals rather than adding to them, so currency 1 becomes 50 and currency 2
            // becomes 1234. Removing item 999999, which the user lacks, must not create an entry
            // for it.
            Apply("{\"success\":true,\"cur\":{\"1\":50,\"2\":1234},\"itemsAdded\":[{\"itemID\":101,\"quantity\":5}],\"removedItems\":[{\"itemID\":101,\"quantity\":2},{\"itemID\":999999,\"quantity\":1}]}", order);
            Assert.Equal(new[] { "raw", "processed" }, order);
            Assert.Equal(50, CurrencyManager.getCurrency(1));
            Assert.Equal(1234, CurrencyManager.getCurrency(2));
            Assert.Equal(oldItems + 4, user.items[ITEM]);
            Assert.False(user.items.ContainsKey(999999));
        }
        finally
        {
            CurrencyManager.updateCurrency(oldCurrency, "test");
            int now;
            user.items.TryGetValue(ITEM, out now);
            // Moves item 101 back by the difference between oldItems and its count now, undoing
            // the net +4.
            ItemManager.UpdateItems(new Dictionary<int, int> { { ITEM, oldItems - now } }, "test");
        }
    }

    [Fact]
    public void UnitAddedStartsAtItsLevelsBaseExperienceAndIsRemovedByALaterResponse()
    {
        World.LogIn();
        // The unit arrives with exp 180 but is held at 100, the base experience of level 2, the
        // level it is assigned.
        Apply("{\"success\":true,\"unitsAdded\":{\"9601\":{\"unitID\":9601,\"classID\":2,\"exp\":180,\"rank\":1}}}", new List<string>());
        Character unit = BlitzHelper.currentUser.units[9601];
        Assert.Equal(100, unit.GetExperience());
        Assert.Equal(2, unit.level);
        Apply("{\"success\":true,\"unitsRemoved\":[9601]}", new List<string>());
        Assert.False(BlitzHelper.currentUser.units.ContainsKey(9601));
    }

    [Fact]
    public void FailedResponseChangesNothingButStillReachesTheCaller()
    {
        World.LogIn();
        long coins = CurrencyManager.getCurrency(2);
        List<string> order = new List<string>();
        // A failed answer still reaches both callbacks in order, but its cur total is not applied.
        Apply("{\"success\":false,\"error\":\"not enough\",\"cur\":{\"2\":99999}}", order);
        Assert.Equal(new[] { "raw", "processed" }, order);
        Assert.Equal(coins, CurrencyManager.getCurrency(2));
        List<string> none = new List<string>();
        // With text that is not JSON and a null response, the raw callback gets the text and the
        // processed one gets null, in that order.
        new ServerResponseHandler().ProcessWWWResponse("test", "garbage", null, t => none.Add(t), r => none.Add(r == null ? "null" : "resp"));
        Assert.Equal(new[] { "garbage", "null" }, none);
    }

    static GenericPopup Popup(string message)
    {
        // Finds an open popup by its exact message text; returns null when none shows it.
        foreach (GenericPopup p in Object.FindObjectsOfType<GenericPopup>())
            if (p.m_MessageText.text == message)
                return p;
        return null;
    }

    [Fact]
    public void AnswerThatCannotBeParsedReachesTheCallerOnceAndItsPopupRestartsTheGame()
    {
        World.LogIn();
        // Queues an answer whose cur is a string rather than currency totals.
        GameServer.Server.Record.pending["test.unknown"] = JObject.FromObject(new { cur = "none" });
        List<string> answers = new List<string>();
        ServerManager.Instance.SendWWWMessage("json", "{\"cmd\":\"test.unknown\"}", "test", answers.Add);
        Assert.True(World.Until(() => answers.Count > 0));
        // Ten more frames show the callback is not called again; it must have got null exactly
        // once.
        World.Until(() => false, 10);
        Assert.Equal(new string[] { null }, answers);
        Popup(I2.Loc.ScriptLocalization.TXT_SCRIPTS_Connection_YouHaveBeenDisconnected).m_RightButton.onClick.Invoke();
        Assert.True(World.Until(() => LoginManager.loggedIn && BlitzHelper.currentUser != null, 3000));
        World.Village();
    }

    [Fact]
    public void LoggedOutAnswerAndSuspendedAccountEachShowTheirPopupWhoseOkayRestartsTheGame()
    {
        World.LogIn();
        LocalUser user = BlitzHelper.currentUser;
        // Queues a failed login with the suspended error code, so the login that follows the
        // disconnect popup meets the ban.
        GameServer.Server.Record.pending["user.login"] = JObject.FromObject(new
        {
            success = false, errorCode = (int)ServerError.ACCOUNT_SUSPENDED, userData = new { userID = user.ID, username = user.GetUsername(), exp = 0 }
        });
        Apply("{\"success\":false,\"loggedOut\":true}", new List<string>());
        Popup(I2.Loc.ScriptLocalization.TXT_SCRIPTS_Connection_YouHaveBeenDisconnected).m_RightButton.onClick.Invoke();
        GenericPopup banned = null;
        Assert.True(World.Until(() => (banned = Popup(I2.Loc.ScriptLocalization.TXT_SCRIPTS_Connection_Banned)) != null, 3000));
        // The banned popup shows while the player is logged out.
        Assert.False(LoginManager.loggedIn);
        banned.m_LeftButton.onClick.Invoke();
        Assert.True(World.Until(() => LoginManager.loggedIn && BlitzHelper.currentUser != null, 3000));
        World.Village();
        // The queued failed login was used once, so the next login succeeds and no banned popup
        // remains.
        Assert.Null(Popup(I2.Loc.ScriptLocalization.TXT_SCRIPTS_Connection_Banned));
    }
}
