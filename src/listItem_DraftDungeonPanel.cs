using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Represents a panel showing the details of a floor in the draft dungeon.
/// Shows the floor name, battles, progress, reward, etc.
/// </summary>
public class listItem_DraftDungeonPanel : MonoBehaviour
{
    public Text m_FloorTitle;
    public RectTransform m_FirstFloorTitleAnchor;
    public RectTransform m_PlayerStartAnchor;
    public RectTransform m_PlayerEndAnchor;
    public Text[] m_BattleNumbers = new Text[DraftDungeonManager.MAX_BATTLES_PER_FLOOR];
    public RectTransform[] m_PlayerPanelAnchors = new RectTransform[DraftDungeonManager.MAX_BATTLES_PER_FLOOR];
    public Image m_ProgressBarTop;
    public Image m_ProgressBarCore;
    public Image m_ProgressBarBot;
    public SpriteSwapper m_RewardIcon;
    public Image m_ClaimedIcon;
    public toolTip_DDFloorRewards m_RewardsToolTip;
    public toolTip_DDFloorEnemies m_EnemiesToolTip;
    public GameObject m_BottomBackground;

    private GSDraftDungeonFloor m_Floor;
    private ServerObjects.ServerObj_Response m_RewardsResponse;
    private int m_FloorIndex;

    /// <summary>
    /// Initializes the panel with the floor information.
    /// </summary>
    /// <param name="floor">Floor.</param>
    /// <param name="floorIndex">Floor index.</param>
    public void Initialize(GSDraftDungeonFloor floor, int floorIndex)
    {
        DraftDungeonManager ddm = DraftDungeonManager.Instance;

        m_Floor = floor;
        m_FloorIndex = floorIndex;
        // The floor name
        LocUtil.LocalizeAndAssignText(m_FloorTitle, floor.floorName);
        // Only the first floor moves its title to a separate anchor; other floors keep the prefab
        // position.
        if (floorIndex == 0)
        {
            m_FloorTitle.transform.parent.position = m_FirstFloorTitleAnchor.position;
        }

        // The battles
        for (int b = 0; b < m_BattleNumbers.Length; ++b)
        {
            // Battle numbers run on across floors: with 5 battles per floor, the first battle of
            // floor index 2 shows 11.
            m_BattleNumbers[b].text = ((floorIndex * DraftDungeonManager.MAX_BATTLES_PER_FLOOR) + b + 1).ToString();
        }

        // The progress
        // The top of the progress bar
        int playerFloorIndex = ddm.GetFloorIndex();
        int playerBattleIndex = ddm.GetBattleIndex();

        // Location of the top of the progress bar. We disable it for every floor except the first
        bool barTopActive = floorIndex == 0;
        m_ProgressBarTop.transform.parent.gameObject.SetActive(barTopActive);
        m_ProgressBarTop.gameObject.SetActive(barTopActive);

        // The last floor has no bottom bar, it shows the bottom background instead.
        bool barBotActive = floorIndex < ddm.GetFloors().Count - 1;
        m_ProgressBarBot.transform.parent.gameObject.SetActive(barBotActive);
        m_BottomBackground.SetActive(!barBotActive);

        // Floor indices are 0-based and compared with the player's current floor: lower floors are
        // full, the current one is partial and higher ones are empty.
        if (floorIndex < playerFloorIndex)
        {
            // The lower floors are finished
            m_ProgressBarBot.gameObject.SetActive((playerFloorIndex > m_FloorIndex + 1) || playerBattleIndex > 0); // Restore the lower bar, if needed.
            m_ProgressBarCore.fillAmount = 1.0f;
        }
        else if (floorIndex == playerFloorIndex)
        {
            // The current floor, partly done
            m_ProgressBarCore.fillAmount = (float)playerBattleIndex / DraftDungeonManager.MAX_BATTLES_PER_FLOOR;
            m_ProgressBarBot.gameObject.SetActive(false); // No use in applying the lower bar on the current floor.
        }
        else
        {
            // The upper floors are not reached yet
            m_ProgressBarCore.fillAmount = 0.0f;
            m_ProgressBarBot.gameObject.SetActive(false);
        }

        // Reward
        if (floorIndex < ddm.GetBestFloorIndex())
        {
            // Claimed
            m_RewardIcon.gameObject.SetActive(false);
            m_ClaimedIcon.gameObject.SetActive(true);
        }
        else
        {
            // Not claimed, show the reward
            m_RewardIcon.SetSprite(DB.PvpDB.GetSmallLeagueChest(ddm.GetPvPTier()));
            m_RewardIcon.gameObject.SetActive(true);
            m_ClaimedIcon.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Button for the rewards.
    /// </summary>
    public void ButtonReward()
    {
        // Rewards come from the manager by floor index, not from the stored floor object.
        RewardTooltip.Get().OpenTooltip(DraftDungeonManager.Instance.GetFloorItems(m_FloorIndex, true), null, "TXT_UI_QuickLoot_PossibleRewards");
    }

    /// <summary>
    /// Button for showing the enemies
    /// </summary>
    public void ButtonEnemies()
    {
        m_EnemiesToolTip.Initialize(m_FloorIndex, m_Floor);
    }
}
