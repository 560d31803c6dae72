/*
 * Collects the rewards of the battle just finished as static fields for later screens to read.
 * AddRewardsFromResponse fills the currency and item totals and the bonus rewards from a server
 * response. The bonus getters look amounts up and fall back to 0, and Clear empties most of the
 * fields between battles.
 */
using System.Collections.Generic;

using ServerObjects;


public class BattleOverData
{
    public static int battleID;
    public static Dictionary<int, int> unitExpGained;
    public static Dictionary<int, Dictionary<int, int>> classFriendshipGained;
    public static Dictionary<int, int> itemsGained;
    public static currAddedObj[] currencyGained;
    public static bool tutorialRewards = false;
    public static List<Pet> petsAdded;
    public static BonusRewards bonusRewards;

    public static void Clear()
    {
        battleID = 0;
        unitExpGained = null;
        itemsGained = null;
        classFriendshipGained = null;
        currencyGained = null;
        tutorialRewards = false;
        petsAdded = null;
    }

    /// <summary>
    /// Gives 0 when there are no bonus rewards, no currency table or no entry for the type, so
    /// callers need no null checks.
    /// </summary>
    public static int GetBonusCurrencyAmount(int currencyType)
    {
        if (bonusRewards != null && bonusRewards.m_Currencies != null && bonusRewards.m_Currencies.ContainsKey(currencyType))
            return bonusRewards.m_Currencies[currencyType];
        else
            return 0;
    }

    public static int GetBonusItemAmount(int itemId)
    {
        if (bonusRewards != null && bonusRewards.m_Items != null && bonusRewards.m_Items.ContainsKey(itemId))
            return bonusRewards.m_Items[itemId];
        else
            return 0;
    }

    /// <summary>
    /// Replaces the previous totals rather than adding to them; the old currency array only sizes
    /// the new list. Entries with the same currency type are merged, so a curAdded of (type 1, 5),
    /// (type 2, 3), (type 1, 2) gives (1, 7) and (2, 3).
    /// </summary>
    public static void AddRewardsFromResponse(ServerObj_Response resp)
    {
        bonusRewards = resp.bonusRewards;
        List<currAddedObj> currenciesGained = new List<currAddedObj>(currencyGained != null ? currencyGained.Length : 0);

        if(resp.curAdded != null)
        {
            for (int i = 0; i < resp.curAdded.Length; ++i)
            {
                int foundIndex = -1;
                for (int j = 0; j < currenciesGained.Count; ++j)
                {
                    if (resp.curAdded[i].currencyType == currenciesGained[j].currencyType)
                    {
                        foundIndex = j;
                        break;
                    }
                }

                if (foundIndex < 0)
                {
                    currenciesGained.Add(resp.curAdded[i]);
                }
                else
                {
                    // The list holds the response's own objects, so this sum also changes the
                    // first matching entry inside resp.curAdded.
                    currenciesGained[foundIndex].amount += resp.curAdded[i].amount;
                }
            }
        }
        currencyGained = currenciesGained.ToArray();

        // A new dictionary is made on every call and stays empty when the response lists no items.
        // Repeated item ids are summed.
        itemsGained = new Dictionary<int, int>();
        if(resp.itemsAdded != null)
        {
            foreach(itemsAddedObj item in resp.itemsAdded)
            {
                if(!itemsGained.ContainsKey(item.itemID))
                {
                    itemsGained[item.itemID] = 0;
                }
                itemsGained[item.itemID] += item.quantity;
            }
        }
    }
}
