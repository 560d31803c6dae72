/*
 * Shows the PVP battle result screen: it fills player and opponent panels plus up to three reward
 * slots, then plays victory or defeat spawn animations. There are two entry points, one for a
 * normal battle and one for a tournament battle. Each first computes trophy and rank values and
 * may claim reward slots, then hands off to a shared routine. That routine sets the starting
 * texts, claims slots for battle-end items and picks the animation variant by how many slots were
 * claimed. An animation event later calls UpdateValuesEvent to swap in the new values, and the
 * Okay button plays the matching despawn animation.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using I2.Loc;
using BI = Core.BundleInfo;
using ST = Core.Str;
using AM = Core.AssetManager;
using UnityEngine.Assertions;
using Newtonsoft.Json;
using UI;
using Core;

public class RewardSequencePVP2 : MonoBehaviour
{
    private static readonly int[] BATTLE_END_ITEM_REWARDS = new int[]
    {
        500000,
        500011,
    };

    /// <summary>
    /// One reward slot's UI parts; it is a struct, so a returned copy still points at the same Text
    /// and SpriteSwapper components, and writing through the copy changes the shown slot.
    /// </summary>
    [System.Serializable]
    public struct RewardSlot
    {
        public SpriteSwapper m_RewardImage;
        public Text m_QuantityText;
        public Text m_RewardText;
    }

    public Text m_PlayerNameText;
    public Text m_PlayerGuildNameText;
    public SpriteSwapper m_PlayerTrophyIcon;
    public Text m_PlayerTrophyText;
    public Text m_PlayerTrophyChangeText;
    public Text m_PlayerRankText;
    public Text m_PlayerRankChangeText;
    public GameObject m_PlayerRankUpArrow;
    public GameObject m_PlayerRankDownArrow;

    public Text m_OpponentNameText;
    public Text m_OpponentGuildNameText;
    public SpriteSwapper m_OpponentTrophyIcon;
    public Text m_OpponentTrophyText;
    public Text m_OpponentRankLabel; // Used for spacing, local only.
    public Text m_OpponentRankText;
    public Text m_OpponentRankChangeText;
    public GameObject m_OpponentRankUpArrow;
    public GameObject m_OpponentRankDownArrow;
    public RewardSlot m_RewardSlot1 = new RewardSlot();
    public RewardSlot m_RewardSlot2 = new RewardSlot();
    public RewardSlot m_RewardSlot3 = new RewardSlot();

    /// <summary>
    /// The plain variant plays when no reward slot was claimed; variants 1 to 3 match the number of
    /// claimed slots, and the despawn sets below pair with these.
    /// </summary>
    public UIAnimationSequence m_VictorySpawnSequence;
    public UIAnimationSequence m_VictorySpawn1Sequence;
    public UIAnimationSequence m_VictorySpawn2Sequence;
    public UIAnimationSequence m_VictorySpawn3Sequence;

    public UIAnimationSequence m_VictoryDespawnSequence;
    public UIAnimationSequence m_VictoryDespawn1Sequence;
    public UIAnimationSequence m_VictoryDespawn2Sequence;
    public UIAnimationSequence m_VictoryDespawn3Sequence;

    public UIAnimationSequence m_DefeatSpawnSequence;
    public UIAnimationSequence m_DefeatSpawn1Sequence;
    public UIAnimationSequence m_DefeatSpawn2Sequence;
    public UIAnimationSequence m_DefeatSpawn3Sequence;

    public UIAnimationSequence m_DefeatDespawnSequence;
    public UIAnimationSequence m_DefeatDespawn1Sequence;
    public UIAnimationSequence m_DefeatDespawn2Sequence;
    public UIAnimationSequence m_DefeatDespawn3Sequence;

    public GameObject m_OkayButton;

    [Header("Events")]
    [SerializeField] private GameObject m_ProgressionEventTrackerPrefab;
    [SerializeField] private RectTransform m_ProgressionEventTrackerParent;
    /// <summary>
    /// Holds at most one tracker, created in SetupProgressionEventTracker; it stays null when the
    /// response has no pvp_kills event.
    /// </summary>
    private submenu_SummonerProgressionTracker m_ProgressionEventTracker;

    // These are local to this sequence, server will recalc it what it should be after the battle.
    private int m_PlayerTrophies;
    private int m_PlayerTrophyDelta;

    /// <summary>
    /// A lower rank number is better: a negative delta means the rank improved, and it is shown
    /// with the up arrow in green.
    /// </summary>
    private int m_PlayerRank;
    private int m_PlayerRankDelta;

    private int m_OpponentRank;
    private int m_OpponentRankDelta;

    private bool m_Victory = false;
    /// <summary>
    /// Counts calls to GetRewardSlot, so it is both the next slot to fill and the key for choosing
    /// spawn and despawn variants.
    /// </summary>
    private int m_BattleEndRewardCount = 0;

    /// <summary>
    /// Static, so it is parsed once and shared by all instances for the rest of the run.
    /// </summary>
    private static int[] m_BattleEndItems;
    /// <summary>
    /// Lazily parses the "pvp battle end items" property as a JSON array of item IDs on first
    /// access.
    /// </summary>
    private static int[] BattleEndItems
    {
        get
        {
            if (m_BattleEndItems == null)
            {
                m_BattleEndItems = JsonConvert.DeserializeObject<int[]>(GSProperties.ByIdAsString("pvp battle end items"));
            }
            return m_BattleEndItems;
        }
    }

    /// <summary>
    /// Linear search of the cached ID list; for example, if the list holds two IDs, an itemID
    /// matching the second returns true after two comparisons.
    /// </summary>
    public static bool IsBattleEndItem(int itemID)
    {
        for (int i = 0; i < BattleEndItems.Length; i++)
        {
            if (BattleEndItems[i] == itemID)
                return true;
        }
        return false;
    }
    /// <summary>
    /// Returns true as soon as one added item is not in the battle-end list; it returns false for a
    /// null or empty itemsAdded array and when every item is in the list.
    /// </summary>
    public static bool HasNonBattleEndItems(ServerObjects.ServerObj_Response respObj) {
        if (respObj.itemsAdded == null)
            return false;
        
        for (int i = 0; i < respObj.itemsAdded.Length; i++)
        {
            bool matchFound = false;
            for (int j = 0; j < BattleEndItems.Length; j++)
            {
                if (respObj.itemsAdded[i].itemID == BattleEndItems[j]) {
                    matchFound = true;
                    break;
                }
            }
            if (!matchFound) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Set by the first Okay press so that a second press leaves the screen.
    /// </summary>
    private bool m_OkayPressed;

    /// <summary>
    /// Claims the next slot in order 1, 2, 3; the fourth and later calls also return slot 3, so
    /// their values overwrite what slot 3 already shows.
    /// </summary>
    RewardSlot GetRewardSlot()
    {
        m_BattleEndRewardCount++;
        switch (m_BattleEndRewardCount) {
            case 1: return m_RewardSlot1;
            case 2: return m_RewardSlot2;
            default: return m_RewardSlot3;
        }
    }

    // Played from a battle.
    public void PlaySequence(ServerObjects.ServerObj_Response respObj, Brawl brawl, bool playerWin)
    {
        m_PlayerTrophies = BlitzHelper.currentUser.pvpTrophies;
        // The profile already holds the post-battle count, so the delta is measured against the
        // pre-battle count; for example, 1230 now and 1200 before gives +30.
        m_PlayerTrophyDelta = BlitzHelper.currentUser.pvpTrophies - BattleInitData.playerTrophies;

        // The brawl's user list supplies the post-battle rank; for example, rank 9 now and 12
        // before gives a delta of -3, an improvement.
        var playerUser = brawl.UserByID(BlitzHelper.currentUser.ID);
        if (playerUser != null) {
            m_PlayerRank = playerUser.rank;
            m_PlayerRankDelta = playerUser.rank - BattleInitData.playerBrawlRank;
        }
        else {
            m_PlayerRank = BattleInitData.playerBrawlRank;
            m_PlayerRankDelta = 0; // Bad sign, but play the sequence correctly, show that we got no rank change
        }

        // If the opponent is missing from the brawl, the pre-battle rank is kept and no change is
        // shown.
        var opponentUser = brawl.UserByID(BattleInitData.pvpOpponentData.userID);
        if (opponentUser != null) {
            m_OpponentRank = opponentUser.rank;
            m_OpponentRankDelta = opponentUser.rank - BattleInitData.opponentBrawlRank;
        }
        else
        {
            m_OpponentRank = BattleInitData.opponentBrawlRank;
            m_OpponentRankDelta = 0;
        }

        // Pushing this into other flags, since this is more of a generic reward than a traditional one.
        if (BattleManager.Instance().defeatedEnemies.Count > 0) {
            // Runs before PlaySequenceInternal, so the defeated-enemy count always takes slot 1;
            // only the quantity text is set, while the image and label keep what the slot already
            // has.
            LocUtil.AssignText(GetRewardSlot().m_QuantityText, GameUtil.FormatNumber(BattleManager.Instance().defeatedEnemies.Count));
        }

        // Normal battles use the non-tournament trophy icon on both sides.
        m_PlayerTrophyIcon.SetSprite(UI.Util.GetPVPTrophyIcon(false), false);
        m_OpponentTrophyIcon.SetSprite(UI.Util.GetPVPTrophyIcon(false), false);

        PlaySequenceInternal(respObj, playerWin);
    }

    // Played from the tournament server.
    public void PlayTournamentSequence(ServerObjects.ServerObj_Response respObj, bool playerWin)
    {
        // Presented values are set by the server in the tournament slot (respObj.tournamentEvent)
        m_PlayerTrophies = BattleInitData.playerTrophies;
        // These defaults stand if the server sent no tournament data or reported an error, so the
        // screen then shows unchanged pre-battle values and opponent rank 0.
        m_PlayerTrophyDelta = 0;
        m_PlayerRank = BattleInitData.playerBrawlRank;
        m_PlayerRankDelta = 0;

        m_OpponentRank = 0;
        m_OpponentRankDelta = 0;

        if (respObj.tournamentEvent != null && respObj.errorCode == 0)
        {
            m_PlayerTrophies = respObj.tournamentEvent.personalTrophies;
            m_PlayerTrophyDelta = respObj.tournamentEvent.personalTrophies - BattleInitData.playerTrophies;

            m_PlayerRank = respObj.tournamentEvent.personalRank;
            m_PlayerRankDelta = respObj.tournamentEvent.personalRank - BattleInitData.playerBrawlRank;

            m_OpponentRank = respObj.tournamentEvent.opponentRank;

            // Guild trophies claim a slot only when they changed, and they claim it before the
            // currency reward, so they appear first.
            if (respObj.tournamentEvent.guildTrophiesChange != 0)
            {
                RewardSlot rewardSlot = GetRewardSlot();
                LocUtil.AssignText(rewardSlot.m_QuantityText, GameUtil.FormatNumber(respObj.tournamentEvent.guildTrophiesChange));
                rewardSlot.m_RewardImage.SetSprite(UI.Util.GetPVPTrophyIcon(true), false);
                rewardSlot.m_RewardText.text = LocUtil.Localize("TXT_UI_Village_Guild");
            }
        }

        // Overrules tickets setup by the local client; only the first added currency is shown.
        if (respObj.curAdded != null && respObj.curAdded.Length > 0)
        {
            // Only the first currency entry is shown, and it takes the next free slot after any
            // guild trophy slot.
            ServerObjects.currAddedObj currencyAdded = respObj.curAdded[0];

            RewardSlot rewardSlot = GetRewardSlot();
            LocUtil.AssignText(rewardSlot.m_QuantityText, GameUtil.FormatNumber(currencyAdded.amount));
            rewardSlot.m_RewardImage.SetSprite(UI.Util.GetCurrencyIconPath(currencyAdded.currencyType), false);
        }

        // Sets the trophy icons for the tournament.
        m_PlayerTrophyIcon.SetSprite(UI.Util.GetPVPTrophyIcon(true), false);
        // Tournament battles use the tournament trophy icon on both sides.
        m_OpponentTrophyIcon.SetSprite(UI.Util.GetPVPTrophyIcon(true), false);

        PlaySequenceInternal(respObj, playerWin);
    }

    /// <summary>
    /// Must run after the callers have claimed their slots, since the animation variant below
    /// depends on the final slot count.
    /// </summary>
    private void PlaySequenceInternal(ServerObjects.ServerObj_Response respObj, bool playerWin)
    {
        gameObject.SetActive(true);

        // Ensure we align the sequence nicely to the viewport size, if in 3:4 or something else it looks sloppy otherwise.
        Core.Util.ScaleWorldCanvasToViewport(GetComponent<Canvas>(), Camera.main, true, false);

        // Stored because ButtonOkay needs it later to pick the despawn set.
        m_Victory = playerWin;

        // Left side, can never change outside of a new round.
        LocUtil.AssignText(m_PlayerNameText, BlitzHelper.currentUser.GetUsername());
        LocUtil.AssignText(m_PlayerGuildNameText, ST.EMPTY);

        // Trophies are applied to the profile instantly.
        LocUtil.AssignText(m_PlayerTrophyText, BattleInitData.playerTrophies.ToString());
        // The pre-battle trophy count is shown first and the change text stays empty until
        // UpdateValuesEvent replaces both.
        LocUtil.AssignText(m_PlayerTrophyChangeText, ST.EMPTY);

        // They will be set when the sequence starts running its events.
        LocUtil.AssignText(m_PlayerRankText, ST.EMPTY);
        LocUtil.AssignText(m_PlayerRankChangeText, ST.EMPTY);

        // Colours are set now so the text already has the right colour when UpdateValuesEvent
        // fills it; a rank delta of 0 counts as green and a trophy delta of 0 is green as well.
        m_PlayerRankChangeText.color = m_PlayerRankDelta <= 0 ? ColorConstants.pvpVictoryGreen : ColorConstants.pvpDefeatRed;
        m_PlayerTrophyChangeText.color = m_PlayerTrophyDelta >= 0 ? ColorConstants.pvpVictoryGreen : ColorConstants.pvpDefeatRed;

        m_PlayerRankUpArrow.SetActive(false);
        m_PlayerRankDownArrow.SetActive(false);

        // Right side, can never change.
        LocUtil.AssignText(m_OpponentNameText, ST.IsEmpty(BattleInitData.pvpOpponentData.username) ? 
            ScriptLocalization.TXT_SCRIPTS_Generic_UnknownUser : GameUtil.DecodeNonAsciiString(BattleInitData.pvpOpponentData.username));
        // An empty opponent username falls back to a localized unknown-user text; otherwise the
        // name is passed through DecodeNonAsciiString before display.
        LocUtil.AssignText(m_OpponentGuildNameText, ST.EMPTY);

        // Trophies will always display, even if you have surrendered... no reason to hide it.
        LocUtil.AssignText(m_OpponentTrophyText, BattleInitData.pvpOpponentData.numTrophies.ToString());

        // Set later when the sequence runs its events.
        LocUtil.AssignText(m_OpponentRankText, ST.EMPTY);

        // For the opponent, unlike the player, a delta of 0 is shown red; the delta is always 0
        // for tournament battles.
        m_OpponentRankChangeText.color = m_OpponentRankDelta < 0 ? ColorConstants.pvpVictoryGreen : ColorConstants.pvpDefeatRed;
        LocUtil.AssignText(m_OpponentRankChangeText, ST.EMPTY);

        m_OpponentRankUpArrow.SetActive(false);
        m_OpponentRankDownArrow.SetActive(false);

        // Battle end items.
        if (respObj.itemsAdded != null)
        {
            // Each added item that is in the battle-end list and found in the item DB claims one
            // slot with its quantity and image; the break stops the inner search once a match is
            // placed.
            for (int i = 0; i < respObj.itemsAdded.Length; i++)
            {
                for (int j = 0; j < BattleEndItems.Length; j++)
                {
                    if (respObj.itemsAdded[i].itemID == BattleEndItems[j])
                    {
                        GSItem item = DB.ItemDB.GetItem(respObj.itemsAdded[i].itemID);
                        if (item != null)
                        {
                            RewardSlot rewardSlot = GetRewardSlot();
                            LocUtil.AssignText(rewardSlot.m_QuantityText, GameUtil.FormatNumber(respObj.itemsAdded[i].quantity));
                            rewardSlot.m_RewardImage.SetSprite(item.img, false);
                            break;
                        }
                    }
                }
            }
        }

        // Slot count 1 to 3 picks the matching variant; a count of 0, or any count outside 1 to 3,
        // plays the plain sequence.
        if (m_Victory)
        {
            switch (m_BattleEndRewardCount) {
                case 3:
                    m_VictorySpawn3Sequence.Play();
                    break;
                case 2:
                    m_VictorySpawn2Sequence.Play();
                    break;
                case 1:
                    m_VictorySpawn1Sequence.Play();
                    break;
                default:
                    m_VictorySpawnSequence.Play();
                    break;
            }
        }
        else
        {
            switch (m_BattleEndRewardCount) {
                case 3:
                    m_DefeatSpawn3Sequence.Play();
                    break;
                case 2:
                    m_DefeatSpawn2Sequence.Play();
                    break;
                case 1:
                    m_DefeatSpawn1Sequence.Play();
                    break;
                default:
                    m_DefeatSpawnSequence.Play();
                    break;
            }
        }

        // The Okay button is shown at the same time the spawn animation starts.
        m_OkayButton.SetActive(true);

        SetupProgressionEventTracker(respObj);
    }

    /// <summary>
    /// Builds a tracker for the first event in the response whose progression type is pvp_kills,
    /// then stops; events of other types are skipped.
    /// </summary>
    private void SetupProgressionEventTracker(ServerObjects.ServerObj_Response response)
    {
        if (response.allProgressionEventProgress == null)
            return;

        foreach (KeyValuePair<string, ProgressionEventProgress> kvp in response.allProgressionEventProgress)
        {
            ProgressionEvent progressionEvent = GSSchedule.GetSchedulableByItem<ProgressionEvent>(kvp.Key);
            if (progressionEvent.progressionType != GSProgressionEvent.ProgressionType.pvp_kills)
                continue;

            // The instance is parented with worldPositionStays false and placed at the parent's
            // origin, then hidden until ShowProgressionEventTracker is called.
            GameObject progressionTrackerInstance = Instantiate(m_ProgressionEventTrackerPrefab);
            progressionTrackerInstance.transform.SetParent(m_ProgressionEventTrackerParent, false);
            progressionTrackerInstance.transform.localPosition = Vector3.zero;

            m_ProgressionEventTracker = progressionTrackerInstance.GetComponent<submenu_SummonerProgressionTracker>();
            m_ProgressionEventTracker.Initialize(progressionEvent);
            m_ProgressionEventTracker.HideImmediate();

            break;
        }
    }

    /// <summary>
    /// Does nothing when no pvp_kills tracker was created.
    /// </summary>
    public void ShowProgressionEventTracker()
    {
        if (m_ProgressionEventTracker != null)
        {
            m_ProgressionEventTracker.Show(true, submenu_SummonerProgressionTracker.DelayDuration.Immediate);
        }
    }

    /// <summary>
    /// The first press plays the despawn animation; a second press calls SequenceEndEvent right
    /// away and then plays the despawn animation again.
    /// </summary>
    public void ButtonOkay()
    {
        if (m_OkayPressed)
            SequenceEndEvent();

        m_OkayPressed = true;

        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);

        // Uses the same slot count as the spawn switch, so the despawn matches the layout that was
        // shown.
        if (m_Victory)
        {
            switch (m_BattleEndRewardCount) {
                case 3:
                    m_VictoryDespawn3Sequence.Play();
                    break;
                case 2:
                    m_VictoryDespawn2Sequence.Play();
                    break;
                case 1:
                    m_VictoryDespawn1Sequence.Play();
                    break;
                default:
                    m_VictoryDespawnSequence.Play();
                    break;
            }
        }
        else
        {
            switch (m_BattleEndRewardCount) {
                case 3:
                    m_DefeatDespawn3Sequence.Play();
                    break;
                case 2:
                    m_DefeatDespawn2Sequence.Play();
                    break;
                case 1:
                    m_DefeatDespawn1Sequence.Play();
                    break;
                default:
                    m_DefeatDespawnSequence.Play();
                    break;
            }
        }

        // Hides the tracker along with the rest of the screen if one was created.
        if (m_ProgressionEventTracker != null)
        {
            m_ProgressionEventTracker.Hide();
        }
    }

    /// <summary>
    /// Leaves the result screen by sending the player back to the village through the post-battle
    /// manager.
    /// </summary>
    public void SequenceEndEvent()
    {
        Singleton<PostBattleClearManager>.Instance.EnterVillage();
    }

    // Called by an animation sequence.
    public void UpdateValuesEvent()
    {
        // Replaces the pre-battle trophy count with the stored values; a delta of 30 shows "+30",
        // a delta of -15 shows "-15", and 0 shows "+0".
        LocUtil.AssignText(m_PlayerTrophyText, m_PlayerTrophies.ToString());
        LocUtil.AssignText(m_PlayerTrophyChangeText, m_PlayerTrophyDelta >= 0 ? "+" + m_PlayerTrophyDelta.ToString() : m_PlayerTrophyDelta.ToString());

        LocUtil.AssignText(m_PlayerRankText, m_PlayerRank.ToString());
        // The rank change is shown without a sign, and the arrows give the direction; for example,
        // a delta of -3 shows "3" with the up arrow.
        LocUtil.AssignText(m_PlayerRankChangeText, Mathf.Abs(m_PlayerRankDelta).ToString());

        // A delta of 0 leaves both arrows hidden.
        m_PlayerRankUpArrow.SetActive(m_PlayerRankDelta < 0);
        m_PlayerRankDownArrow.SetActive(m_PlayerRankDelta > 0);

        LocUtil.AssignText(m_OpponentRankText, m_OpponentRank.ToString());
    }
}
