/*
 * Asks the server to steal a token when the effect is queued, and shows the outcome when the
 * special plays. OnQueue chooses the message by battle mode (draft dungeon, tournament, other PvP,
 * or PvE enemy) and sets the status to waiting. StealTokenResponse turns the reply into a Status.
 * ApplySpecial then polls that status for up to two seconds of real time, spawns the steal FX on
 * the caster and plays the matching success or failure message. If OnQueue has not run, the status
 * stays None and the general failure message plays.
 */
using UnityEngine;
using I2.Loc;
using System.Collections;
using ServerObjects;

public class StealTokenEffect : Effect
{
    /// <summary>
    /// Written by the server callback and polled by ApplySpecial; a field of this enum starts as
    /// None.
    /// </summary>
    private Status status;

    public StealTokenEffect()
    {
    }

    public override void OnQueue()
    {
        base.OnQueue();

        status = Status.WaitingForServer;

        if (BattleInitData.draftDungeon)
        {
            ServerManager.Instance.SendMSG_stealTokenDraftDungeon(caster.character.unitID, applyTo.character.id, StealTokenResponse);
        }
        else if (BattleInitData.pvpID > 0)
        {
            if (BattleInitData.tournament)
            {
                // Tournament steals send the opponent's user ID and the unit the current user owns
                // with the caster's class ID.
                ServerManager.Instance.SendMSG_stealTokenTournamentEvent(BattleInitData.pvpOpponentData.userID, BlitzHelper.currentUser.GetUnitByClassID(caster.character.classID).unitID, applyTo.character.unitID, StealTokenResponse);
            }
            else
            {
                ServerManager.Instance.SendMSG_stealTokenPVP(caster.character.unitID, applyTo.character.unitID, BattleInitData.pvpID, BattleInitData.pvpOpponentData.userID, StealTokenResponse);
            }
        }
        else if (applyTo.character.battleEnemyID != null)
        {
            // A request goes out only when the carrier has a battle enemy ID; with none, the
            // status stays waiting until ApplySpecial times out.
            ServerManager.Instance.SendMSG_stealTokenPVE(caster.character.unitID, applyTo.character.battleEnemyID, BattleInitData.battleOverKey, StealTokenResponse);
        }
    }

    void StealTokenResponse(ServerObj_Response resp)
    {
        // Counts are stored from every reply, successful or not.
        BattleInitData.stealTokenCounts = resp.stealTokenCounts;
        if (resp.stealTokenResult)
        {
            status = Status.Success;
        }
        else if (resp.error != null && resp.errorCode == 1)
        {
            //limit reached
            status = Status.FailLimitReached;
        }
        else if (resp.error != null && resp.errorCode == 2)
        {
            // Error code 2 means the target's rarity cannot be stolen.
            status = Status.FailInvalidRarity;
        }
        else if (resp.error != null)
        {
            Debug.LogError("Steal token had an error: " + resp.error);
            status = Status.FailError;
        }
        else
        {
            // A reply with no success and no error counts as a failed chance roll.
            status = Status.FailChance;
        }
    }

    public override IEnumerator ApplySpecial(int hitNumber = -1)
    {
        float waitTime = 2;
        base.ApplySpecial();
        // realtimeSinceStartup is not scaled by Time.timeScale, so the two-second limit holds even
        // when the game is slowed or paused.
        float timeOut = Time.realtimeSinceStartup + waitTime;
        while (status == Status.WaitingForServer && Time.realtimeSinceStartup < timeOut)
        {
            // Waits one frame per check.
            yield return null;
        }
        // After a timeout the status is still WaitingForServer, so the default failure message
        // plays.
        if (Time.realtimeSinceStartup >= timeOut)
        {
            Debug.LogError("Steal token waiting for server response timed out!  This will be shown as a failure by chance now, but might still be rewarded at the end.");
        }
        GameObject prefab = DMBundleUtil.LoadAsset<GameObject>("Steal_Token");
        if (prefab != null)
        {
            GameObject go = GameObject.Instantiate(prefab);
            // Parented to the caster's mid marker with its local transform reset, so the FX sits
            // exactly on that point.
            go.transform.SetParent(caster.battleChar.midMarker);
            go.transform.localPosition = Vector3.zero;
            go.transform.localRotation = Quaternion.identity;
            go.transform.localScale = Vector3.one;

            StealTokenFX stealTokenScript = go.GetComponent<StealTokenFX>();
            switch (status)
            {
                case Status.Success:
                    stealTokenScript.PlaySuccess(ScriptLocalization.TXT_SCRIPTS_BattleUI_StealToken_Success, applyTo.character.image);
                    break;
                case Status.FailLimitReached:
                    stealTokenScript.PlayFailure(ScriptLocalization.TXT_SCRIPTS_BattleUI_StealToken_StealLimitReached);
                    break;
                case Status.FailInvalidRarity:
                    stealTokenScript.PlayFailure(ScriptLocalization.TXT_SCRIPTS_BattleUI_StealToken_InvalidRarity);
                    break;
                default:
                    stealTokenScript.PlayFailure(ScriptLocalization.TXT_SCRIPTS_BattleUI_StealToken_Failure);
                    break;
            }
        }
    }


    /// <summary>
    /// Appends to a skill description the time left until the next daily reset, formatted with
    /// letters for days, hours, minutes and seconds.
    /// </summary>
    public static string AlterSkillDescription(Skill skill, string description)
    {
        string text = ScriptLocalization.Data_GSSkill_description_StealTokenResetsIn;
        string time = TimeStringConverter.SecToString(DBTimeHelper.GetSecsTillNextDay(), TimeStringConverter.timeFormat.dayHourMinSec_Letters);
        description = description + "\n\n" + string.Format(text, time);
        return description;
    }

    #region inner types
    /// <summary>
    /// OnQueue sets WaitingForServer, the server reply sets one of the results, and every failure
    /// other than limit and rarity shares the general failure message.
    /// </summary>
    private enum Status
    {
        None = 0,
        WaitingForServer = 1,
        Success = 2,
        FailChance = 3,
        FailLimitReached = 4,
        FailInvalidRarity = 5,
        FailError = 6
    }
    #endregion
}
