using DB;
using System;
using System.Linq;
using UnityEngine.UI;

/// <summary>
/// An item for a character within a vertical scroll box, either from dungeon select or hero list.
/// </summary>
public class HeroGridData : ScrollBox2DataSource
{
    /// <summary>
    /// Only one constructor pair is set: live-character data leaves StaticCharacter and its
    /// callback null, and static data leaves Character and its callback null.
    /// </summary>
    public HeroGridData(Character character, System.Action<Character> onTap)
    {
        Character = character;
        OnCharacterTapped = onTap;
    }

    public HeroGridData(GSCharacter staticCharacter, System.Action<GSCharacter> onTap)
    {
        StaticCharacter = staticCharacter;
        OnStaticCharacterTapped = onTap;
    }

    /// <summary>
    /// Every entry uses the listItem_Character prefab type, whichever constructor built it.
    /// </summary>
    public Type ListItemType()
    {
        return typeof(listItem_Character);
    }

    public Character Character { get; private set; }
    public System.Action<Character> OnCharacterTapped { get; private set; }

    public GSCharacter StaticCharacter { get; private set; }
    public System.Action<GSCharacter> OnStaticCharacterTapped { get; private set; }
}
