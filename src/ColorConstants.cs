/*
 * Holds named UI colors that are parsed once from HTML hex strings when the class initialises,
 * plus three lookups. RarityColor builds a seven-entry list on first use, with white at 0 and six
 * colors read from the property table, and serves it afterwards. GetAffinityColorForGems maps
 * affinities to fixed hex values, while GetAffinityColor reads a hex string for the affinity from
 * the property table. FromHex is the shared parser behind the fields and the first two lookups.
 */
using System.Collections.Generic;
using UnityEngine;

public static class ColorConstants
{
    //Colors in hex format. Get hex using color picker window in unity editor--drag the color into a hex field directly, then copy it.
    public static readonly Color buttonYellow = FromHex("#DFA206FF");
    public static readonly Color buttonBlue = FromHex("#247EB5FF");
    public static readonly Color buttonGreen = FromHex("#15AB1BFF");
    /// <summary>
    /// Six-digit form with no alpha, which ColorUtility parses as fully opaque.
    /// </summary>
    public static readonly Color buttonGrey = FromHex("#5c5d60");
    public static readonly Color buttonRed = FromHex("#D90019FF");

    public static readonly Color expPurple = FromHex("#833BCDFF");
    public static readonly Color rankTeal = FromHex("#03EABEFF");

    public static readonly Color pvpTextGreen = FromHex("#ACEA4BFF");
    public static readonly Color pvpTextRed = FromHex("#FFA8A8FF");

    public static readonly Color pvpVictoryGreen = FromHex("#9FE147FF");
    public static readonly Color pvpDefeatRed = FromHex("#DC2827FF");

    public static readonly Color skillNameYellow = FromHex("#FFEB70FF");

    public static readonly Color upgradeArrowGreen = FromHex("#A9E2ABFF");

    public static readonly Color bossDarkened = FromHex("#767676FF");
    public static readonly Color difficultyEasy = FromHex("#0794FFFF");
    public static readonly Color difficultyHard = FromHex("#CC0B00FF");
    public static readonly Color difficultyDoom = FromHex("#8800DAFF");

    public static readonly Color outOfResources = FromHex("#EA3B58FF");

    public static readonly Color xpBarReward = FromHex("#FFDA41FF");
    public static readonly Color xpBarRewardGain = FromHex("#FFF5D0FF");
    public static readonly Color xpBarRewardFull = FromHex("#FF6E00FF");

    public static readonly Color textTeal = FromHex("#51FDE9FF");

    public static readonly Color invalidRed = FromHex("#EA3B58FF");

    public static readonly Color storeLightBlue = FromHex("#A6D4F5FF");

    public static readonly Color textGrey = FromHex("#ACACACFF");

    public static readonly Color potionQtyBlue = FromHex("#00FFF3FF");

    public static readonly Color optionsGrey = FromHex("#B5B5B5");
    public static readonly Color optionsBlue = FromHex("#00E7FF");

    //Stat Modifier Colors
    public static readonly string positiveStatTextGreenHex = "#30FF30FF";
    public static readonly string negativeStatTextRedHex = "#FF8080FF";
    public static readonly string shieldStatTextBlueHex = "#00E9FFFF";

    /// <summary>
    /// Filled by the first RarityColor call and never rebuilt, so later changes to the properties
    /// aren't picked up.
    /// </summary>
    private static List<Color> _colors;

    //This code removes magic numbers in code
    public static Color RarityColor(int rarity)
    {
        if (_colors == null)
            _colors = new List<Color> { Color.white,
                                        FromHex(GSProperties.ByIdAsString(GSCharacter.rarityNameForNumber(1) + " color")),        //Common
                                        FromHex(GSProperties.ByIdAsString(GSCharacter.rarityNameForNumber(2) + " color")),        //Uncommon
                                        FromHex(GSProperties.ByIdAsString(GSCharacter.rarityNameForNumber(3) + " color")),        //Rare
                                        FromHex(GSProperties.ByIdAsString(GSCharacter.rarityNameForNumber(4) + " color")),        //Epic
                                        FromHex(GSProperties.ByIdAsString(GSCharacter.rarityNameForNumber(5) + " color")),        //Legendary
                                        FromHex(GSProperties.ByIdAsString(GSCharacter.rarityNameForNumber(6) + " color"))};        //Mythic

        // e.g. rarity 3 gives the entry read from the key rarityNameForNumber(3) + " color", while
        // -1 or 7 gives white.
        return (_colors != null && rarity >= 0 && rarity < _colors.Count) ? _colors[rarity] : Color.white;
    }

    public static Color FromHex(string hex)
    {
        // The white set here is replaced by whatever TryParseHtmlString writes to its out
        // parameter, and its return value is not consulted.
        Color color = Color.white;
        ColorUtility.TryParseHtmlString(hex, out color);
        return color;
    }

    public static Color GetAffinityColorForGems(DB.ClassDB.Affinity affinity)
    {
        Color color = Color.white;

        switch(affinity)
        {
            case DB.ClassDB.Affinity.Dark: color = FromHex("#247EB5FF"); break;
            case DB.ClassDB.Affinity.Elemental: color = FromHex("#A30822FF"); break;
            case DB.ClassDB.Affinity.Gaea: color = FromHex("#FDA304FF"); break;
            case DB.ClassDB.Affinity.Mirror: color = FromHex("#633182FF"); break;
            case DB.ClassDB.Affinity.Wyld: color = FromHex("#26A43DFF"); break;
            // Any affinity not listed above logs a message and returns white.
            default: Debug.Log("Unable to get color for affinity " + affinity.ToString()); break;
        }

        return color;
    }

    public static Color GetAffinityColor(DB.ClassDB.Affinity affinity)
    {
        return GetAffinityColor(affinity.ToString());
    }

    public static Color GetAffinityColor(string affinityName)
    {
        Color affinityColor = Color.white;
        // The lookup key is the lower-cased name plus " color", e.g. "Gaea" becomes "gaea color".
        // The enum overload passes the enum's name here.
        string hexString = GSProperties.ByIdAsString(affinityName.ToLower() + " color");
        // On a failed parse an error is logged, and the value TryParseHtmlString wrote is
        // returned.
        if(!ColorUtility.TryParseHtmlString(hexString, out affinityColor))
        {
            Debug.LogError(string.Format("ColorConstants.GetAffinityColor: Failed getting color for affinity {0}. Couldn't parse html string {1}.", affinityName, hexString));
        }
        return affinityColor;
    }
}
