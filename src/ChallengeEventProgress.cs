/*
 * Serialized per-event record of which battle ids a player has completed and collected, answering
 * membership checks through lazily built hash sets.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class ChallengeEventProgress
{
    public string challengeEventID;
    public string[] battleCompleted = new string[0];
    public string[] battleCollected = new string[0];

    private HashSet<string> completedHash;
    private HashSet<string> collectedHash;

    public bool IsCompleted(string id)
    {
        // The set is built from the array on the first call only, so later changes to
        // battleCompleted aren't seen; IsCollected works the same way.
        if(completedHash == null)
            completedHash = new HashSet<string>(this.battleCompleted);
        return completedHash.Contains(id);
    }
    
    public bool IsCollected(string id)
    {
        if(collectedHash == null)
            collectedHash = new HashSet<string>(this.battleCollected);
        return collectedHash.Contains(id);
    }
}
