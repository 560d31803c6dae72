/*
 * Shows one hero or one consumable item as an entry in a scrolling picker, and turns pointer input
 * on it into select, drag and hold callbacks. Setup(MapHeroPanelData) sends a hero to
 * AdvancedSetUp and an item to SetupAsItem. Both store caller callbacks, which AssignInputActions
 * wraps with the panel's character and index and attaches to the info button. Each frame, Update
 * counts down a side-quest timer and watches a press inside the button's screen rect for an upward
 * swipe, which fires the drag callback. Locking through isLocked removes the button listeners, and
 * unlocking rebuilds them. The list's data object mirrors the selection state.
 */
using Core.UI;
using DB;
using System;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;
using UnityEngine.Events;
using ServerObjects;
using Core;

public class MapHeroPanel : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ScrollBox2ListItem<MapHeroPanelData>
{
	public SimpleCharacterPortrait  m_CharacterPortrait;
	public ButtonBehaviour			m_InfoButton;
    public Text                     m_HeroPower;
    public Image                    m_PowerIcon;
    [FormerlySerializedAs("m_HeroLvl")]
    public Text                     m_RarityText;
    public Text                     m_RequiredText;
    public GameObject               m_LevelText;
    [SerializeField] private Text           m_Level;
    [SerializeField] private SpriteSwapper  m_Gradient;
    public RankStars                m_HeroRank;

    /// <summary>
    /// Taken from the character's displayPower in AdvancedSetUp, then overwritten by the power
    /// argument of SimpleSetUp, which AdvancedSetUp passes the same value.
    /// </summary>
    public float                    m_Power;

    public GameObject               m_Selected;
    [SerializeField] public SpriteSwapper m_MaxLevel;

	public int						m_UnitID;
	public int						m_ItemID;

	/// <summary>
	/// String key used to look up the dice-event item for its XP multiplier; an int ID is kept
	/// alongside it in m_ItemID.
	/// </summary>
	string m_ItemStringID = string.Empty;
	int m_ItemCount;
	public int						m_ClassID;

    public SideQuestDB.SideQuestRequirements requirement;
    public UserSideQuest currentUserSideQuest;
    public Text timerText;
    public GameObject powerArea;
    public GameObject awayOnQuest;
    public Material hpMaterialOff;

    [SerializeField] private GameObject m_PetContainer;
    [SerializeField] private SpriteSwapper m_PetImage;

	public GameObject				m_ItemArea;
	public Text						m_ItemCountText;
	public Text						m_ItemMultiplierText;

	subMenu_HeroPicker				m_Picker;
	/// <summary>
	/// List position given as the second argument to the select and drag callbacks, so a receiver
	/// can tell which panel fired.
	/// </summary>
	int								m_Index;

	/// <summary>
	/// True from a mouse press inside m_CurrentRect until the button is released, the pointer
	/// strays sideways, a drag fires or a hold or the info popup cancels it.
	/// </summary>
	bool							m_InTouch		= false;

	UnityAction						m_ClickAction	= null;
	UnityAction						m_DragAction	= null;
	UnityAction						m_HoldAction	= null;

	Vector2							m_InitialTouchPosition	= Vector2.zero;
	/// <summary>
	/// Screen-space hit rect for starting a touch; Update refreshes it from the info button only on
	/// a press while the pointer hovers, otherwise the last rect is reused.
	/// </summary>
	Rect							m_CurrentRect 			= new Rect();
	bool							m_IsSelected = false;

    bool                            m_Dragging = false;

    bool                            _isLocked;

    Image heroImage;

    /// <summary>
    /// Set once a side quest's timer reaches zero, so the countdown and its SetAvailable(true) call
    /// run only once; AwayOnQuest clears it.
    /// </summary>
    bool stopUpdate;

    /// <summary>
    /// Gets the Unit ID.
    /// </summary>
    /// <returns>The current panel's character unit ID.</returns>
    public int GetUnitID()
    {
        return m_UnitID;
    }

