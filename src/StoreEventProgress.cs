/*
 * Serializable record linking a schedule and an event to its available item IDs, empty by default.
 */
using UnityEngine;

//UserProgress
[System.Serializable]
public class StoreEventProgress
{
    public string scheduleID;
    public string eventID;
    public string[] availableItemIDs = new string[0];
}
