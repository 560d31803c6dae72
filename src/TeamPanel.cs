/*
 * Shows one battle character in detail: portrait, name, race, affinity, rarity, stats, status
 * effects and a rebuilt list of skill rows. Select fills the panel and zooms it in.
 * ButtonShowMoreInfo opens the skill-info popup, optionally switching to another character first
 * and remembering the previous one so ButtonHideMoreInfo can switch back. Portrait and affinity
 * sprites are reloaded only when their path changes, and Awake keeps the panel hidden until
 * SetupPanel has run.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;


public class TeamPanel : MonoBehaviour
{
    /// <summary>
    /// The only value assigned in this class is Small, set whenever a different character is shown.
    /// </summary>
    private enum AnimationState
    {
        Selected,
        MoreInfo,
        Small
    }

    private static readonly float ANIMATION_DURATION = 0.25f;
    private static readonly float FIRST_FADE_DURATION = 0.25f;
    private static readonly float LAST_FADE_DURATION = 0.5f;

    private static readonly float SWIPE_DELTA_MINIMUM = 5.0f;

    public GameObject mainPanel;

    public SpriteSwapper heroImage;
    public SpriteSwapper affinityIcon;
    public SpriteSwapper rarityIcon;
    public Text nameText;
    public Text description;
    public Image raceIcon;
    public DMStrongWeakIndicators strongWeakIndicators;
    public Text hpText;
    public Text attackText;
    public Text powerText;

    public GameObject skillPrefab;
    public GameObject dividerPrefab;
    public Transform skillContainer;

    public GameObject skillInfoPopup;
    public GameObject closeSkillInfoPopup;

    public DMStatusBar m_StatusBar;
    public TooltipButton m_PropertyTooltip;

    [System.NonSerialized]
    public bool isBoss;
    /// <summary>
    /// Set by SetupPanel to the character on display and compared against when deciding whether a
    /// swap animation is needed.
    /// </summary>
    [System.NonSerialized]
    public BattleCharacter battleCharacter;

    private AnimationState animationState = AnimationState.Small;
    private List<TeamPanelSkill> teamPanelSkills;
    private bool initialized;

    /// <summary>
    /// The character shown before ButtonShowMoreInfo switched to another one. ButtonHideMoreInfo
    /// reselects it and then clears it. It stays null when no switch happened.
    /// </summary>
    private BattleCharacter rememberedBattleCharacter;

    /// <summary>
    /// Paths of the sprites last loaded, so SetupPanel can skip reloading when the same path comes
    /// again.
    /// </summary>
    private string currentHeroImagePath;
    private string currentAffinityPath;
    
    public void ClearPotentialCleanse()
    {
        m_StatusBar.ClearPotentialCleanse();
    }

    /// <summary>
    /// Forwards to the status bar so it marks the effects a cleanse would remove.
    /// ClearPotentialCleanse undoes this.
    /// </summary>
    public void DisplayPotentialCleanse( List<Effect> potentiallyRemovedEffects )
    {
        m_StatusBar.DisplayPotentialCleanse( potentiallyRemovedEffects );
    }

    /// <summary>
    /// The panel is filled before the zoom starts, so it animates in with the new content.
    /// </summary>
    public void Select( BattleCharacter battleCharacter )
    {
        SetupPanel( battleCharacter );
        ZoopAnimation.StartZoop( mainPanel, true );
    }

    public void Deselect()
    {
        ZoopAnimation.StartZoop( mainPanel, false );
    }

    /// <summary>
    /// Acts as a toggle: an open popup is closed. Otherwise the remembered character is cleared, so
    /// closing the popup later will not switch characters.
    /// </summary>
    public void ButtonShowMoreInfo()
    {
        if( closeSkillInfoPopup.activeSelf )
        {
            ButtonHideMoreInfo();
        }
        else
        {
            rememberedBattleCharacter = null;

            closeSkillInfoPopup.SetActive(true);
            ZoopAnimation.StartZoop( skillInfoPopup, true );
        }
    }

    /// <summary>
    /// For a different character, the current one is remembered and the panel zooms out first. The
    /// new character is selected and the popup opened only in the completion callback, so the swap
    /// happens while the panel is hidden.
    /// </summary>
    public void ButtonShowMoreInfo( BattleCharacter battleCharacterToSelect )
    {
        if( battleCharacter != battleCharacterToSelect )
        {
            rememberedBattleCharacter = battleCharacter;

            ZoopAnimation.StartZoop( mainPanel, false, () =>
            {
                Select( battleCharacterToSelect );

                closeSkillInfoPopup.SetActive(true);
                ZoopAnimation.StartZoop( skillInfoPopup, true );
            } );
        }
        else
        {
            closeSkillInfoPopup.SetActive(true);
            ZoopAnimation.StartZoop( skillInfoPopup, true );
        }
    }

    /// <summary>
    /// The popup closes at once in every case. The remembered character, if it differs from the
    /// shown one, is reselected after the zoom-out finishes.
    /// </summary>
    public void ButtonHideMoreInfo()
    {
        if( rememberedBattleCharacter != null )
        {
            if( rememberedBattleCharacter != battleCharacter )
            {
                ZoopAnimation.StartZoop( mainPanel, false, () =>
                {
                    Select( rememberedBattleCharacter );

                    // Cleared after Select, because the callback reads the field when it runs, not
                    // when it is created.
                    rememberedBattleCharacter = null;
                } );
            }
            else
            {
                rememberedBattleCharacter = null;
            }
        }

        closeSkillInfoPopup.SetActive(false);
        ZoopAnimation.StartZoop( skillInfoPopup, false );
    }

    public void SetupPanel( BattleCharacter battleCharacter )
    {
        // Marked first so that Awake, if it runs later, does not hide a panel
        // that was already set up.
        initialized = true;

        gameObject.SetActive(true);

        // Re-selecting the same character keeps the animation state but still refreshes stats,
        // skills and indicators.
        bool sameCharacter = this.battleCharacter == battleCharacter;
        
        if( !sameCharacter )
        {
            animationState = AnimationState.Small;
        }

        this.battleCharacter = battleCharacter;
        
        // The portrait is reloaded only when its path differs from the last one loaded.
        if( !Core.Str.Equals( currentHeroImagePath, battleCharacter.character.image ) )
        {
            heroImage.SetSprite( battleCharacter.character.image );
            currentHeroImagePath = battleCharacter.character.image;
        }

        // Null or empty names become empty strings, so ToUpper never runs on null. The result is
        // the display name, a space, then the name, both upper case.
        var displayName  = string.IsNullOrEmpty(battleCharacter.character.localizedDisplayName)? string.Empty : battleCharacter.character.localizedDisplayName;
        var name = string.IsNullOrEmpty(battleCharacter.character.localizedName) ? string.Empty : battleCharacter.character.localizedName;
        nameText.text = displayName.ToUpper() + " " + name.ToUpper();
        description.text = battleCharacter.character.localizedRace.ToUpper();
        
        if( !Core.Str.Equals( currentAffinityPath, battleCharacter.character.affinityImage ) )
        {
            affinityIcon.SetSprite( battleCharacter.character.affinityImage );
            currentAffinityPath = battleCharacter.character.affinityImage;
        }

        rarityIcon.SetSprite(battleCharacter.character.rarityIcon);

        m_PropertyTooltip.SetTooltip( battleCharacter.character.currentAffinity );

        // Subtracting the epsilon before rounding up keeps float error from adding a point. An hp
        // stored slightly above 100 shows 100, not 101, as long as the excess is below the
        // epsilon.
        hpText.text = Mathf.CeilToInt( battleCharacter.character.hp - Core.Util.LOW_PRECISION_EPSILON ).ToString();
        attackText.text = Mathf.RoundToInt( battleCharacter.character.SimulateAttackDamage() ).ToString();
        powerText.text = Mathf.RoundToInt( battleCharacter.character.displayPower ).ToString();
        
        // Strong/weak indicators appear only while a hero is acting and the shown character is on
        // the other team. Otherwise they are cleared.
        BattleCharacter active = BattleManager.Instance().characterTurnManager.activeCharacter;

        if( active.isHeroTeam && battleCharacter != null && !battleCharacter.isHeroTeam )
        {
            var damageBonus = active.character.GetAffinityDamageModifier( battleCharacter.character );

            strongWeakIndicators.ShowBonusDamageEffect( damageBonus );
        }
        else
        {
            strongWeakIndicators.ClearBonusDamageEffects();
        }

        m_StatusBar.SetBattleCharacter( battleCharacter );

        // Destroy is deferred until the end of the frame, so childCount and the indices stay
        // stable while this loop runs.
        for( int i = 0; i < skillContainer.childCount; i++ )
        {
            Destroy( skillContainer.GetChild(i).gameObject );
        }

        teamPanelSkills = new List<TeamPanelSkill>(battleCharacter.activeSkills.Count);

        foreach( Skill skill in battleCharacter.character.skills )
        {
            // One row is built per skill of the character. Scale is reset after SetParent because
            // parenting keeps the world scale, which would leave the row scaled under a scaled
            // container.
            GameObject skillGameObject = Instantiate( skillPrefab );
            skillGameObject.transform.SetParent( skillContainer );
            skillGameObject.transform.localScale = Vector3.one;

            TeamPanelSkill teamPanelSkill = skillGameObject.GetComponent<TeamPanelSkill>();
            teamPanelSkill.Setup( skill );
            teamPanelSkills.Add( teamPanelSkill );

            // Each row's description tooltip receives the skill-info popup's RectTransform as its
            // parent rect.
            ContextualTooltip tooltip = teamPanelSkill.description.gameObject.GetComponent<ContextualTooltip>();
            tooltip.Setup(skill);
            tooltip.m_ParentRect = skillInfoPopup.GetComponent<RectTransform>();
        }
    }

    private void Awake()
    {
        if( !initialized )
        {
            gameObject.SetActive(false);
        }

        // The skill-info popup always starts closed, even when the panel stays visible.
        skillInfoPopup.SetActive(false);
    }
}
