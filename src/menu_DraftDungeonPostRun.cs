using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shown in battle when a draft dungeon run ends (lost, finished or the week closed): the score
/// reached, the best score and the rank; it leads back to the village.
/// </summary>
public class menu_DraftDungeonPostRun : MonoBehaviour
{
    [SerializeField] Text m_TxtScore;
    [SerializeField] Text m_TxtHighScore;
    [SerializeField] Text m_TxtRank;
    [SerializeField] GameObject m_CompleteBanner;
    [SerializeField] GameObject m_DefeatBanner;

    public void Initialize()
    {
        DraftDungeonManager ddm = DraftDungeonManager.Instance;
        m_TxtScore.text = ddm.GetCurrentScore().ToString();
        m_TxtHighScore.text = ddm.GetHighScore().ToString();
        m_TxtRank.text = ddm.GetCurrentRank().ToString();
        m_CompleteBanner.SetActive(ddm.IsDungeonComplete());
        m_DefeatBanner.SetActive(!ddm.IsDungeonComplete());
        gameObject.SetActive(true);
    }

    public void ButtonReturn()
    {
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        gameObject.SetActive(false);
        Singleton<PostBattleClearManager>.Instance.EnterVillage();
    }
}
