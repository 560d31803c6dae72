/*
 * Popup that shows a character's skill in detail and lets the user spend coins and gems to unlock
 * or upgrade it, building on the skill list item it extends. OpenPopup fills the base item through
 * Setup, then picks the labels for a maxed, unlocked or locked skill. ButtonUpgradeSkill checks
 * gems and coins, sends the upgrade request and plays the upgrade animation at once. The reply
 * callback updates gem progress and raises onHeroSkillLeveled. ShowUpgradedValues reopens the
 * popup at the next awaken level of the skill. Currency updates recompute upgrade availability
 * while the popup is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class SkillInfoPopup : listItem_Skill
{
	/// <summary>
	/// Raised with a count of 1 and the upgraded character once the server answers an upgrade
	/// request.
	/// </summary>
	public delegate void heroSkillLeveled(int count, Character character);
    public static event heroSkillLeveled onHeroSkillLeveled;

    public Text m_DescriptionText;
    public Text m_CooldownText;
    public Text m_NextLevelText;
    public Text m_GemInstructionText;
	public Text m_CostText;
    public Text m_RequiredLevelText;
    public Image m_CostIcon;
    public GameObject m_FirstLevelLabel;
    public GameObject m_NextLevelLabel;
    public GameObject m_MaxLevelLabel;
    public GameObject m_RequiredLevelPanel;
	public UIAnimationSequence m_UnlockAnimationSequence;
	public UIAnimationSequence m_UpgradeAnimationSequence;
	public bool tutSkillIsUpgraded;

	/// <summary>
	/// Kept out of serialization so it starts false. It is set while the upgrade animation plays
	/// and cleared when the popup reopens.
	/// </summary>
	[System.NonSerialized]
	public bool m_PlayingUpgradeSequence = false;

	public ContextualTooltip m_ContextualTooltip;
	public submenu_PetInfo m_PetInfoReference;

    /// <summary>
    /// Blocks a second upgrade request. It is set when a request is sent and cleared in
    /// ShowUpgradedValues, not in the reply handler.
    /// </summary>
    private bool m_waitingForServer = false;

	public Spine.Unity.SkeletonGraphic m_UpgradeButtonFX;
	public Spine.Unity.SkeletonGraphic m_UpgradeOutroFX;

    public void OpenPopup(Character character, Skill skill)
	{
		m_PlayingUpgradeSequence = false;

		// Hides whichever pet info panel is found in the scene, if any, before the popup zooms in
		// and the village hero model is hidden.
		submenu_PetInfo petInfoOpen = FindObjectOfType<submenu_PetInfo>();

		if (petInfoOpen != null)
		{
			petInfoOpen.HidePanel ();
		} 

		ZoopAnimation.StartZoop(gameObject, true);
		VillageManager.Instance.m_HeroModelAnchor.gameObject.SetActive(false);
		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.SELECT_GENERIC);
        // The base Setup runs before the maxed and unlocked checks below, which read base-class
        // state.
        Setup(character, skill);
      
        m_DescriptionText.text = skill.localizedDescription;
		LocUtil.LocalizeAndAssignText(m_CooldownText, "TXT_SCRIPTS_Skills_CooldownTurns", skill.cooldown);

		m_ContextualTooltip.Setup (skill);
		m_UpgradeButtonFX.gameObject.SetActive (CanAffordGems ());

		m_UpgradeOutroFX.gameObject.SetActive (false);
		// Rewinds the outro while it is hidden; this is skipped when its Spine animation state is
		// null.
		if (m_UpgradeOutroFX.AnimationState != null)
		{
			m_UpgradeOutroFX.AnimationState.SetAnimation (0, "Outro_Button_FX", false);
		}


        // There are three states. Maxed hides the button and upgrade texts and shows the max
        // label. Unlocked shows the next level's upgrade description. Locked shows the first-level
        // label.
        if (m_SkillMaxed)
        {
            m_Button.gameObject.SetActive(false);
            m_NextLevelText.gameObject.SetActive(false);
            m_FirstLevelLabel.SetActive(false);
            m_NextLevelLabel.SetActive(false);
            m_MaxLevelLabel.SetActive(true);
            m_GemInstructionText.gameObject.SetActive(false);
        }
        else if (m_SkillUnlocked)
        {                    
            m_NextLevelText.text = m_AwakenedSkill.localizedUpgradeDescription;
            m_NextLevelText.gameObject.SetActive(true);
            m_FirstLevelLabel.SetActive(false);
            m_NextLevelLabel.SetActive(true);
            m_MaxLevelLabel.SetActive(false);
            m_GemInstructionText.gameObject.SetActive(true);
        }
        else
        {
            m_NextLevelText.gameObject.SetActive(false);
            m_FirstLevelLabel.SetActive(true);
            m_NextLevelLabel.SetActive(false);
            m_MaxLevelLabel.SetActive(false);
            m_GemInstructionText.gameObject.SetActive(true);
        }

        // The gem instruction and cost are written only when a gem requirement exists; otherwise
        // they keep their earlier text.
        if (m_GemItemRequirement != null)
		{
			LocUtil.LocalizeAndAssignText(m_GemInstructionText, "TXT_SCRIPTS_Skills_Collect", m_GemItemRequirement.localizedDisplayName);
			m_CostText.text = GameUtil.FormatNumber(m_CoinQuantityRequirement);
        }
    }

	public void ShowUpgradedValues()
	{
		if (m_Character == null)
		{
			return;
		}
		System.Collections.Generic.List<GSSkill> skillList = m_Character.rawSkills [m_Skill.skillID];
		// sort skills
		skillList.Sort((GSSkill x, GSSkill y) => x.awakenLevel.CompareTo (y.awakenLevel));
		GSSkill GSAwakenSkill = skillList.Find (x => x.awakenLevel > m_Skill.awakenLevel);
		if (GSAwakenSkill == null || m_SkillUnlocked==false) {
			GSAwakenSkill = skillList [0];
		}
		Skill awakenSkill = Skill.FromStaticSkill (GSAwakenSkill, m_Character);
		// Reopens the popup at the chosen level, then clears the request guard so another upgrade
		// can be sent.
		OpenPopup(m_Character, awakenSkill);

		m_waitingForServer = false;
	}

	/// <summary>
	/// Marks a locked skill unlocked and plays the unlock sequence, or plays the upgrade sequence
	/// for an unlocked skill. Then it swaps the glowing button effect for its outro.
	/// </summary>
	public void PlayUpgradeSequence()
	{
		m_PlayingUpgradeSequence = true;
		Singleton<AudioManager>.Instance.PlaySoundAndForget ("ui_skill_upgrade");
		if (m_SkillUnlocked)
		{
			m_UpgradeAnimationSequence.Play();
		}
		else
		{
			SetSkillUnlocked(true);
			m_UnlockAnimationSequence.Play();
		}
		// hide button & upgrade text, and show outro in button
		m_UpgradeButtonFX.gameObject.SetActive (false);
		m_UpgradeOutroFX.gameObject.SetActive(true);
		m_UpgradeOutroFX.AnimationState.SetAnimation (0, "Outro_Button_FX", false);
	}

	public void ButtonClosePopup()
	{
		// The back sound plays only when the popup is active; the close zoom runs either way.
		if (isActiveAndEnabled)
		{
			Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.BACK);
		}
		ZoopAnimation.StartZoop(gameObject,false);

		if(!m_PetInfoReference.gameObject.activeSelf)
		{
			//Only show hero model when we exit the entire hero menu
			VillageManager.Instance.m_HeroModelAnchor.gameObject.SetActive(true);
		}
	}

    /// <summary>
    /// True only when the user has the coin cost and at least the required number of the gem item;
    /// a missing gem entry counts as zero.
    /// </summary>
    bool CanUpgrade()
    {
        //Check if we can afford the price
        if (!BlitzHelper.currentUser.UserHasResources(LocalUser.UserResoureType.coins, m_CoinQuantityRequirement, true))
            return false;

        //Check if we have the required number of gems 
		if (!BlitzHelper.currentUser.items.ContainsKey(m_GemItemRequirement.ID) || BlitzHelper.currentUser.items[m_GemItemRequirement.ID] < m_GemQuantityRequirement)
            return false;

        return true;
    }

    public void ButtonUpgradeSkill()
    {
		Singleton<AudioManager>.Instance.PlayButtonSound (AudioManager.ButtonType.GENERIC);
		tutSkillIsUpgraded = true;

		// A gem shortage shows a tooltip with the shortfall, required minus owned. Owning 3 of 10
		// shows 7; owning none shows the full 10.
		if (!BlitzHelper.currentUser.items.ContainsKey(m_GemItemRequirement.ID) ||
			BlitzHelper.currentUser.items [m_GemItemRequirement.ID] < m_GemQuantityRequirement)
		{
			GSTooltip msgTooltip = new GSTooltip ();
			if (BlitzHelper.currentUser.items.ContainsKey (m_GemItemRequirement.ID)) {
				msgTooltip.localizedHeaderText = LocUtil.Localize ("Data_GSTooltip_headerText_NeedGems",
					(BlitzHelper.currentUser.items [m_GemItemRequirement.ID] - m_GemQuantityRequirement) * -1).ToUpper();
			} else {
				msgTooltip.localizedHeaderText = LocUtil.Localize ("Data_GSTooltip_headerText_NeedGems", 
					m_GemQuantityRequirement).ToUpper();
			}
			msgTooltip.localizedInfoText = I2.Loc.ScriptLocalization.Data_GSTooltip_infoText_NeedGems;
			msgTooltip.image = m_GemItemRequirement.img;
			Tooltip.Get().OpenTooltip(msgTooltip);
			return;
		}

		// A coin shortage returns here without a tooltip.
		if (!BlitzHelper.currentUser.UserHasResources (LocalUser.UserResoureType.coins, m_CoinQuantityRequirement, true)) 
		{
			return;
		}

		// Checked after the resource checks, so a press while a request is pending still shows the
		// gem tooltip when gems are short.
		if (m_waitingForServer)
			return;

		// Captured in a local so the reply reports the character the request was sent for, even if
		// the popup is later set up for another one.
		Character character = m_Character;
		m_waitingForServer = true;
		ServerManager.Instance.SendMSG_UpgradeSkill (character.unitID, m_NextSkillUpgrade.id, delegate(ServerObjects.ServerObj_Response response) {
			OnSkillUpgraded (response, character);
		});
		// The animation starts as soon as the request is sent, before any reply; OnSkillUpgraded
		// runs on the reply whatever it contains.
		PlayUpgradeSequence ();
    }

    /// <summary>
    /// Resets the name and level texts to white and switches between the unlock and upgrade labels.
    /// </summary>
    protected override void SetSkillUnlocked(bool unlocked)
    {
        base.SetSkillUnlocked(unlocked);
		UITintable.SetBaseColor(m_NameText, Color.white);
		UITintable.SetBaseColor(m_LevelLabel, Color.white);
        UITintable.SetBaseColor(m_LevelText, Color.white);
        m_UnlockLabel.SetActive(!unlocked);
        m_UpgradeLabel.SetActive(unlocked);
    }

    /// <summary>
    /// When available, it tints the cost by coin affordability and the gem bar by the gem item's
    /// affinity, and desaturates the button if gems are short. When unavailable and not maxed, it
    /// shows the required skill level instead.
    /// </summary>
    protected override void SetUpgradeAvailable(bool available)
    {
        m_IsAvailable = available;
		m_GemProgress.SetActive (available);
        m_RequiredLevelPanel.SetActive(!available && !m_SkillMaxed);
        m_Button.gameObject.SetActive(available);
        if (m_IsAvailable)
        {
			UITintable.SetBaseColor(m_CostText, CanAffordCoins () ? Color.white : ColorConstants.outOfResources);
			Color affinityColor = ColorConstants.GetAffinityColor ((DB.ClassDB.Affinity)m_GemItemRequirement.property);
            UITintable.SetBaseColor(m_GemProgressBar, affinityColor);
            m_Button.interactable = m_IsAvailable;
            UIDesaturater.SetDesaturated(m_Button.gameObject, !m_IsAvailable || !CanAffordGems());
			m_UpgradeButtonFX.gameObject.SetActive (CanAffordGems ());
        }
		else if (!m_SkillMaxed)
        {
            LocUtil.LocalizeAndAssignText(m_RequiredLevelText, "TXT_SCRIPTS_Skills_UpgradeRequires", 
                m_RequiredSkill.localizedDisplayName.ToUpper(), m_RequiredSkillLevel, m_RequiredSkillLevelCount);
        }
    }

   
	void OnSkillUpgraded(ServerObjects.ServerObj_Response response, Character character)
    {
        UpdateGemProgress();
		if (SkillInfoPopup.onHeroSkillLeveled != null) {
			SkillInfoPopup.onHeroSkillLeveled (1, character);
		}
    }

    /// <summary>
    /// Rerun on every currency change while enabled, so the cost tint and button state follow the
    /// balance.
    /// </summary>
    void OnCurrencyUpdated(long crownChange, long coinChange, string source)
    {
        SetUpgradeAvailable(CanAffordUpgrade());
    }

    void OnEnable()
    {
        CurrencyManager.OnCurrencyUpdate += OnCurrencyUpdated;
    }

    void OnDisable()
    {
        CurrencyManager.OnCurrencyUpdate -= OnCurrencyUpdated;
    }
}