    /// <summary>
    /// Gets the Item ID.
    /// </summary>
    /// <returns>The current item's ID.</returns>
    public int GetItemID()
    {
        return m_ItemID;
    }

    /// <summary>
    /// Gets the Item ID as a string.
    /// </summary>
    /// <returns>The current item's ID as a string.</returns>
    public string GetItemStringID()
    {
        return m_ItemStringID;
    }

    /// <summary>
    /// Gets the Item count.
    /// </summary>
    /// <returns>The current item count.</returns>
    public int GetItemCount()
    {
        return m_ItemCount;
    }

    /// <summary>
    /// Gets if the panel is locked.
    /// </summary>
    /// <returns>Whether the current panel is locked.</returns>
    public bool isLocked
    {
        get
        {
            return _isLocked;
        }

        // Locking strips the click listeners, so a locked panel ignores clicks even though Update
        // also returns early before drag detection.
        set
        {
            _isLocked = value;

            if (_isLocked)
            {
                if (m_InfoButton != null)
                {
                    if (m_InfoButton.onClick != null)
                        m_InfoButton.onClick.RemoveAllListeners();

                    if (m_InfoButton.onHold != null && m_HoldAction == null)
                        m_InfoButton.onHold.RemoveAllListeners();
                }

                // Item panels keep their cached actions so EnableItem can restore them after
                // DisableItem; hero panels drop theirs until AssignInputActions rebuilds them.
                if (!IsItem())
                {
                    m_HoldAction = null;
                    m_DragAction = null;
                    m_ClickAction = null;
                }
            }
            else
            {
                AssignInputActions();
            }
        }
    }

    Action<Character, int>	m_UnitSelectedAction;
	Action<Character, int>	m_UnitDragAction;
    Action<Character, int>  m_UnitHoldAction;
    Action<int>            m_ItemHoldAction;

	Character				m_Character;
    MapHeroPanelData        m_Data;

    /// <summary>
    /// Set by the pointer enter and exit handlers even while locked, so Update sees the true hover
    /// state as soon as the panel unlocks.
    /// </summary>
    bool hoveringOver = false;

    public Character GetCharacter()
    {
        return m_Character;
    }

	private void Update()
    {
        // Runs before the lock check because a panel away on a side quest is locked but must still
        // show its countdown.
        if (!stopUpdate)
        {
            UpdateTimeRemaining();
        }

        if (isLocked)
            return;

		if( Input.GetMouseButtonDown( 0 ) )
        {
            // The rect is refreshed only while hovering, so a press elsewhere on screen tests
            // against the previously stored rect.
            if (m_InfoButton != null && hoveringOver)
                m_CurrentRect = m_InfoButton.GetComponent<RectTransform>().ScreenRectForRectTransform();

			if( m_CurrentRect.Contains( Input.mousePosition ) )
            {
				m_InTouch = true;
				m_InitialTouchPosition = Input.mousePosition;
			}
		}

		if( m_InTouch )
        {
			Vector2 deltaMousePos = (Vector2)Input.mousePosition - m_InitialTouchPosition;
			deltaMousePos.x = Mathf.Abs( deltaMousePos.x );
			// Thresholds scale with the rect: for a 200 by 100 pixel rect, sideways travel over 80
			// cancels the touch, and upward travel over 10 fires the drag, or over 5 once the
			// pointer is above the rect's top edge.
			float maxDropDistanceLeftRight 	= m_CurrentRect.width 	* 0.4f;
			float minDropDistanceUp 		= m_CurrentRect.height 	* 0.050f;
			float maxDropDistanceUp 		= m_CurrentRect.height 	* 0.1f;

            // During the intro tutorial's easy-drag mode, sideways travel no longer cancels and
            // the pointer need not hover for the drag to fire.
            bool tutorialCondition = IntroTutorialManager.isTutorial && IntroTutorialManager.easyHeroPanelDrag;

			if( Input.GetMouseButton( 0 ) == false || (!tutorialCondition && deltaMousePos.x > maxDropDistanceLeftRight) ) {
				m_InTouch = false;
			}
			else if( deltaMousePos.y > maxDropDistanceUp || (deltaMousePos.y > minDropDistanceUp && Input.mousePosition.y > m_CurrentRect.yMax)) {
				// m_InTouch is cleared before invoking, so one swipe fires the drag only once.
				if( m_DragAction != null && (hoveringOver || tutorialCondition))
                {
                    m_InTouch = false;
                    m_DragAction.Invoke();
                }
			}
		}
	}

