/*
 * Shows the result card for one summoned hero and handles closing it. Setup fills the card from
 * the character, lays out its skills and, for a duplicate, shows the hero-piece count and rank bar
 * at the pre-summon value. PerformHeroPieceIncrease then counts up by one per call. SetMenuState
 * switches sections and starts the delayed new-hero banner once per Setup. CloseMenu defers to the
 * summon portal while it is still running, and otherwise may show a rating prompt once per session
 * after a summon above VeryRare.
 */
using System.Collections;
using System.Collections.Generic;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;

public class subMenu_SummonResult : SubMenu, IGameMenu
{
    [SerializeField] private Text m_TxtDescFront;
    [SerializeField] private Text m_TxtName;
    [SerializeField] private Text m_TxtBottom;
    [SerializeField] private Text m_Rarity2;
    [SerializeField] private Text txtHeroPieces;
    [SerializeField] private SpriteSwapper m_PropertyImage;
    [SerializeField] private GameObject m_DuplicateResultSection;
    [SerializeField] private GameObject m_SkillSection;
    [SerializeField] private GameObject m_HeroInfoBasicSection;
    [SerializeField] private GameObject m_NewBanner;
    [SerializeField] private Image m_RankBar;
    [SerializeField] private Image m_RarityBanner;
    [SerializeField] private GameObject m_MainBg;
    [SerializeField] private GameObject m_HeroInputBlocker;
    [SerializeField] private SummonerSkillBox[] m_SkillBoxes;
    [SerializeField] private ContextualTooltip[] m_ContextualTooltips;
    [SerializeField] private ZoopAnimation m_Zoop;

    [System.NonSerialized]
    public SummonPortalBehaviour m_SummonPortal;
    private bool summonedEpicOrBetter;
    /// <summary>
    /// Highest-rarity character above VeryRare seen so far; it is kept across Setup calls and sets
    /// the rating prompt title.
    /// </summary>
    private Character lastSummonedCharacter;

    private enum MenuState
    {
        hideAll,
        heroInfo,
        heroSkills,
        heroDuplicate
    }

    private string rateTitle = string.Empty;
    private bool m_isClosable;
    private bool m_activated;
    private bool m_newHero;
    private bool m_doHeroAnim;
    /// <summary>
    /// Portal summon duration plus an extra delay, set in Setup: 1.6 seconds for a duplicate, 0.8
    /// for a new hero.
    /// </summary>
    private float m_Duration;

    private int m_OldPieceCount;
    /// <summary>
    /// Token count after the summon, read from the user's items; m_OldPieceCount is this minus the
    /// pieces just granted.
    /// </summary>
    private int m_NewPieceCount = -1;
    private GSCharacterRankUp m_RankupCraftReq;

    private SkeletonAnimation newHeroAnimation;
    private SkeletonAnimation newHeroTextAnimation;
    public GameObject m_NewHeroTextObject;
    public GameObject m_NewHeroTextAnimationParent;
    /// <summary>
    /// After three seconds, shows the new-hero banner and text and plays both Spine animations; the
    /// banner plays at half speed.
    /// </summary>
    private IEnumerator NewHeroTextAnimation()
    {
        yield return new WaitForSeconds(3f);
        m_NewBanner.SetActive(true);
        m_NewHeroTextObject.SetActive(true);
        newHeroTextAnimation.state.SetAnimation(0, "animation", false).timeScale = 1f;
        newHeroAnimation.state.SetAnimation(0, "animation", false).timeScale = 0.5f;
        yield return null;
    }

    /// <summary>
    /// Hides the three sections first, so each state only turns on what it needs, and hideAll
    /// leaves everything hidden.
    /// </summary>
    private void SetMenuState(MenuState ms)
    {
        m_DuplicateResultSection.SetActive(false);
        m_HeroInfoBasicSection.SetActive(false);
        m_SkillSection.SetActive(false);
        // The banner coroutine runs only once per Setup; m_doHeroAnim blocks restarts when the
        // state changes again, such as when skills are toggled.
        if (m_newHero && !m_doHeroAnim)
        {
            m_NewBanner.SetActive(false);
            m_NewHeroTextObject.SetActive(false);
            StartCoroutine(NewHeroTextAnimation());
            m_doHeroAnim = true;
        }
        else if (!m_newHero)
        {
            m_doHeroAnim = false;
        }

        switch (ms)
        {
            case MenuState.heroInfo:
                m_HeroInfoBasicSection.SetActive(true);
                m_HeroInputBlocker.SetActive(false);
                break;
            case MenuState.heroDuplicate:
                m_HeroInfoBasicSection.SetActive(true);
                m_DuplicateResultSection.SetActive(true);
                m_HeroInputBlocker.SetActive(false);
                break;
            case MenuState.heroSkills:
                // Only the skill section is animated in; the other sections and the input blocker
                // keep their current active state.
                ZoopAnimation.StartZoop(m_SkillSection.gameObject, true);
                break;
        }
    }

