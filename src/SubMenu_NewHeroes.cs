using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Window of the hero grid introducing the heroes that just became new or limited-time through a
/// character event; it opens once per hero status and clears the "new hero" alert.
/// </summary>
public class SubMenu_NewHeroes : SubMenu
{
    /// <summary>The alert ID of the "new hero" alert (no unit has a negative ID).</summary>
    public static readonly int s_STATICNOTIFICATIONINT = -100;

    [SerializeField] GameObject m_HeroTemplate;
    [SerializeField] Transform m_HeroList;

    List<GameObject> m_Heroes = new List<GameObject>();

    public void CheckIfMenuShouldOpen()
    {
        List<CharacterEvent> unseen = GSSchedule.GetSchedulablesForCurrentDate<CharacterEvent>()
            .Where(e => (e.CurrentState == HeroState.New || e.CurrentState == HeroState.LimitedTime) && !GSCharacterEvent.HasPlayerSeenThisStatus(e.id))
            .ToList();
        if (unseen.Count == 0)
        {
            gameObject.SetActive(false);
            return;
        }

        foreach (GameObject hero in m_Heroes)
            Destroy(hero);
        m_Heroes.Clear();
        m_HeroTemplate.SetActive(false);

        foreach (CharacterEvent e in unseen)
        {
            GSCharacter character = GSCharacter.ByID(e.CharacterID);
            GSCharacterEvent.PlayerHasSeenStatus(e.id);
            if (character == null)
                continue;
            GameObject hero = Instantiate(m_HeroTemplate, m_HeroList);
            hero.SetActive(true);
            hero.GetComponentInChildren<SpriteSwapper>().SetSprite(character.image);
            hero.GetComponentInChildren<Text>().text = character.localizedName.ToUpper();
            m_Heroes.Add(hero);
        }
        AlertManager.Unnotify(s_STATICNOTIFICATIONINT, AlertManager.AlertType.New, AlertManager.AlertCategory.Hero);
        ZoopAnimation.StartZoop(gameObject, true);
    }
}
