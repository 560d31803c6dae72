/*
 * Shows one skill of a character as a row with its name, its level as reached/total entries and a
 * lock look. The skill that can be awakened next also gets gem progress and upgrade or unlock
 * labels. Setup works out the lock state, then FindAwakenedSkill finds the next entry and counts
 * the level, and FindRequiredSkill finds the entry one awaken level below it. SetSkillMaxed loads
 * the coin and gem needs, and SetUpgradeAvailable picks the labels from them. Owned item counts
 * are read from BlitzHelper.currentUser during Setup.
 */
using System.Collections.Generic;
using DB;
using UnityEngine;
using UnityEngine.UI;

public class listItem_Skill : MonoBehaviour 
{
	#region Public Variables
	public Material m_DesaturateMaterial;
	public Material m_OverlayMaterial;
	public Button m_Button;
	public Text m_NameText;
    public Text m_LevelLabel;
	public Text m_LevelText;
	public Text m_GemProgressText;
	public Image m_GemProgressMask;
    public Image m_GemProgressBar;
	public Image m_LockIcon;
    public Image m_ButtonImage;
	public SpriteSwapper m_GemIcon;
	public SpriteSwapper m_SkillIcon;
	public GameObject m_GemProgress;
	public GameObject m_UpgradeIcon;
    public GameObject m_UnlockLabel;
    public GameObject m_UpgradeLabel;
    public GameObject m_UpArrow;
    public GameObject m_UnlockIcon;
    [SerializeField] 
    private GameObject m_Highlight;
	#endregion

	#region Protected and Private Variables
	[System.NonSerialized] public Skill m_Skill;
	[System.NonSerialized] public Character m_Character;

	/// <summary>
	/// The next entry of this skill to awaken; null means every entry has been reached and the
	/// skill is maxed.
	/// </summary>
	protected Skill m_AwakenedSkill;
	/// <summary>
	/// The entry one awaken level below the next one, found by FindRequiredSkill.
	/// </summary>
	protected Skill m_RequiredSkill;
	protected GSSkillUpgrade m_NextSkillUpgrade;

	/// <summary>
	/// Reached entries and total entries for this skill ID; both are -1 until Setup runs, and equal
	/// values mean the skill is at its top level.
	/// </summary>
	protected int m_SkillLevel = -1;
	protected int m_SkillLevelCount = -1;
	/// <summary>
	/// Position and size of the list in which the required skill was found.
	/// </summary>
	protected int m_RequiredSkillLevel = -1;
	protected int m_RequiredSkillLevelCount = -1;
	/// <summary>
	/// Coin and gem amounts for the next upgrade, both 0 when the upgrade data or gem item is
	/// missing.
	/// </summary>
	protected int m_CoinQuantityRequirement;
	protected int m_GemQuantityRequirement;
	
	protected GSItem m_GemItemRequirement;
	
	protected bool m_SkillMaxed;
	protected bool m_SkillUnlocked;
    /// <summary>
    /// True only for a row whose next awakening is exactly one level above the character's, as
    /// decided in Setup.
    /// </summary>
    protected bool m_IsAvailable;
	#endregion
    public bool IsAvailable { get { return this.m_IsAvailable; } }
    
   public void SetHighlightState(bool state)
    {
        m_Highlight.SetActive(state);
    }
    