    public void Setup(Character c, bool duplicate, int heroPieceQuantity)
    {
        m_NewBanner.SetActive(false);
        m_NewHeroTextObject.SetActive(false);
        m_doHeroAnim = false;
        // These must be fetched before SetMenuState runs, because the banner coroutine it starts
        // uses them.
        newHeroAnimation = m_NewBanner.GetComponent<SkeletonAnimation>();
        newHeroTextAnimation = m_NewHeroTextAnimationParent.GetComponent<SkeletonAnimation>();
        m_RankBar.fillAmount = 0;
        // The object must be active before SetMenuState, because Unity cannot start a coroutine on
        // an inactive object.
        gameObject.SetActive(true);

        // Set before the hideAll call so the new-hero banner coroutine is started by it.
        m_newHero = !duplicate;
        SetMenuState(MenuState.hideAll);
        m_MainBg.SetActive(false);

        m_activated = true;

        // Only rarities above VeryRare arm the rating prompt; the title names the highest such
        // rarity in the batch.
        if (c.rarity > GSRarity.VeryRare)
        {
            if (lastSummonedCharacter == null)
            {
                lastSummonedCharacter = c;
            }
            else if (lastSummonedCharacter != null)
            {
                if (c.rarity > lastSummonedCharacter.rarity)
                {
                    lastSummonedCharacter = c;
                }
            }
            
            rateTitle = lastSummonedCharacter.localizedRarityName.ToUpper() + " " + I2.Loc.ScriptLocalization.TXT_SCRIPTS_Summoner_Summon.ToUpper();
            summonedEpicOrBetter = true;
        }
        m_Rarity2.text = c.localizedRarityName.ToUpper();
        m_RarityBanner.color = c.rarityColor;

        m_PropertyImage.SetSprite(GSCharacter.ByClassID(c.classID).affinityImage);
        m_TxtName.text =  c.localizedDisplayName.ToUpper();
        m_TxtBottom.text =  c.localizedName.ToUpper();
        m_TxtDescFront.text = c.localizedStory;
        
        // Moves the affinity icon further left as the displayed name gets longer, for example a
        // 4-character name gives -127 and a 9-character name gives -272.
        float xval = -205;
        if (m_TxtName.text.Length <= 4)
        {
            xval = -127;
        }
        else if (m_TxtName.text.Length <= 6)
        {
            xval = -157;
        }
        else if (m_TxtName.text.Length <= 7)
        {
            xval = -184.7f;
        }
        else if (m_TxtName.text.Length <= 8)
        {
            xval = -212;
        }
        else
        {             
            xval = -272;
        }

        m_PropertyImage.GetComponent<RectTransform>().anchoredPosition = new Vector3(xval, m_PropertyImage.GetComponent<RectTransform>().anchoredPosition.y);
        SetupSkillsDisplay(c);

        if (duplicate)
        {
            m_Duration = m_SummonPortal.m_SummonDuration + 1.6f;
            m_TxtDescFront.text = string.Empty;

            SetMenuState(MenuState.heroDuplicate);
            m_RankupCraftReq = GSCharacterRankUp.GetRankUpCosts(c);
            // The piece display is only filled when rank-up costs exist and the user already holds
            // the token item.
            if (m_RankupCraftReq != null && BlitzHelper.currentUser.items.ContainsKey(c.tokenItemID))
            {
                m_NewPieceCount = BlitzHelper.currentUser.items[c.tokenItemID];
                // For example, holding 25 tokens after receiving 5 with 40 required shows "20 /
                // 40" and a half-filled bar.
                m_OldPieceCount = m_NewPieceCount - heroPieceQuantity;
                txtHeroPieces.text = m_OldPieceCount + " / " + m_RankupCraftReq.tokenQuantity;

                float newPct = m_OldPieceCount / ((float) m_RankupCraftReq.tokenQuantity);
                SetRankBarFill(Mathf.Clamp(newPct, 0, 1));
            }
        }
        else
        {
            m_Duration = m_SummonPortal.m_SummonDuration + 0.8f;
            SetMenuState(MenuState.heroInfo);
        }
    }

