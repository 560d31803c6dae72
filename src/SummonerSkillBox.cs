/*
 * Fills a skill panel with the skill's upper-cased localized name, its description and its image.
 */
using Core;
using UnityEngine;
using UnityEngine.UI;

public class SummonerSkillBox : MonoBehaviour {
    [SerializeField] private Text m_TxtSkillName;
    [SerializeField] private Text m_TxtSkillDesc;
    [SerializeField] private SpriteSwapper m_SkillImage;

    public void Setup(Skill aSkill) {
        m_TxtSkillName.text = aSkill.localizedDisplayName.ToUpper();
        m_TxtSkillDesc.text = aSkill.localizedDescription;
        m_SkillImage.SetSprite(aSkill.img, true);
    }
}