    /// <summary>
    /// m_Data is stored before AdvancedSetUp runs because that method reads its override flags, and
    /// SetSelected writes the selection back into it so a reused list entry keeps its state.
    /// </summary>
    public void Setup(MapHeroPanelData data)
    {
        m_Data = data;

        switch (data.SetupType)
        {
            case MapHeroPanelData.SetupFunction.Advanced:
                AdvancedSetUp(data.Index, data.Character, data.UnitSelectedAction, data.UnitDragAction, data.UnitHoldAction);
                AwayOnQuest(data.SideQuest);
                // Called after AwayOnQuest, so a hero on a side quest is already locked and
                // SetSelected ignores the request.
                SetSelected(data.Selected);
                break;
            case MapHeroPanelData.SetupFunction.Item:
                SetupAsItem(data.Index, data.ItemID, data.ItemStringID, data.ItemCount, data.HeroPicker, data.UnitSelectedAction, data.UnitDragAction);
                break;
            default:
                Debug.LogWarningFormat("Unsupported setup type! {0}", data.SetupType);
                break;
        }

    }


    /// <summary>
    /// Sets up the panel for a character.
    /// </summary>
    /// <param name="index">Hero Panel Index Number.</param>
    /// <param name="character">Character to display in the panel.</param>
    /// <param name="unitSelectedAction">Action to invoke on picking a character (for map).</param>
    /// <param name="unitDragAction">Action to invoke on dragging a character (for map).</param>
    /// <param name="unitHoldAction">Action to invoke on holding a character (for tooltip).</param>
    public void AdvancedSetUp(int index, Character character, Action<Character, int> unitSelectedAction, Action<Character, int> unitDragAction, Action<Character, int> unitHoldAction = null)
    {
        // Callbacks must be stored before AssignInputActions below, which wraps them; a null hold
        // callback makes the info button's hold run the drag instead.
        m_UnitSelectedAction    = unitSelectedAction;
        m_UnitDragAction        = unitDragAction;
        m_UnitHoldAction        = unitHoldAction;

        m_Character				= character;
		heroImage			    = m_CharacterPortrait.GetComponent<Image>();
		m_Index					= index;
		m_ClassID				= character.classID;
		m_UnitID				= character.unitID;

		m_CharacterPortrait.InitializeStaticCharacter( character, string.Empty );

		if( m_Selected != null ) m_Selected.SetActive( false );

		AssignInputActions();

		if( m_HeroRank != null )
			m_HeroRank.SetStars( character.rank );

		m_Power = character.displayPower;
        if (m_HeroPower != null)
		    m_HeroPower.text = Mathf.RoundToInt( m_Power ).ToString();
		if( m_RarityText != null )
		{
            m_RarityText.text = character.localizedDisplayRarity.ToUpper();
			m_RarityText.color = character.rarityColor;
		}

        UpdatePetDisplay();

        // Runs after the character-specific setup: it reinitializes the portrait from static class
        // data and may replace m_UnitID with the first owned unit of the same class.
        SimpleSetUp(character.classID, character.displayPower);

        // Only panels set up through Setup(MapHeroPanelData) have m_Data, so a direct
        // AdvancedSetUp call never replaces power with a fixed level.
        if (m_Data != null && m_Data.OverridePowerLevels)
        {
            SetLevel(m_Data.OverriddenRarity, m_Data.OverriddenLevel, m_Data.OverriddenMaxLevel);
        }

        // Applied last so the max-rank icon is not overwritten by the portrait reinitialization in
        // SimpleSetUp.
        if (character.isMaxRank && m_CharacterPortrait.m_RarityImage != null)
        {
            m_CharacterPortrait.m_RarityImage.SetSprite(character.maxRarityIcon);
        }
	}

