/*
 * Finds rank-up cost rows by character, rarity and current rank. A row made for that specific
 * character is preferred over a general row with no override. The index from signature to row ID
 * is built lazily from all rows and cleared with the static cache, so the next lookup rebuilds it.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Core;

[System.Serializable]
public class GSCharacterRankUp : GSStaticData<GSCharacterRankUp>
{
    public string overrideCharacterID;
    public int rarity = -1;
    public int nextRank = -1;
    public int coinCost = -1;
    public int tokenQuantity = -1;

    /// <summary>
    /// Key type for the index. Default struct equality compares all three fields, and an empty
    /// override ID is stored as null so it matches the general key.
    /// </summary>
    private struct Signature 
    {
        private string overrideCharacterID;
        private int rarity, currentRank;

        public Signature(string overrideCharacterID, int rarity, int currentRank)
        {
            this.overrideCharacterID = overrideCharacterID.IsEmpty() ? null : overrideCharacterID;
            this.rarity = rarity;
            this.currentRank = currentRank;
        }
    }

    static Dictionary<Signature, string> s_IdsBySignature = new Dictionary<Signature, string>();

    public static GSCharacterRankUp GetRankUpCosts(string characterID, int rarity, int rank)
    {
        if (s_IdsBySignature.Count <= 0)
        {
            Init();
        }

        Signature charSignature = new Signature(characterID, rarity, rank);
        if (s_IdsBySignature.ContainsKey(charSignature))
        {
            return GSStaticData<GSCharacterRankUp>.ByID(s_IdsBySignature[charSignature]);
        }

        Signature generalSignature = new Signature(null, rarity, rank);
        if (s_IdsBySignature.ContainsKey(generalSignature))
        {
            return GSStaticData<GSCharacterRankUp>.ByID(s_IdsBySignature[generalSignature]);
        }

        return null;
    }

    public static GSCharacterRankUp GetRankUpCosts(Character character)
    {
        if (character == null)
        {
            return null;
        }

        return GetRankUpCosts(character.id, character.rarity, character.rank);
    }

    private static void Init()
    {
        s_IdsBySignature = new Dictionary<Signature, string>();
        foreach (var charRankup in GSStaticData<GSCharacterRankUp>.data.Values)
        {
            // Rows are keyed by the rank just before nextRank, so a row with nextRank 5 answers a
            // query for current rank 4. A later row with the same signature overwrites an earlier
            // one.
            s_IdsBySignature[new Signature(charRankup.overrideCharacterID, charRankup.rarity, charRankup.nextRank-1)] = charRankup.id;
        }
    }

    protected override void OnClearStaticCache()
    {
        base.OnClearStaticCache();
        s_IdsBySignature.Clear();
    }
}