    public bool TutorialCanAffordUpgrade()
    {
        // Public access to the protected check on both coins and gems.
        return this.CanAffordUpgrade();
    }
	#region Public Methods
	public void Setup( Character character, Skill skill )
	{
		m_Character = character;
		m_Skill = skill;
		// A null skill hides the row and skips the rest of the setup.
		if( m_Skill == null )
		{
			gameObject.SetActive( false );
			return;
		}
		gameObject.SetActive( true );
        // Must be set before FindAwakenedSkill, which treats a locked skill as its own next
        // awakening.
        m_SkillUnlocked                     = m_Character.awakenedLevel >= m_Skill.awakenLevel;
		FindAwakenedSkill( );
		m_SkillMaxed                        = m_AwakenedSkill == null;
        FindRequiredSkill( );
		m_NameText.text                     = m_Skill.localizedDisplayName.ToUpper( );
		m_LevelText.text                    = string.Format( "{0}/{1}", m_SkillLevel, m_SkillLevelCount );

		m_SkillIcon.SetSprite( m_Skill.img, false );
		m_GemIcon.myImg.material            = null;
		
		// Get all of the skill requirements and update the UI
		SetSkillMaxed( m_SkillMaxed );
		SetSkillUnlocked( m_SkillUnlocked );
		
		// Example: a character at awaken level 4 whose next entry needs level 5 gets an available
		// row; one needing level 7 does not. The maxed test comes first, so a null m_AwakenedSkill
		// is never read.
		SetUpgradeAvailable ( !m_SkillMaxed && m_AwakenedSkill.awakenLevel == m_Character.awakenedLevel+1 );
	}
    
	protected void UpdateGemProgress( )
    {
		if( m_GemItemRequirement != null )
        {
			m_GemProgress.SetActive( true );
            Color skillAffinity         = ColorConstants.GetAffinityColorForGems( (ClassDB.Affinity) m_GemItemRequirement.property);
            // A missing item counts as 0 owned. Example: 3 owned of 10 needed shows 3/10 and fills
            // the mask to 0.3.
            int quantity                = BlitzHelper.currentUser.items.ContainsKey(m_GemItemRequirement.ID) ? BlitzHelper.currentUser.items[m_GemItemRequirement.ID] : 0;
            m_GemProgressText.text      = string.Format("{0}/{1}", quantity, m_GemQuantityRequirement);
            m_GemProgressMask.fillAmount = (float)quantity / (float)m_GemQuantityRequirement;
            m_GemIcon.SetSprite         ( m_GemItemRequirement.img, false );
            UITintable.SetBaseColor         ( m_GemIcon.myImg, Color.white );
        }
    }
    
	protected virtual void SetSkillUnlocked( bool unlocked )
	{
        // A locked skill gets the desaturate material; an unlocked one clears it and hides the
        // lock icon.
        if( unlocked == true )
        {
			m_SkillIcon.myImg.material      = null;
            if( m_LockIcon != null )
            {
                m_LockIcon.gameObject.SetActive (false);
            }
        }
        else
        {
			m_SkillIcon.myImg.material      = m_DesaturateMaterial;
        }
	}
    