    public void SimpleSetUp(int classID, float power = 0f)
    {
        // Works from a class ID alone, so it can show a hero the user does not own; then m_UnitID
        // is left as it was and the max-level badge stays hidden.
        heroImage = m_CharacterPortrait.GetComponent<Image>();

        if (m_Selected != null) m_Selected.SetActive(false);
        var list = BlitzHelper.currentUser.units.Values.ToList();
        // If the user owns several units of this class, the first one found decides the unit ID
        // and the max-level badge.
        var result = list.Where(i => i.classID == classID).FirstOrDefault();
        GSCharacter gsChar = GSCharacter.ByClassID(classID);
        m_ClassID = gsChar.classID;
        if (result != null)
            m_UnitID = result.unitID;
        if (m_MaxLevel != null)
        {
            m_MaxLevel.gameObject.SetActive(result != null && result.level >= result.maxLevel);
            // Rarities above EPIC get the legendary gradient; all others, including no owned unit,
            // get the regular one.
            m_MaxLevel.SetSprite(result != null && result.rarity > ItemRarity.EPIC ? "legendary_gradient" : "regular_gradient");
        }
        if (m_LevelText != null)
        {
            m_LevelText.SetActive(false);
        }
        m_CharacterPortrait.InitializeStaticCharacter(gsChar);

        m_Power = power;
    }

    /// <summary>
    /// Display-only setup: it shows portrait and pet but assigns no callbacks, index or IDs, so
    /// input stays as it was.
    /// </summary>
    public void Setup( Character character )
    {
        m_Character = character;
        heroImage = m_CharacterPortrait.GetComponent<Image>();
        if (m_Selected != null) m_Selected.SetActive(false);
        if (m_LevelText != null)
        {
            m_LevelText.SetActive(false);
        }
        m_CharacterPortrait.InitializeStaticCharacter(m_Character);

        UpdatePetDisplay();
    }

    public void SetupAsItem( int index, int itemID, string itemStringID, int count, subMenu_HeroPicker picker, Action<Character, int> unitSelectedAction, Action<Character, int> unitDragAction )
	{
        // With no hero able to take the item, tapping and holding open the item's tooltip, for
        // example "Item7TT" for item ID 7, and dragging is switched off.
        int numberOfValidHeroes = picker.CountValidHeroes();
        m_Index		= index;
		m_ItemID	= itemID;
		m_ItemStringID = itemStringID;

        if (numberOfValidHeroes > 0)
        {
            m_UnitSelectedAction = unitSelectedAction;
            m_UnitDragAction = unitDragAction;
            // The empty hold action still makes AssignInputActions attach a hold listener, so
            // holding the item does nothing instead of falling back to the drag.
            m_ItemHoldAction = itemId => { return; };
        }
        else
        {
            // Reads the field m_ItemID because the click wrapper passes the panel index, not the
            // item ID, as the second argument.
            m_UnitSelectedAction = (character, itemId) => { Tooltip.Get().OpenTooltip("Item" + m_ItemID + "TT"); };
            m_UnitDragAction = null;
            m_ItemHoldAction = itemId => { Tooltip.Get().OpenTooltip("Item" + itemId + "TT"); };
        }


        m_CharacterPortrait.InitializeItemPortrait( itemID );
		m_ItemCount			= count;
		m_ItemArea.SetActive( true );
		m_ItemCountText.gameObject.SetActive(true);
		// Count text reads like "x3"; ConsumeItem keeps it current.
		m_ItemCountText.text = $"x{m_ItemCount.ToString()}";
        m_ItemMultiplierText.gameObject.SetActive(true);
        GSDiceEventItem item = GSStaticData<GSDiceEventItem>.ByID(m_ItemStringID);
        m_ItemMultiplierText.text = $"x{GSStaticData<GSDiceEventItem>.ByID(m_ItemStringID).xpMultiplier.ToString()} XP";

        m_HeroPower.gameObject.SetActive(false);
        m_PowerIcon.gameObject.SetActive(false);
		m_MaxLevel.gameObject.SetActive( false );
        if (m_LevelText != null)
        {
            m_LevelText.SetActive(false);
        }
        m_Selected.SetActive( false );
        // An item with no stock is locked and greyed right away, though the listeners assigned
        // just after it are still attached.
        if(m_ItemCount <= 0)
        {
            DisableItem();
        }

		AssignInputActions();
	}

