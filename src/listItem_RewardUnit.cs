/*
 * Builds one character row of an experience reward screen. The static Instantiate clones the
 * prefab and calls Setup, which fills in the portrait, level text, hero power and bonus banners,
 * and stores the gained XP. StartAnim uses that stored XP to play the bar's gain animation and
 * subscribes LevelUp to the bar's OnLevelUp event. Each level-up then plays a sound, shows the
 * level-up effect and recomputes the level text and power for the new level. StartAnim must come
 * after Setup, because it reads the character and XP that Setup stores.
 */
using System;
using UnityEngine;
using I2.Loc;
using UnityEngine.UI;
using Spine.Unity;
using Core;

public class listItem_RewardUnit : MonoBehaviour
{
    [SerializeField, Tooltip("The image used for the character.")]
    SimpleCharacterPortrait m_CharacterPortrait;
    [SerializeField]
    Text m_TxtLvl;
    [SerializeField]
    Text m_TxtExp;
    [SerializeField]
    Text m_HeroPower;
    [SerializeField]
    RankStars m_Stars;
    [SerializeField]
    RewardXPBar m_ExpBar;
    [SerializeField]
    RectTransform m_FXAnchor;
    [SerializeField]
    GameObject m_LevelUpFX;
    [SerializeField]
    GameObject mPrefabFXNumberCount;
    [SerializeField]
    TooltipButton m_XPLock;
    [SerializeField]
    GameObject m_BonusXPBanner;
    [SerializeField]
    GameObject m_BonusLegendaryBanner;
    [SerializeField]
    Text m_BonusXPText;
    

    Character m_Character;

    float m_ExpAnimationTimer = float.MaxValue;
    float m_ExpAnimationDuration = 1f;
    int m_CurrentUnitExp = 0;

    int m_newXp = 0;

    /// <summary>
    /// Loads the prefab from Resources on every call and clones it. xpMultiplier defaults to 0,
    /// which takes the branch in Setup that hides the bonus banners.
    /// </summary>
    public static listItem_RewardUnit Instantiate(Character c, int currXP, int newXP, float xpMultiplier = 0f)
    {
        listItem_RewardUnit item = Instantiate<listItem_RewardUnit>(Resources.Load<listItem_RewardUnit>("UI/ListItems/listItem_RewardUnit"));

        item.Setup(c, currXP, newXP, xpMultiplier);

        return item;
    }

    public void Setup(Character c, int currXP, int newXP, float xpMultiplier)
    {
        m_Character = c;
        
        m_CharacterPortrait.InitializeStaticCharacter(m_Character, string.Empty);
        // set flash color for new levelup exp gain
        SkeletonGraphic skele = mPrefabFXNumberCount.GetComponent<SkeletonGraphic>();
        // GetComponent returns null when the effect object has no SkeletonGraphic, so the colour
        // is then left unchanged.
        if (skele)
        {
            skele.color = ColorConstants.xpBarRewardGain;
        }

        // The bar is given the new XP first, so GetCurrentLevel, the level text and the power
        // below all reflect the level reached rather than the stored character level. The bar is
        // hidden once that level is 60 or more.
        m_ExpBar.ShowExp(m_Character, newXP);
        m_ExpBar.gameObject.SetActive(m_ExpBar.GetCurrentLevel() < 60);

        // This check uses the character's own level, not the bar's. A maxed character's whole row
        // becomes a button that opens the MaxHeroLevel tooltip, and the level text becomes the
        // upper-cased xplock header.
        if (m_Character.level >= m_Character.maxLevel)
        {
            Button btn = gameObject.AddComponent<Button>();
            btn.onClick.AddListener(() => { Tooltip.Get().OpenTooltip("MaxHeroLevel"); });
            gameObject.AddComponent<UIButtonBloop>();

            m_TxtLvl.text = LocUtil.Localize( "Data_GSTooltip_headerText_xplock").ToUpper();
        }
        else
        {
            // For example, bar level 12 with maxLevel 50 gives the localized LV text followed by "
            // 12 / 50".
            m_TxtLvl.text = I2.Loc.ScriptLocalization.TXT_SCRIPTS_Generic_LV + " " + m_ExpBar.GetCurrentLevel() + " / " + m_Character.maxLevel;
            
        }

        if (m_HeroPower != null)
        {
            string fancyIndicator;
            // Power is computed for the bar's level so it matches the level text. The
            // fancyIndicator output is not used.
            float power = Character.Power(m_ExpBar.GetCurrentLevel(), 
                m_Character.rarity, m_Character.awakenedLevel, m_Character.maxAwakeningLevel, 
                m_Character.rank, m_Character.multiplier, out fancyIndicator);
            float displayPower = Character.DisplayPower(power, m_Character.awakenedLevel, m_Character.maxAwakeningLevel, m_Character.activePet);
            m_HeroPower.text = Mathf.RoundToInt(displayPower).ToString();
        }

        m_newXp = newXP;

        // Only show if at x2
        if (xpMultiplier > 0f && m_Character.level != m_Character.maxLevel)
        {
            if (m_Character.rarity >= GSRarity.Legendary)
            {
                m_BonusLegendaryBanner.SetActive(true);
            }
            else
            {
                m_BonusXPBanner.SetActive(true);
            }
            m_BonusXPText.gameObject.SetActive(true);
            m_BonusXPText.text = LocUtil.Localize("TXT_UI_ExpEvent_SideQuestBanner", (object)xpMultiplier);

        }
        else
        {
            // Without a bonus, both banners and the text are hidden and the text is cleared.
            m_BonusXPBanner.SetActive(false);
            m_BonusLegendaryBanner.SetActive(false);
            m_BonusXPText.gameObject.SetActive(false);
            m_BonusXPText.text = Str.EMPTY;

        }
    }

    public void StartAnim()
    {
        m_ExpBar.ShowExpGainAnimated(m_Character, m_newXp);
        // LevelUp is driven by the bar, which passes it each level reached during the animation.
        m_ExpBar.OnLevelUp += LevelUp;
    }

    void LevelUp(int newLvl)
    {
        Singleton<AudioManager>.Instance.PlaySoundAndForget("!ui_victorypanel_character_levelup");
        m_LevelUpFX.gameObject.SetActive(true);
        
        // Reaching exactly maxLevel switches to the max-level header. Otherwise, for example,
        // newLvl 13 with maxLevel 50 shows LV text followed by " 13 / 50".
        if (newLvl == m_Character.maxLevel)
        {
            m_TxtLvl.text = LocUtil.Localize( "Data_GSTooltip_headerText_xplock").ToUpper();
        }
        else
        {
            m_TxtLvl.text = I2.Loc.ScriptLocalization.TXT_SCRIPTS_Generic_LV + " " + newLvl + " / " + m_Character.maxLevel;
           
        }

        string fancyIndicator;
        // Power is recomputed from newLvl with the character's other stats, so it climbs step by
        // step with each level-up.
        float power = Character.Power(newLvl, m_Character.rarity, m_Character.awakenedLevel, m_Character.maxAwakeningLevel, m_Character.rank, m_Character.multiplier, out fancyIndicator);
        float displayPower = Character.DisplayPower(power, m_Character.awakenedLevel, m_Character.maxAwakeningLevel, m_Character.activePet);
        m_HeroPower.text = Mathf.RoundToInt(displayPower).ToString();
    }
}
