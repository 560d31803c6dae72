/*
 * Dice event item rows grouped with LINQ into a dictionary by dice event ID, built on the first
 * lookup.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

[System.Serializable]
public class GSDiceEventItem : GSStaticData<GSDiceEventItem>
{
    static Dictionary<string, List<GSDiceEventItem>> _byDiceEventID = null;

    public string diceEventID;
    public int itemID;
    public float xpMultiplier;

    public static List<GSDiceEventItem> ByDiceEventID(string diceEventID)
    {
        if (_byDiceEventID == null)
        {
            _byDiceEventID = GSStaticData<GSDiceEventItem>.data.Values.GroupBy(x => x.diceEventID).ToDictionary(x => x.Key, x => x.ToList());
        }
        // An unknown ID returns null. Clearing the static cache sets the dictionary to null, so
        // the next call regroups all rows.
        return _byDiceEventID.ContainsKey(diceEventID) ? _byDiceEventID[diceEventID] : null;
    }

    protected override void OnClearStaticCache()
    {
        _byDiceEventID = null;
    }
}
