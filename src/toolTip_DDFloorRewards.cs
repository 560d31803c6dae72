using UnityEngine;

/// <summary>
/// The rewards tooltip slot of a draft dungeon floor panel; the panel shows the floor's rewards
/// through RewardTooltip.
/// </summary>
public class toolTip_DDFloorRewards : MonoBehaviour
{
}