	protected virtual void SetUpgradeAvailable( bool available )
	{
        m_IsAvailable                       = available;
		// Gem progress is shown only on available rows, which overrides the activation done in
		// UpdateGemProgress.
		m_GemProgress.SetActive             ( m_IsAvailable );
		m_UnlockIcon.SetActive              (false);
        // There are three cases. At the top level all upgrade hints are hidden. A known gem need
        // on an available row shows the tinted bar and, if the gems are owned, an upgrade or
        // unlock prompt. Any other row shows only the level, or the locked text at level 0.
        if ( m_SkillLevel == m_SkillLevelCount )
        {
            m_UpgradeLabel.SetActive        (false);
            m_UnlockLabel.SetActive         (false);
            m_UpArrow.SetActive             (false);
			m_GemProgressBar.gameObject.SetActive(false);
            LocUtil.AssignText              ( m_LevelText, string.Format( "{0}/{1}", m_SkillLevel, m_SkillLevelCount ) );
            LocUtil.AssignText              ( m_LevelLabel, I2.Loc.ScriptLocalization.TXT_UI_Generic_Level );
        }
		else if( m_GemItemRequirement != null && m_IsAvailable )
		{
			m_GemProgressBar.gameObject.SetActive( true );
            m_UnlockLabel.SetActive         (false);
            LocUtil.AssignText              ( m_LevelText, string.Format( "{0}/{1}", m_SkillLevel, m_SkillLevelCount ) );
            LocUtil.AssignText              ( m_LevelLabel, I2.Loc.ScriptLocalization.TXT_UI_Generic_Level );
            Color affinityColor             = ColorConstants.GetAffinityColorForGems( (ClassDB.Affinity)m_GemItemRequirement.property);
			UITintable.SetBaseColor             ( m_GemProgressBar, affinityColor );
            if (CanAffordGems())
            {
                // Level 0 means no entry of the skill is reached yet, so the prompt reads as an
                // unlock with an empty level text.
                if (m_SkillLevel > 0)
                {
                    m_UpgradeLabel.SetActive        (true);
                    m_UpArrow.SetActive             (true);
                }
                else
                {
                    m_UnlockIcon.SetActive          (true);
                    m_UpArrow.SetActive             (false);
                    m_UpgradeLabel.SetActive        (true);
                    LocUtil.AssignText              ( m_LevelLabel, I2.Loc.ScriptLocalization.TXT_SCRIPTS_Rewards_Unlock );
                    LocUtil.AssignText              ( m_LevelText, Core.Str.EMPTY );
                }
            }
            else
            {
                m_UpgradeLabel.SetActive        (false);
                m_UpArrow.SetActive             (false);
            }
		}
        else
        {
            if (m_SkillLevel > 0)
            {
                LocUtil.AssignText              ( m_LevelText, string.Format( "{0}/{1}", m_SkillLevel, m_SkillLevelCount ) );
                LocUtil.AssignText              ( m_LevelLabel, I2.Loc.ScriptLocalization.TXT_UI_Generic_Level );
                m_UpgradeLabel.SetActive        (false);
                m_UnlockLabel.SetActive         (false);
            }
            else
            {
                LocUtil.AssignText              ( m_LevelLabel, I2.Loc.ScriptLocalization.TXT_SCRIPTS_HeroCollection_SkillLocked );
                LocUtil.AssignText              ( m_LevelText, Core.Str.EMPTY );
                m_UpgradeLabel.SetActive        (true);
                m_UnlockLabel.SetActive         (true);
            }
            m_UpArrow.SetActive                 (false);
        }

	}
	#endregion
	
	#region Private Routines
    protected bool CanAffordCoins( )
    {
        return BlitzHelper.currentUser.UserHasResources( LocalUser.UserResoureType.coins, m_CoinQuantityRequirement );
    }

    protected bool CanAffordGems( )
    {
        if( m_GemItemRequirement == null ) return false;
        // True when the user holds at least the needed gems; a missing item entry or no gem need
        // gives false.
        return BlitzHelper.currentUser.items.ContainsKey(m_GemItemRequirement.ID) ? (!(BlitzHelper.currentUser.items[m_GemItemRequirement.ID] < m_GemQuantityRequirement)) : false;
    }

	protected bool CanAffordUpgrade()
	{
		// Coins are checked as well as gems here, whereas the labels in SetUpgradeAvailable use
		// gems alone.
		return CanAffordCoins() && CanAffordGems();
	}
    
	/// <summary> Finds the skill that comes after the character's currently 
	/// acquired skill (A.K.A. The next skill to awaken.) </summary>
	private void FindAwakenedSkill()
	{
		m_AwakenedSkill = null;
		m_SkillLevel = 0;
		// The level count is the number of entries for this skill ID; a locked skill keeps level 0
		// and is its own next awakening.
		m_SkillLevelCount = m_Character.rawSkills[m_Skill.skillID].Count;

        if (!m_SkillUnlocked)
        {
            m_AwakenedSkill = m_Skill;
            return;
        }

		// Example: entries at awaken levels 0, 3 and 6 with the character at 4 count two reached
		// entries and pick the level-6 entry, shown as 2/3. With the character at 6 no entry is
		// above, so m_AwakenedSkill stays null and the skill is maxed.
		for( int i = 0; i < m_SkillLevelCount; ++i )
		{
			if( m_Character.rawSkills[ m_Skill.skillID ][i].awakenLevel > m_Character.awakenedLevel )
			{
				// Among the entries above the character's level the lowest awaken level wins, so
				// list order does not matter.
				if( m_AwakenedSkill == null
				    || m_Character.rawSkills[ m_Skill.skillID ][i].awakenLevel < m_AwakenedSkill.awakenLevel )
				{
					m_AwakenedSkill = Skill.FromStaticSkill( m_Character.rawSkills[m_Skill.skillID][i], m_Character );
				}
			}
			else
			{
				++m_SkillLevel;
			}
		}
	}
	
