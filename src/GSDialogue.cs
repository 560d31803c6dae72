/*
 * Holds character dialogue lines with optional level, map, party and enemy requirements, and picks
 * the lines a speaker may say. The constructor turns character and map references into numeric
 * IDs. Init indexes line IDs by speaker class ID and then by dialogue type.
 * GetCharacterDialogueOptions builds that index on first use, takes the IDs for the speaker's
 * class and the requested type, and keeps the lines that pass an availability check. The check
 * looks at the whole battle when no associated character is given, and at that one character
 * otherwise.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Core;

[System.Serializable]
public class GSDialogue : GSStaticData<GSDialogue>, IEquatable<GSDialogue>
{
    /// <summary>
    /// Maps class ID to dialogue type to line IDs. It is null until Init runs, and lines without a
    /// resolved character fall under class ID -1.
    /// </summary>
    static private Dictionary<int, Dictionary<DialogueType, List<string>>> s_DialogueOptionIDsByClassThenType = null;

    public static readonly DialogueType[] NEGATIVE_RESPONSES = { DialogueType.BattleCryComeback, DialogueType.Comeback };

    public enum DialogueType
    {
        None = 0,
        BattleCry,
        BattleCryComeback,
        Idle,
        Wounded,
        Insult,
        JoinInsult,
        Comeback,
        ThankYou,
        YoureWelcome,
        TransitionComment,
        TransitionResponse,
        PreBattleSelection,
    }

    public DialogueType m_Type;                                                                         // Type of dialogue comment
    /// <summary>
    /// Hash of id, set in the constructor. Equals compares only this value.
    /// </summary>
    public int          m_IDHash            = -1;
    public int          m_ClassID           = -1;                                                       // Character class ID
    public string       m_Text              = Str.EMPTY;                                                // Unlocalized dialogue text
    public string       m_LocalizedText     = Str.EMPTY;                                                // Localized version of the dialogue text, for faster lookups
    public float        m_Weight            = 1.0f;                                                     // Unused currently, but should probably be used if the client wants to have weighted probabilities instead of even chances
    public int          m_RequiredHeroLevel = -1;                                                       // Minimum character level for the dialogue to be available
    public int          m_RequiredMapID     = -1;                                                       // User must be on this level/map/zone to use this dialogue
    public int          m_RequiredPartyClassID = -1;                                                    // User must have this character in their active party to use this dialogue
    public int          m_RequiredEnemyClassID =  -1;                                                   // User must be fighting this class on their team to use this dialogue
    public string       m_RequiredPartyRace = string.Empty;                                             // User must have at least one character of this race in their party
    public string       m_RequiredEnemyRace = string.Empty;                                             // User must have at least one character of this race



    /// <summary>
    /// A character reference that is empty or unresolved, or a map lookup that returns null, keeps
    /// the -1 default. The availability checks treat -1 as no requirement because they only test
    /// values above 0. Weight is clamped at 0, so -2 becomes 0. Race strings are stored as given,
    /// and an empty race means no race requirement.
    /// </summary>
    public GSDialogue(  string id, string characterID, DialogueType type, 
                        string text, float weight, int reqHeroLevel, string reqArea, string reqPartyClass, 
                        string reqEnemyClass, string reqPartyRace, string reqEnemyRace)
    {
        GSCharacter character = !characterID.IsEmpty() ? GSStaticData<GSCharacter>.ByID(characterID) : null;
        GSCharacter requiredPartyClass = !reqPartyClass.IsEmpty() ? GSStaticData<GSCharacter>.ByID(reqPartyClass) : null;
        GSCharacter requiredEnemyClass = !reqEnemyClass.IsEmpty() ? GSStaticData<GSCharacter>.ByID(reqEnemyClass) : null;
        DB.MapDB.MapItem reqMap = DB.MapDB.getMap(reqArea);

        this.id = id;
        m_IDHash = id.GetHashCode();
        if (character != null)
        {
            m_ClassID = character.classID;
        }
        m_Type = type;
        m_Text = text;
        m_Weight = Mathf.Max(weight, 0f);
        m_RequiredHeroLevel = reqHeroLevel;
        if (reqMap != null)
        {
            m_RequiredMapID = reqMap.ID;
        }
        if (requiredPartyClass != null)
        {
            m_RequiredPartyClassID = requiredPartyClass.classID;
        }
        if (requiredEnemyClass != null)
        {
            m_RequiredEnemyClassID = requiredEnemyClass.classID;
        }
        m_RequiredPartyRace = reqPartyRace;
        m_RequiredEnemyRace = reqEnemyRace;
    }

    public static void Init()
    {
        // Each call replaces the whole index; 100 is only an initial capacity. IDs within a list
        // follow the enumeration order of data.
        s_DialogueOptionIDsByClassThenType = new Dictionary<int, Dictionary<DialogueType, List<string>>>(100);
        foreach (GSDialogue option in data.Values)
        {
            if (!s_DialogueOptionIDsByClassThenType.ContainsKey(option.m_ClassID))
            {
                s_DialogueOptionIDsByClassThenType.Add(option.m_ClassID, new Dictionary<DialogueType, List<string>>());
            }

            if (!s_DialogueOptionIDsByClassThenType[option.m_ClassID].ContainsKey(option.m_Type))
            {
                s_DialogueOptionIDsByClassThenType[option.m_ClassID].Add(option.m_Type, new List<string>());
            }
            s_DialogueOptionIDsByClassThenType[option.m_ClassID][option.m_Type].Add(option.id);
        }
    }

    /// <summary>
    /// Never returns null: a class or type with no lines gives an empty list. The speaker and its
    /// character must be non-null, because their class ID is read first.
    /// </summary>
    public static List<GSDialogue> GetCharacterDialogueOptions(BattleCharacter speakingCharacter,
                                                                        BattleCharacter associatedCharacter,
                                                                        DialogueType type)
    {
        if (s_DialogueOptionIDsByClassThenType == null) { Init(); }
        
        List<GSDialogue> options = new List<GSDialogue>();
        if (!s_DialogueOptionIDsByClassThenType.ContainsKey(speakingCharacter.character.classID))
        {
            return options;
        }

        if (!s_DialogueOptionIDsByClassThenType[speakingCharacter.character.classID].ContainsKey(type))
        {
            return options;
        }

        for (int i = 0; i < s_DialogueOptionIDsByClassThenType[speakingCharacter.character.classID][type].Count; ++i)
        {
            string characterOptionID = s_DialogueOptionIDsByClassThenType[speakingCharacter.character.classID][type][i];
            GSDialogue characterDialogueOption = GSDialogue.ByID(characterOptionID);
            // With no associated character, requirements are checked against the whole battle.
            // With one, they are checked only against that character.
            if (associatedCharacter == null)
            {
                if (!DialogueIsAvailable(characterDialogueOption, speakingCharacter))
                {
                    continue;
                }
            }
            else if(!DialogueIsAvailable(characterDialogueOption, speakingCharacter, associatedCharacter))
            {
                continue;
            }
            options.Add(characterDialogueOption);
        }

        return options;
    }

    public static bool DialogueIsAvailable(GSDialogue dialogueOption, BattleCharacter speakingCharacter)
    {
        // A line with a required level is rejected while the speaker's level is below that value.
        if (dialogueOption.m_RequiredHeroLevel > 0 && dialogueOption.m_RequiredHeroLevel > speakingCharacter.character.level)
        {
            return false;
        }

        // A map requirement passes only when it equals the map ID in BattleInitData.
        if (dialogueOption.m_RequiredMapID > 0 && dialogueOption.m_RequiredMapID != BattleInitData.mapID)
        {
            return false;
        }

        // If we're in a battle, check battle-specific conditions
        if (BattleManager.Instance() != null)
        {
            // Outside a battle the party and enemy requirements are not checked, so those lines
            // pass. Inside a battle, each requirement asks the character manager for an ally or
            // enemy of the speaker in the current wave that matches the class or race.
            int currentWave = BattleManager.Instance().currentWave;
            if (dialogueOption.m_RequiredPartyClassID > 0 && !BattleManager.Instance().characterManager.HasAllyWhere(speakingCharacter, currentWave, character => character.character.classID == dialogueOption.m_RequiredPartyClassID))
            {
                return false;
            }

            if (dialogueOption.m_RequiredEnemyClassID > 0 && !BattleManager.Instance().characterManager.HasEnemyWhere(speakingCharacter, currentWave, character => character.character.classID == dialogueOption.m_RequiredEnemyClassID))
            {
                return false;
            }

            if (!string.IsNullOrEmpty(dialogueOption.m_RequiredPartyRace) && !BattleManager.Instance().characterManager.HasAllyWhere(speakingCharacter, currentWave, character => character.character.race == dialogueOption.m_RequiredPartyRace))
            {
                return false;
            }

            if (!string.IsNullOrEmpty(dialogueOption.m_RequiredEnemyRace) && !BattleManager.Instance().characterManager.HasEnemyWhere(speakingCharacter, currentWave, character => character.character.race == dialogueOption.m_RequiredEnemyRace))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Party requirements are checked only when the associated character is on the speaker's side,
    /// and enemy requirements only when it is on the other side. For example, a line needing party
    /// class 5, with an enemy as the associated character, skips that check and can still pass. The
    /// associated character must be non-null.
    /// </summary>
    public static bool DialogueIsAvailable(GSDialogue dialogueOption, BattleCharacter speakingCharacter, BattleCharacter associatedCharacter)
    {
        // Same level rule as the other overload: a requirement of 10 with a speaker at level 8
        // fails.
        if (dialogueOption.m_RequiredHeroLevel > 0 && dialogueOption.m_RequiredHeroLevel > speakingCharacter.character.level)
        {
            return false;
        }

        if (dialogueOption.m_RequiredMapID > 0 && dialogueOption.m_RequiredMapID != BattleInitData.mapID)
        {
            return false;
        }

        if (dialogueOption.m_RequiredPartyClassID > 0 
            && associatedCharacter.isHeroTeam == speakingCharacter.isHeroTeam 
            && associatedCharacter.character.classID != dialogueOption.m_RequiredPartyClassID)
        {
            return false;
        }

        if (dialogueOption.m_RequiredEnemyClassID > 0 
            && associatedCharacter.isHeroTeam != speakingCharacter.isHeroTeam 
            && associatedCharacter.character.classID != dialogueOption.m_RequiredEnemyClassID)
        {
            return false;
        }

        if (!string.IsNullOrEmpty(dialogueOption.m_RequiredPartyRace) 
            && associatedCharacter.isHeroTeam == speakingCharacter.isHeroTeam 
            && associatedCharacter.character.race != dialogueOption.m_RequiredPartyRace)
        {
            return false;
        }

        if (!string.IsNullOrEmpty(dialogueOption.m_RequiredEnemyRace) 
            && associatedCharacter.isHeroTeam != speakingCharacter.isHeroTeam
            && associatedCharacter.character.race != dialogueOption.m_RequiredEnemyRace)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Lines with equal ID hashes compare equal, and a null other is never equal.
    /// </summary>
    public bool Equals(GSDialogue other)
    {
        if (other == null) { return false; }

        return m_IDHash == other.m_IDHash;
    }

    /// <summary>
    /// Stores the localized text so later reads do not localize again.
    /// </summary>
    public override void PostRuntimeFill()
    {
        m_LocalizedText = LocUtil.Localize(m_Text);
    }
}
