using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One titan of the guild titan menu: marks the guild's current titan and picks this one when
/// tapped (chosen for a new guild, or switched to for an existing one).
/// </summary>
public class GodListItem : MonoBehaviour
{
    public enum State { chooseTitan, selectTitan }

    [SerializeField] int m_TitanID;
    [SerializeField] GameObject m_CurrentMarker;
    [SerializeField] Button m_Button;
    [SerializeField] GameObject m_ChooseLabel;
    [SerializeField] GameObject m_SelectLabel;

    public void Initialize(int currentSelected, State state)
    {
        bool isCurrent = m_TitanID == currentSelected;
        m_CurrentMarker.SetActive(isCurrent);
        m_ChooseLabel.SetActive(state == State.chooseTitan);
        m_SelectLabel.SetActive(state == State.selectTitan);
        m_Button.interactable = !(state == State.selectTitan && isCurrent);
    }

    public void ButtonClick()
    {
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        GetComponentInParent<menu_GuildGods>().ChooseTitanClick(m_TitanID);
    }
}