    /// <summary>
    /// Increments the shown count by one, such as 20 to 21 of 40 for a fill of 0.525.
    /// Max(requiredTokens, 1) keeps the division defined when no rank-up cost was found.
    /// </summary>
    public void PerformHeroPieceIncrease()
    {
        int requiredTokens = m_RankupCraftReq == null ? 0 : m_RankupCraftReq.tokenQuantity;
        AudioManager.Instance.PlaySoundAndForget("ui_hero_token_collect");
        m_OldPieceCount++;
        txtHeroPieces.text = m_OldPieceCount + " / " + requiredTokens;

        float newPct = m_OldPieceCount / ((float) Mathf.Max(requiredTokens, 1));
        SetRankBarFill(Mathf.Clamp(newPct, 0, 1));
    }

    /// <summary>
    /// Hides every skill box, then fills one box per skill category, using the highest entry the
    /// character's awakened level has reached, or the first entry if none has been reached.
    /// </summary>
    private void SetupSkillsDisplay(Character c)
    {
        int i = 0;
        for (int index = i; index < m_SkillBoxes.Length; ++index)
            m_SkillBoxes[index].gameObject.SetActive(false);
        foreach (var category in c.rawSkills.Values)
        {
            // i counts only filled boxes, so categories skipped below do not use up a slot.
            if (i >= m_SkillBoxes.Length)
                break;

            if (i >= 3)     // Only display the first 3 skills.
                continue;
            
            // Sorting changes the character's own category list in place, which FindLast relies
            // on.
            category.Sort((x, y) => x.awakenLevel.CompareTo(y.awakenLevel));
            var skill = category.FindLast((x) => x.awakenLevel <= c.awakenedLevel);
            if (skill == null)
                skill = category[0];
            // Skills whose chosen entry has an awaken level above 1 are not shown.
            if (skill.awakenLevel > 1)
                continue;    

            Skill charSkill = Skill.FromStaticSkill(skill, c, -1);

            m_SkillBoxes[i].gameObject.SetActive(true);
            m_SkillBoxes[i].Setup(charSkill);
            m_ContextualTooltips[i].Setup(charSkill);

            ++i;
        }
    }

    public override void CloseMenu()
    {
        // While the summon sequence is still running, closing skips it instead of closing the
        // menu.
        if (m_SummonPortal.IsSummoning())
        {
            m_SummonPortal.SkipSequence(false);
            return;
        }
        if (IntroTutorialManager.isTutorial && IntroTutorialManager.checkpointsCleared < 5)
        {
            Debug.LogWarning("CloseMenu is tutorial blocked!");
            return;
        }

        AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        menu_HeroSummoner summonerMenu = GetComponentInParent<menu_HeroSummoner>();
        summonerMenu.ResultMenuClosed();
        m_SummonPortal.HideModels();
        
        // The session flag is set even when Rating.CanRate is false, so each session checks for
        // the prompt at most once.
        if (!VillageManager.Instance.hasSeenRateUsThisSession &&
            this.summonedEpicOrBetter)
        {
            VillageManager.Instance.hasSeenRateUsThisSession = true;
            
            if (Rating.CanRate())
            {
                PaperPlaneTools.RateBox.Instance.Show(rateTitle, I2.Loc.ScriptLocalization.TXT_SCRIPTS_RateBox_LikeDarkMoon, I2.Loc.ScriptLocalization.TXT_SCRIPTS_RateBox_RateUs, I2.Loc.ScriptLocalization.TXT_SCRIPTS_RateBox_NotNow);
                Rating.Rate();
            }
            this.summonedEpicOrBetter = false;
        }
        
        base.CloseMenu();
    }

    public void Button_OpenSkills()
    {
        const MenuState returnState = MenuState.heroDuplicate;
        // Toggles the skill section; closing it returns a new hero to the info view and a
        // duplicate to the duplicate view.
        if (!(m_SkillSection.activeInHierarchy))
            SetMenuState(MenuState.heroSkills);
        else
        {
            if (m_newHero)
            {
                SetMenuState(MenuState.heroInfo);
                return;
            }
            SetMenuState(returnState);
        }
    }

    private void SetRankBarFill(float pct)
    {
        m_RankBar.fillAmount = pct;
    }

    public void Show()
    {
        ZoopAnimation.StartZoop(m_Zoop.gameObject, true);
    }

    public void ChangeTopConfig()
    {
        if (VillageManager.Instance != null)
        {
        }
    }
}
