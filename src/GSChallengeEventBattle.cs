/*
 * Static row for one battle in a challenge event, linked by challengeEventID and ordered by
 * battleIndex.
 */
using System;
using UI;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class GSChallengeEventBattle : GSStaticData<GSChallengeEventBattle>
{
    public string challengeEventID;
    public int battleIndex;
    public int floor;
    public int battleID;
    public int rewardItemID;
    public string bonusAllyID;
}