    /// <summary>
    /// Replaces the power readout with a level label and fills its tooltip with the level cap for
    /// each rarity from the current tournament event.
    /// </summary>
    public void SetLevel(int rarity, int level, bool max)
    {

        // Deactivate Power Area
        if (powerArea != null)
        {
            powerArea.SetActive(false);
        }
        else if (m_HeroPower != null && m_HeroPower.transform.parent != null)
        { 
            m_HeroPower.transform.parent.gameObject.SetActive(false);
        }

        // Replace with Level
        if (m_LevelText != null)
        {
            m_LevelText.SetActive(true);
            if (m_Gradient != null)
            {
                m_Gradient.SetSprite(rarity > ItemRarity.EPIC ? "legendary_gradient" : "regular_gradient");
            }
            if (m_Level != null)
            {
                if (max)
                {
                    m_Level.text = LocUtil.Localize("TXT_UI_Tournament_MaxLevel");
                }
                else
                {
                    // Non-max levels read as the localized level prefix, a space, and the number,
                    // for example a prefix followed by " 12".
                    m_Level.text = LocUtil.Localize("TXT_SCRIPTS_Generic_LV") + " " + level;
                }
            }

            TooltipButton tooltip = m_LevelText.GetComponentInChildren<TooltipButton>();
            if (tooltip != null)
            {
                StringBuilder customBody = new StringBuilder();
                // Rarities 1 through 5 each get one line: localized rarity name, then the
                // yellow-coloured level cap from the tournament event.
                for (int i = 1; i <= 5; i++)
                {
                    customBody.Append(LocUtil.LocalizeEnum(GSCharacter.localizeRarityIDSuffix[i]));
                    customBody.Append(": <color=#");
                    customBody.Append(ColorUtility.ToHtmlStringRGB(ColorConstants.skillNameYellow));
                    customBody.Append('>');
                    customBody.Append(LocUtil.Localize("TXT_UI_Generic_Level"));
                    customBody.Append(' ');
                    customBody.Append(TournamentEvent.currentEvent.GetLevelForRarity(i).ToString());
                    customBody.Append("</color>");
                    customBody.Append('\n');
                }
                tooltip.SetCustomTooltip(LocUtil.Localize("TXT_Tournament_Tooltip_LevelCaps"), customBody.ToString());
            }
        }

        // Don't show max level.
        if (m_MaxLevel != null)
        {
            // Hidden even when the unit is at max level, because the level label now carries that
            // information.
            m_MaxLevel.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Each use lowers the count by one and refreshes the label; reaching zero locks and greys the
    /// panel.
    /// </summary>
    public void ConsumeItem()
	{
		m_ItemCount-- ;
		m_ItemCountText.text = $"x{m_ItemCount.ToString()}";

		if( m_ItemCount <= 0 )
			DisableItem();
	}

	public bool IsItem()
	{
		// A panel with no unit ID counts as an item even without an item ID, which includes a
		// class-only SimpleSetUp for a hero the user does not own.
		if( m_UnitID == 0 || m_ItemID > 0 )
			return true;

		return false;
	}

    public bool IsValidRandomSelection()
    {
        // Random picks skip panels already selected, item panels and heroes at max level, judged
        // by whether the max-level badge is showing.
        return !m_IsSelected && !IsItem() && !m_MaxLevel.gameObject.activeSelf;
    }

    public void DisableItem()
	{
		if( IsItem() == false )
			return;

        // Hero panels are ignored here; for items, locking removes the click listener but keeps
        // the actions so EnableItem can rebuild them.
        isLocked = true;
        m_CharacterPortrait.Desaturate( true );
	}

	public void EnableItem()
	{
		if( IsItem() == false )
			return;
        isLocked = false;
        m_CharacterPortrait.Desaturate( false );
	}

	public void AffinitySetUp( string affinity )
	{
		m_CharacterPortrait.InitializeStaticCharacter(null, affinity);
	}

	public void RequiredTextEnable( bool enable ) 
	{
		if( m_RequiredText != null )
			m_RequiredText.gameObject.SetActive( enable );
	}

	public void InvalidateCharacter()
	{
		m_Character = null;
		m_ClassID = -1;
        UpdatePetDisplay();
	}

	public void Unselect()
    {
		if( m_Selected != null )
			m_Selected.SetActive( false );
	}

    public void Select()
    {
        if (isLocked)
            return;

        if( m_Selected != null )
            m_Selected.SetActive( true );
    }

    public void SetSelected( bool selected )
    {
        if (isLocked)
            return;

        // The flag is kept even for items, so IsValidRandomSelection and SetDisabled see it.
        m_IsSelected = selected;

        if (m_Data != null)
            m_Data.Selected = selected;

        // A selected hero disappears from the list, and deselecting shows it again; item panels
        // stay visible.
        if (!IsItem())
			gameObject.SetActive( !selected );
	}

	public void SetDisabled( bool disabled )
	{
		if( m_IsSelected == true )
			return;
    }

#region IPointerEnterHandler implementation
	public void OnPointerEnter (PointerEventData eventData)
    {
        hoveringOver = true;
        if (isLocked)
            return;

        if ( m_Dragging )
        {
            // While a drag is in progress, hovering another panel highlights it as a drop target,
            // and leaving removes the highlight.
            m_Selected.SetActive( true );
        }
	}
	#endregion

	#region IPointerExitHandler implementation
	public void OnPointerExit (PointerEventData eventData)
    {
        hoveringOver = false;
        if (isLocked)
            return;

        if ( m_Dragging )
        {
            m_Selected.SetActive( false );
        }
	}
	#endregion

    public void SetDragging(bool dragging)
    {
        if (isLocked)
            return;

        m_Dragging = dragging;
    }

    public void AwayOnQuest(UserSideQuest userSideQuest)
    {
        currentUserSideQuest = userSideQuest;
        // Clearing stopUpdate restarts the countdown in Update for the new quest.
        stopUpdate = false;

        if (currentUserSideQuest != null)
        {
            Unselect();
        }

        // A null quest means the hero is free; otherwise the hero is deselected, locked, greyed
        // and shows the timer.
        SetAvailable(currentUserSideQuest == null);
    }

    public void SetAvailable(bool enable)
    {
        // Goes through the isLocked setter, so listeners are removed or rebuilt with the visual
        // state.
        isLocked = !enable;

        m_CharacterPortrait.m_RarityImage.gameObject.SetActive(enable);
        m_CharacterPortrait.Desaturate(!enable);
        awayOnQuest.SetActive(!enable);
        timerText.gameObject.SetActive(!enable);
        powerArea.SetActive(enable);
    }

    private void UpdateTimeRemaining()
    {
        if(currentUserSideQuest == null)
        {
            return;
        }

        // Remaining time is the quest end timestamp minus the current timestamp, held at zero; for
        // example, 3661 seconds left is formatted as days, hours, minutes and seconds with letter
        // suffixes.
        float timeRemaining = Mathf.Max(0, currentUserSideQuest.endTS - DBTimeHelper.GetCurrentDBTimestamp());

        if (timeRemaining > 0)
        {
            timerText.text = TimeStringConverter.SecToString((int)timeRemaining, TimeStringConverter.timeFormat.dayHourMinSec_Letters);
        }
        else
        {
            timerText.text = I2.Loc.ScriptLocalization.TXT_SCRIPTS_SideQuests_QuestDone;
            // currentUserSideQuest stays set, so stopUpdate is what keeps SetAvailable from
            // running again each frame.
            stopUpdate = true;
            SetAvailable(true);
        }
    }

    /// <summary>
    /// The pet icon appears only when both pet views are assigned and the displayed character has
    /// an active pet; with no character it is hidden.
    /// </summary>
    public void UpdatePetDisplay()
    {
        if (m_PetContainer != null && m_PetImage != null)
        {
            if (m_Character != null)
            {
                Pet activePet = m_Character.activePet;
                if (activePet  != null)
                {
                    m_PetContainer.SetActive(true);
                    m_PetImage.SetSprite(activePet.image);
                }
                else
                {
                    m_PetContainer.SetActive(false);
                }
            }
            else
            {
                m_PetContainer.SetActive(false);
            }
        }
    }

    public void ShowHeroInfoPopup()
    {
        m_InTouch = false;

        Character heroCharacter = m_Character;
        // A class-only panel builds a placeholder character from static data so the info menu can
        // still open; after InvalidateCharacter the class ID is -1 and nothing opens.
        if (heroCharacter == null && m_ClassID > 0)
        {
            GSCharacter gs = GSCharacter.ByClassID(m_ClassID);
            heroCharacter = Character.FromCharacter(gs, 0, 0, -1, null, -1, BattleInitChar.BossType.NotBoss);
        }

        if (heroCharacter != null)
        {
            VillageManager.Instance.OpenMenu<Menu_HeroInfo>(
                VillageManager.MenuType.Menu_HeroInfo,
                menu =>
                {
                    menu.Setup(heroCharacter, false);
                });
        }
    }

    public void MaxTooltip()
    {
        Tooltip.Get().OpenTooltip("MaxHeroLevel");
    }

	/// <summary>
	/// Rebuilds the button listeners from the stored callbacks; the wrappers read m_Character and
	/// m_Index when they run, so later changes to those fields are seen without re-running this
	/// method.
	/// </summary>
	private void AssignInputActions()
    {
        if( m_InfoButton != null )
        {
            if( m_UnitSelectedAction != null )
            {
                if( m_Picker != null && IsItem() && m_Picker.CountValidHeroes() <= 0 )
                {
                    Tooltip.Get().OpenTooltip("Item" + m_ItemID + "TT");
                }
                else
                {
                    m_ClickAction = () =>
                    {
                        m_UnitSelectedAction( m_Character, m_Index );
                    };

                    m_InfoButton.onClick.RemoveAllListeners();
                    m_InfoButton.onClick.AddListener( m_ClickAction );
                }
            }

            if( m_UnitDragAction != null )
            {
                // The drag action is fired by the upward swipe in Update, or by the hold listener
                // below when no hold callback exists.
                m_DragAction = () =>
                {
                    m_UnitDragAction( m_Character, m_Index );
                };
            }

            if( m_UnitHoldAction != null )
            {
                m_HoldAction = () =>
                {
                    m_InTouch = false; // don't allow a hold as well as a drag on the hero in the hero picker

                    m_UnitHoldAction( m_Character, m_Index );
                };

                m_InfoButton.onHold.RemoveAllListeners();
                m_InfoButton.onHold.AddListener( m_HoldAction );
            }
            else if( m_ItemHoldAction != null )
            {
                m_HoldAction = () =>
                {
                    m_InTouch = false; // don't allow a hold as well as a drag on the hero in the hero picker

                    m_ItemHoldAction( GetItemID() );
                };

                m_InfoButton.onHold.RemoveAllListeners();
                m_InfoButton.onHold.AddListener( m_HoldAction );
            }
            else if( m_UnitDragAction != null )
            {
                m_InfoButton.onHold.RemoveAllListeners();
                m_InfoButton.onHold.AddListener( m_DragAction );
            }
        }
    }
}
