using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shown in battle after each draft dungeon battle won: the floor and battle reached and the
/// heroes left. Continuing hides it (the battle waits for that); once the battle is over it
/// returns to the village.
/// </summary>
public class menu_DraftDungeonPostBattle : MonoBehaviour
{
    [SerializeField] Text m_TxtFloor;
    [SerializeField] Text m_TxtBattle;
    [SerializeField] Text m_TxtHeroesLeft;

    public void Initialize()
    {
        DraftDungeonManager ddm = DraftDungeonManager.Instance;
        GSDraftDungeonFloor floor = ddm.GetCurrentFloor();
        if (floor != null)
            LocUtil.LocalizeAndAssignText(m_TxtFloor, floor.floorName);
        m_TxtBattle.text = (ddm.GetCurrentScore() + 1).ToString();
        m_TxtHeroesLeft.text = ddm.GetAvailableHeroCount().ToString();
        gameObject.SetActive(true);
    }

    public void ButtonContinue()
    {
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        gameObject.SetActive(false);
        if (BattleManager.IsBattleOver())
            Singleton<PostBattleClearManager>.Instance.EnterVillage();
    }

    public void ButtonLeave()
    {
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.BACK);
        gameObject.SetActive(false);
        Singleton<PostBattleClearManager>.Instance.EnterVillage();
    }
}
