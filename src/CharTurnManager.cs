/*
 * Runs turn order for a wave over a list sorted by BattleCharacter's own comparison. OnWaveStart
 * loads and sorts the list. UpdateTurnIndex then advances activeCharacterIndex past dead
 * characters and reports when a new round begins, and StartNextTurn makes the character at that
 * index active. Each turn start broadcasts the whole order through a static event and moves the
 * turn marker. AddCharacter and RemoveCharacter adjust the index, so it keeps pointing at the same
 * character.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Core;

public class CharTurnManager : MonoBehaviour
{
    public delegate void charTurnUpdate(List<TurnOrderData> data);
    /// <summary>
    /// Static, so subscribers are shared across instances. Dead characters are included in the list
    /// it receives.
    /// </summary>
    public static event charTurnUpdate onCharTurnUpdate;

    [System.NonSerialized]
    public BattleCharacter activeCharacter;
    public CharIndicatorManager indicatorManager;

    [System.NonSerialized]
    public List<BattleCharacter> sortedCharacters = new List<BattleCharacter>();
    [System.NonSerialized]
    public int activeCharacterIndex = -1;
    [System.NonSerialized]
    public int currentRound = -1;

    /// <summary>
    /// Set when the active character itself is removed. The next advance then checks the slot it
    /// vacated, since the following character has moved into it.
    /// </summary>
    private bool activeRemoved = false;

    /// <summary>
    /// Walks forward from the active slot, wrapping around, to the first living character other
    /// than the active one. With no other living character, it returns activeCharacter.
    /// </summary>
    public BattleCharacter nextCharacter
    {
        get
        {
            if (sortedCharacters == null)
            {
                return activeCharacter;
            }

            for (int i = 1; i < sortedCharacters.Count; ++i)
            {
                int index = (activeCharacterIndex + i) % sortedCharacters.Count;
                if (!sortedCharacters[index].character.isDead)
                {
                    return sortedCharacters[index];
                }
            }

            return activeCharacter;
        }
    }

    public void CleanUp()
    {
        activeCharacter = null;
        sortedCharacters.Clear();
        indicatorManager.CleanUp();
    }

    /// <summary>
    /// Sort uses BattleCharacter's own comparison. An empty list throws when element 0 is read.
    /// </summary>
    public void OnWaveStart(List<BattleCharacter> characters)
    {
        sortedCharacters = new List<BattleCharacter>(characters);
        sortedCharacters.Sort();
        activeCharacterIndex = -1;
        activeRemoved = false;
        activeCharacter = sortedCharacters[0];
    }

    /// <summary>
    /// With 4 characters, index 3 and slot 0 alive, i = 1 reaches slot 0, so the index becomes 0.
    /// Because 3 + 1 is at least 4, a new round starts. From index -1 the first living slot is
    /// taken, and that also counts as a new round.
    /// </summary>
    public bool UpdateTurnIndex()
    {
        int turnsToSkip = -1;
        for (int i = activeRemoved ? 0 : 1; i < sortedCharacters.Count; ++i)
        {
            int index = (activeCharacterIndex + i) % sortedCharacters.Count;
            if (!sortedCharacters[index].character.isDead)
            {
                turnsToSkip = i;
                break;
            }
        }

        activeRemoved = false;

        // Reached when every character is dead. The battle ends as a loss and the index is left
        // unchanged.
        if (turnsToSkip < 0)
        {
            Debug.LogError("CharTurnManager.UpdateTurnIndex: Trying to start a new turn when there are no living characters.");
            BattleManager.Instance().EndBattle(false);
            return false;
        }

        int oldIndex = activeCharacterIndex;
        activeCharacterIndex = (activeCharacterIndex + turnsToSkip) % sortedCharacters.Count;
        
        bool newRound = oldIndex < 0 || oldIndex + turnsToSkip >= sortedCharacters.Count;

        if (newRound)
        {
            currentRound++;
        }
        return newRound;
    }

    /// <summary>
    /// Uses the current activeCharacter without reading the index, so it fits the first turn set by
    /// OnWaveStart.
    /// </summary>
    public void StartTurn()
    {
        var data = SortedTurnOrder();

        //Notify subscribers that the turn has changed
        if (onCharTurnUpdate != null)
        {
            onCharTurnUpdate(data);            
        }
        indicatorManager.addIndicator(activeCharacter);
    }

    /// <summary>
    /// Reads activeCharacterIndex, so UpdateTurnIndex must run first. Subscribers are notified
    /// before activeCharacter changes.
    /// </summary>
    public void StartNextTurn()
    {
        var data = SortedTurnOrder();
        
        //Notify subscribers that the turn has changed
        if (onCharTurnUpdate != null)
        {
            onCharTurnUpdate(data);
        }
        activeCharacter = sortedCharacters[activeCharacterIndex];
        indicatorManager.addIndicator(activeCharacter);

        var rdata = new StringBuilder();
        rdata.Append("Active character: " + activeCharacter.character.id + "\n");
        rdata.Append("Turn order: \n");

        foreach (var x in sortedCharacters)
        {
            rdata.Append(x.character.id + " " + (x.character.isDead ? "(Dead)" : string.Empty) + (x.character.IsRenderedInactive() ? "(Stunned)" : string.Empty) + "\n");
        }

        Debug.Log(rdata.ToString());
    }

    private List<TurnOrderData> SortedTurnOrder()
    {
        List<TurnOrderData> data = new List<TurnOrderData>();
        for (int i = 0; i < sortedCharacters.Count; ++i)
        {
            data.Add(new TurnOrderData(sortedCharacters[i]));
        }
        return data;
    }

    // Note: This ignores changes to speed in turn order sort.
    public void AddCharacter(BattleCharacter character)
    {
        // The new character goes before the first entry that compares greater, which puts it after
        // any equals. Inserting at or before the active slot shifts the index up, so the same
        // character stays active.
        int index = sortedCharacters.Count;
        for(int i = 0; i < sortedCharacters.Count; ++i)
        {
            if(sortedCharacters[i].CompareTo(character) > 0)
            {
                index = i;
                break;
            }
        }

        sortedCharacters.Insert(index, character);
        if(index <= activeCharacterIndex)
        {
            activeCharacterIndex++;
        }
    }

    /// <summary>
    /// Matching is by Unity instance ID. Removing before the active slot shifts the index down.
    /// Removing the active slot leaves the index where it is and sets activeRemoved instead.
    /// </summary>
    public void RemoveCharacter(BattleCharacter character)
    {
        for(int i = 0; i < sortedCharacters.Count; ++i)
        {
            if(sortedCharacters[i].GetInstanceID() == character.GetInstanceID())
            {
                if(i < activeCharacterIndex)
                {
                    activeCharacterIndex--;
                }
                else if(i == activeCharacterIndex)
                {
                    activeRemoved = true;
                }
                sortedCharacters.RemoveAt(i);
                break;
            }
        }
    }
}