	/// <summary> Finds the skill that comes before the character's next awakenable skill. </summary>
	private void FindRequiredSkill()
	{
		m_RequiredSkill = null;
		m_RequiredSkillLevel = -1;
		m_RequiredSkillLevelCount = -1;
		if( m_AwakenedSkill == null ) return;

		// Scans every skill list of the character, not only this skill's. It stops at the first
		// list, in dictionary order, that holds an entry exactly one awaken level below the next
		// one.
		foreach( KeyValuePair<string, List<GSSkill>> kvp in m_Character.rawSkills )
		{
			m_RequiredSkillLevelCount = kvp.Value.Count;
			// The level starts at the list size and loses one for each entry above the target, so
			// it ends as the count of entries at or below it. Example: target 5 with entries at 0,
			// 3, 5 and 8 gives 3.
			m_RequiredSkillLevel = m_RequiredSkillLevelCount;
			for( int i = 0; i < m_RequiredSkillLevelCount; ++i )
			{
				if( kvp.Value[i].awakenLevel > m_AwakenedSkill.awakenLevel - 1 )
				{
					--m_RequiredSkillLevel;
				}
				if( kvp.Value[i].awakenLevel == m_AwakenedSkill.awakenLevel - 1 )
				{
					m_RequiredSkill = Skill.FromStaticSkill( kvp.Value[i], m_Character );
				}
			}
			if( m_RequiredSkill != null )
			{
				break;
			}
		}
		// Not finding one only logs an error; the row is still drawn.
		if( m_RequiredSkill == null )
		{
			Debug.LogError( "listItem_Skill.FindRequiredSkill: Cannot find a skill at awakening level "
			               + ( m_AwakenedSkill.awakenLevel-1 ) + " on character " + m_Character.id + "." );
		}
	}
	
    private void SetSkillMaxed(bool maxed) 
	{
		if( maxed )
        {
            m_GemProgress.SetActive     ( false );
		}
		else
        {
			SetupAwakenRequirements();
			UpdateGemProgress();
		}
	}
    
	private void SetupAwakenRequirements() 
	{
		// The lookup takes only the character, so the coin and gem needs do not depend on which
		// skill this row shows.
		m_NextSkillUpgrade              = GSSkillUpgrade.GetNextSkillUpgrade( m_Character );
		if( m_NextSkillUpgrade == null )
		{
			Debug.LogError( "listItem_Skill.SetupAwakenRequirements: Could not find the next skill upgrade for character with id \""
			               + m_Character.id + "\" at awaken level " + m_Character.awakenedLevel + "." );
			// Clearing the requirements makes CanAffordGems return false and UpdateGemProgress
			// skip the gem display.
			m_NextSkillUpgrade          = null;
			m_CoinQuantityRequirement   = 0;
			m_GemQuantityRequirement    = 0;
			m_GemItemRequirement        = null;
			return;
		}
		
		m_CoinQuantityRequirement       = m_NextSkillUpgrade.coins;
		m_GemQuantityRequirement        = m_NextSkillUpgrade.quantity;
		m_GemItemRequirement            = ItemDB.GetItem(m_NextSkillUpgrade.gemItemID);
		// A gem item ID that ItemDB cannot resolve is handled the same way as a missing upgrade.
		if( m_GemItemRequirement == null )
		{
			Debug.LogError( "listItem_Skill.SetupAwakenRequirements: Could not find gem requirement item with id "
			               + m_NextSkillUpgrade.gemItemID + " for skill upgrade with id \"" + m_NextSkillUpgrade.id + "\"." );
			m_NextSkillUpgrade          = null;
			m_CoinQuantityRequirement   = 0;
			m_GemQuantityRequirement    = 0;
			m_GemItemRequirement        = null;
			return;
		}
	}
	#endregion
}
