/*
 * Runs a pre-battle screen where the player fills four slots with their own units to face one
 * cached opponent, in either normal PvP or a tournament variant. Initialize must run first. It
 * fixes the mode, stores the opponent through SetOpponenent, builds the scrolling roster in
 * InitHeroes, and restores slot choices from PlayerPrefs, which OnDisable writes back. Each frame,
 * Update polls the mouse: a press on a filled slot becomes a drag, and a held roster unit makes a
 * floating tile follow the pointer until UnitDroppedEvent places it with LoadUnit. Each slot
 * change ends in UpdateSelectedHeroes, which re-marks roster entries, hides chosen ones through
 * ScrollBoxFilter, totals power and enables the start button. StartBattle sends the team to the
 * server and launches the battle when the reply arrives.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;
using Core;
using DB;
using Debug = UnityEngine.Debug;

public class SubMenu_PvpTeamSelect : MonoBehaviour, IGameMenu
{
	#region Public Members

	public Text m_PlayerName;
	public Text m_PlayerGuild;
	public SpriteSwapper m_PlayerGuildFlag;
	public GameObject m_PlayerNoGuildIcon;
	public Text m_PlayerTrophyCount;
	public Text m_PlayerPowerTotal;

	public Text m_NewEnemyCost;
	public Button m_NewEnemyButton;
	public GameObject m_NewEnemyButtonFrame;
	/// <summary>
	/// Shown by UpdateSelectedHeroes only when the team can start and a main-phase pvp_kills
	/// progression event with button FX still has daily actions left; when null, that check is
	/// skipped.
	/// </summary>
	[SerializeField] private GameObject m_FightButtonEventFX;

	public Text m_OpponentName;
	public Text m_OpponentGuildName;
	public SpriteSwapper m_OpponentGuildFlag;
	public GameObject m_OpponentNoGuildIcon;
	public Text m_OpponentTrophyCount;
	public Text m_OpponentPowerTotal;

	/// <summary>
	/// Turned on when the first cached opponent's userID is among the users of the brawl that
	/// BrawlManager returns.
	/// </summary>
	public GameObject m_InYourBrawl;

	/// <summary>
	/// Both edge gradients are hidden when the roster content fits the viewport; otherwise each one
	/// shows only while the list is scrolled away from its edge.
	/// </summary>
	public Image m_LeftEdgeGradient;
	public Image m_RightEdgeGradient;

	public Button m_StartGameButton;

	[SerializeField] private RectTransform m_PlayerAvatarContainer;
	[SerializeField] private RectTransform m_OpponentAvatarContainer;

	/// <summary>
	/// Floating portrait that follows the pointer while m_DraggingUnitID holds a unit; it is zoomed
	/// in on pickup and out on drop.
	/// </summary>
	public SimpleCharacterPortrait  m_DraggableUnitTile;

	public MapHeroPanel   		 	m_UnitPanelPrefab;
	/// <summary>
	/// Indexed in parallel with m_SelectedUnits and the ScaleBounce target transforms, so it needs
	/// at least as many entries as m_SelectedUnits has slots.
	/// </summary>
	public MapHeroPanel[] 		 	m_SelectedPanels;
	/// <summary>
	/// UpdateEnemies fills these from index 0 upward, one per usable opponent unit, and hides the
	/// rest.
	/// </summary>
	public MapHeroPanel[] 		 	m_EnemyPanels;
	[SerializeField]private ScrollBox2 		 	m_ScrollBox;

	public Core.ClickableTooltip	m_InfoButton; 		// The info popup
	public ZoopAnimation         	m_PropertyTooltipZoop; 	// The info popup takeover

	public GameObject				m_DefendersBonusPanel; // Shows when opponent power multiplier is greater than one.
	public Text						m_DefendersBonusText;

	/// <summary>
	/// Both sides get the same trophy sprite, chosen in Initialize by whether a tournament is
	/// active.
	/// </summary>
	public SpriteSwapper m_PlayerTrophies;
	public TooltipButton m_PlayerTrophiesTooltip;
	public SpriteSwapper m_OpponentTrophies;
	public TooltipButton m_OpponentTrophiesTooltip;

	// constants
	static readonly int MAX_LOADED_UNITS = 4;
	/// <summary>
	/// Sentinel used for an empty saved slot, for "no unit being dragged", and for opponent units
	/// with no class.
	/// </summary>
	public static readonly int INVALID_ID = -1;
	public static readonly int MIN_UNITS = 1;         //min number of units needed to submit an attack team
	public static readonly int MAX_UNITS = 4;         //max number of units that can be sent in an attack
	/// <summary>
	/// Sizes m_SelectedUnits, so it sets how many team slots exist.
	/// </summary>
	public static readonly int MAX_SELECTABLE_UNITS = 4;
	/// <summary>
	/// Format keys where {0} becomes the slot index, e.g. slot 2 reads "PvpSelectUnitIDInSlot2";
	/// having a separate tournament key keeps the two modes' remembered teams from overwriting each
	/// other.
	/// </summary>
	public static readonly string REMEMBER_SELECTED_UNIT_KEY = "PvpSelectUnitIDInSlot{0}";
	public static readonly string REMEMBER_TOURNAMENT_UNIT_KEY = "TournamentUnitIDInSlot{0}";
	#endregion

	#region Private Members
	/// <summary>
	/// Keyed by the unitID of the Character held in each roster entry; in tournament mode that is
	/// the capped copy made in InitHeroes, not the owned unit.
	/// </summary>
	private Dictionary<int, MapHeroPanelData> 	m_HeroPanelData = new Dictionary<int, MapHeroPanelData>();
	/// <summary>
	/// Slot i holds the Character shown in m_SelectedPanels[i]; null marks an empty slot.
	/// </summary>
	private Character[] 			 	m_SelectedUnits	= new Character[MAX_SELECTABLE_UNITS];	// units the player has selected

	/// <summary>
	/// Index of the slot that the current press began on; valid only while m_InTouch is true.
	/// </summary>
	private int 						m_TouchedWindowIndex;
	private bool 						m_InTouch;
	private bool			 			m_Dragging;
	private Vector3 				 	m_InitialTouchPosition = Vector3.zero;
	/// <summary>
	/// unitID of the roster unit being carried; any value other than INVALID_ID makes Update move
	/// the floating tile and check for release.
	/// </summary>
	private int						m_DraggingUnitID = INVALID_ID;

	/// <summary>
	/// Only element 0 is treated as the current opponent, while the whole array is handed to
	/// BattleInitData.
	/// </summary>
	private ServerObjects.pvpOppData[] 			m_CachedOppData;
	private List<Character>		 				m_EnemyUnits = new List<Character>();
	/// <summary>
	/// Set once StartBattle passes its checks and then blocks repeated presses; no code in this
	/// class sets it back to false.
	/// </summary>
	private bool 								m_MatchStarted;

	/// <summary>
	/// Applied to every enemy Character at battle start; Initialize replaces the 1.0 default with
	/// the tournament or server property value.
	/// </summary>
	private float 								m_DefendersBonus = 1.0f; // Opponent's power multiplier

	/// <summary>
	/// Coin price of the next opponent reroll, recomputed from the refresh count each time an
	/// opponent is set.
	/// </summary>
	private int m_RefreshCost;

	// replaces the normal PVP with a tournament-specific variation
	private GSTournamentEvent m_Tournament;

	#endregion

	#region MonoBehaviour
	/// <summary>
	/// Hooks the info button to open the property takeover, which stays hidden until that click.
	/// </summary>
	void Awake()
	{
		m_InfoButton.onClick.AddListener(OnInfoButtonClicked);
		m_PropertyTooltipZoop.gameObject.SetActive(false);
	}
	void OnEnable()
	{
		// Paired with the removal in OnDisable so a disabled menu gets no pet callbacks.
		PetManager.OnPetActivated += this.OnPetActivated;
	}
	void OnDisable()
	{
		PetManager.OnPetActivated -= this.OnPetActivated;
		// Saves every slot so Initialize can restore it. In a tournament, a slot holds a capped
		// copy whose unitID is not a real one, so the owned unit of the same classID is looked up
		// first. An empty slot, or a class the user no longer owns, is saved as INVALID_ID.
		for(int i = 0; i < m_SelectedUnits.Length; ++i)
		{
			Character character = m_SelectedUnits[i];
			if (m_Tournament != null && character != null)
			{
				character = BlitzHelper.currentUser.GetUnitByClassID( character.classID );
			}
			string key = (m_Tournament == null ? REMEMBER_SELECTED_UNIT_KEY : REMEMBER_TOURNAMENT_UNIT_KEY);
			PlayerPrefs.SetInt(string.Format(key, i), (null == character) ? INVALID_ID : character.unitID );
		}
	}

	void Update()
	{
		// Tints the reroll price when the user cannot afford it; this is re-checked each frame so
		// the tint follows coin changes.
		if( !BlitzHelper.currentUser.UserHasResources( LocalUser.UserResoureType.coins, Mathf.CeilToInt(m_RefreshCost) ) )
		{
			m_NewEnemyCost.color = ColorConstants.outOfResources;
		}
		else
		{
			m_NewEnemyCost.color = Color.white;
		}

		// On the frame the button goes down, remembers the first slot whose screen rect contains
		// the pointer. Presses outside every slot leave m_InTouch unchanged.
		if (Input.GetMouseButtonDown(0))
		{
			for (int i = 0; i < m_SelectedPanels.Length; i++)
			{
				if (Core.Util.ScreenRectForRectTransform(m_SelectedPanels[i].transform as RectTransform, null).Contains(Input.mousePosition))
				{
					m_InTouch = true;
					m_TouchedWindowIndex = i;
					m_InitialTouchPosition = Input.mousePosition;
					break;
				}
			}
		}

		if (m_InTouch)
		{
			// Releasing ends the touch without a drag, so a plain tap is left to the slot's own
			// button events.
			if (!Input.GetMouseButton(0))
			{
				m_InTouch = false;
			}
			else if (Vector3.Distance(Input.mousePosition, m_InitialTouchPosition) > Screen.width * 0.01f
				|| !Core.Util.ScreenRectForRectTransform(m_SelectedPanels[m_TouchedWindowIndex].transform as RectTransform, null).Contains(Input.mousePosition))
			{
				if(!m_SelectedPanels[m_TouchedWindowIndex].isLocked)
				{
					OnWindowDrag(m_TouchedWindowIndex);
				}
			}
		}

		// hanging onto unit while scrolling
		if (m_DraggingUnitID != INVALID_ID)
		{
			// Dividing by the canvas scale converts the screen-pixel pointer position into the
			// canvas units that anchoredPosition uses.
			m_DraggableUnitTile.GetRectTransform().anchoredPosition = Input.mousePosition / m_DraggableUnitTile.GetRectTransform().GetCanvasScale();

			// release unit when mouse button is lifted
			if (!Input.GetMouseButton(0))
				UnitDroppedEvent();

			// This still runs on the frame UnitDroppedEvent clears the drag; the else branch
			// resets the panels on the next frame.
			m_Dragging = true;
			for (int i = 0; i < m_SelectedPanels.Length; i++)
			{
				// While carrying a unit, slot highlights are cleared so that none stays selected
				// under the drag.
				m_SelectedPanels[i].Unselect();
				m_SelectedPanels[i].SetDragging(m_Dragging);
			}
		}
		else
		{
			m_Dragging = false;
			for (int i = 0; i < m_SelectedPanels.Length; i++)
			{
				m_SelectedPanels[i].SetDragging(m_Dragging);
			}
		}

		if (m_ScrollBox.scrollRect != null)
		{
			// When the content is narrower than the viewport, nothing can scroll, so no edge fade
			// is needed.
			if (m_ScrollBox.scrollRect.viewport.rect.width > m_ScrollBox.scrollRect.content.rect.width)
			{
				m_LeftEdgeGradient.gameObject.SetActive(false);
				m_RightEdgeGradient.gameObject.SetActive(false);
			}
			else
			{
				// The epsilon treats positions very close to 0 or 1 as being at the edge, so float
				// jitter does not flicker the gradients.
				m_LeftEdgeGradient.gameObject.SetActive(m_ScrollBox.scrollRect.normalizedPosition.x > Core.Util.SUPER_LOW_PRECISION_EPSILON);
				m_RightEdgeGradient.gameObject.SetActive(m_ScrollBox.scrollRect.normalizedPosition.x < 1.0f - Core.Util.SUPER_LOW_PRECISION_EPSILON);
			}
		}
	}
	#endregion

	#region Public Methods
	// called by UI button event in editor
	public void ButtonNewOpponent()
	{
		// Tournaments do not allow rerolling the opponent.
		if( m_Tournament != null )
		{
			return;
		}

		// The cost is checked before anything is sent; input is then blocked and the button
		// disabled until the server replies.
		if( !BlitzHelper.currentUser.UserHasResources(LocalUser.UserResoureType.coins, Mathf.CeilToInt(m_RefreshCost), true) )
		{
			return;
		}

		LoadingManager.Instance.EnableInputBlocker();
		m_NewEnemyButton.interactable = false;
		BrawlManager.Instance.NewOpponent(
			(ServerObjects.ServerObj_Response response) =>
			{
				OnNewOpponent( response );
			} );
	}

	/// <summary>
	/// On a failed or empty reply, input is unblocked and the button is re-enabled so the player
	/// can retry. On success, SetOpponenent replaces the cached opponent, its enemy panels and the
	/// reroll price, and then the brawl lookup refreshes the in-brawl badge.
	/// </summary>
	void OnNewOpponent(ServerObjects.ServerObj_Response response)
	{
		if (response == null || !response.success || response.oppData == null)
		{
			LoadingManager.Instance.DisableInputBlocker();
			m_NewEnemyButton.interactable = true;
			return;
		}
		SetOpponenent(response);
		BrawlManager.Instance.GetBrawl((Brawl brawl) =>
			{
				if (brawl == null)
				{
					// With no brawl, the in-brawl badge keeps whatever state the previous opponent
					// left.
					m_NewEnemyButton.interactable = true;
					return;
				}
				m_InYourBrawl.SetActive( brawl.users.Any(x => x.userID == m_CachedOppData[ 0 ].userID) );
				// The button is re-enabled once the brawl lookup returns, whether or not it
				// returns a brawl.
				m_NewEnemyButton.interactable = true;
			} );
		// Input is released right away, without waiting for the brawl lookup; only the reroll
		// button waits for it.
		LoadingManager.Instance.DisableInputBlocker();
	}

	void UpdateNewOppCost( int refreshCount )
	{
		// The server's refresh count drives the price, so each reroll can change what the next one
		// costs.
		m_RefreshCost = BrawlManager.CalculateNewOpponentCost( refreshCount );
		m_NewEnemyCost.text = m_RefreshCost.ToString();
	}

	/// <summary>
	/// Rebuilds the enemy panels and the enemy power total from the first cached opponent. Units
	/// that are null, have INVALID_ID as class, or have an unknown class are skipped, and panels
	/// are filled at m_EnemyUnits.Count so the shown units stay packed from index 0.
	/// </summary>
	void UpdateEnemies()
	{
		//reset the stuff to zero first
		for( int i=0; i < m_EnemyPanels.Length; i++ )
		{
			m_EnemyPanels[i].gameObject.SetActive(false);
		}
		m_EnemyUnits.Clear();

		// With no unit table, every enemy panel stays hidden and the power total text is left as
		// it was.
		if( m_CachedOppData[0].units == null )
		{
			return;
		}

		int powerTotal = 0;
		foreach (ServerObjects.pvpUnitObj u in m_CachedOppData[0].units.Values)
		{
			if (u != null && u.classID != INVALID_ID)
			{
				GSCharacter gsChar = GSCharacter.ByClassID(u.classID);
				if (gsChar == null) 
				{
					continue;
				}
				bool hasMaxExp = false;
				int exp = u.exp;
				int rank = u.rank;
				if (m_Tournament != null)
				{
					// replace the character stats with an artificial character that respects the tournament rank and level restrictions
					rank = Mathf.Min(m_Tournament.GetRankForRarity(gsChar.rarity), rank);
					int maxExp = m_Tournament.GetExpForRarity(gsChar.rarity);
					if (exp >= maxExp)
					{
						exp = maxExp;
						hasMaxExp = true;
					}
				}
				Character c = Character.FromCharacter(gsChar, exp, rank, u.unitID);
				if( u.unitKeys != null )
				{
					c.unitKeys = u.unitKeys;
				}
				m_EnemyPanels[m_EnemyUnits.Count].gameObject.SetActive(true);

				// Each unit's power is rounded before it is summed, so the total matches the shown
				// numbers; 1234.6 and 987.4 show as 1235 and 987 and total 2222.
				int power = Mathf.RoundToInt(c.displayPower);
				m_EnemyPanels[m_EnemyUnits.Count].Setup(c);
				m_EnemyPanels[m_EnemyUnits.Count].m_HeroPower.text = power.ToString();

				if (m_Tournament != null)
				{
					m_EnemyPanels[m_EnemyUnits.Count].SetLevel(c.rarity, c.level, (c.level >= m_Tournament.GetLevelForRarity(c.rarity)));
				}
				
				m_EnemyPanels[m_EnemyUnits.Count].Unselect();
				
				powerTotal += power;

				m_EnemyUnits.Add(c);
			}
		}
		m_OpponentPowerTotal.text = powerTotal.ToString();
	}

	// called by UI button events
	public void ButtonClearSlot(int slotIndex)
	{
		Character unit = m_SelectedUnits[slotIndex];

		if (unit == null)
		{
			return;
		}

		if (!m_HeroPanelData.ContainsKey(unit.unitID))
		{
			Debug.LogError(string.Format("MapHeroPicker.ButtonClearSlot: Trying to clear slot filled by a unit with an ID({0}) " +
			                                  "which does not exist in the list of owned units.", unit.unitID));
			return;
		}

		// we have to check if the button is active first
		// because the event trigger component forwards events to the parent
		if (!m_SelectedPanels[slotIndex].m_Selected.activeSelf)
		{
			for (int i = 0; i < m_SelectedPanels.Length; i++)
			{
				m_SelectedPanels[i].Unselect();
			}
			m_SelectedPanels[slotIndex].Select();
		}
		else
		{
			// play sound cue
			AudioManager.Instance.PlaySoundAndForget("ui_loadout_hero_drop");

			// reactivate placeholder
			GetComponent<ScaleBounce>().m_TargetTransforms[slotIndex].gameObject.SetActive(true);

			// clear out portrait
			m_SelectedPanels[slotIndex].m_CharacterPortrait.m_CharacterImage.SetSprite("PvP_Empty_Slot");
			m_SelectedPanels[slotIndex].m_CharacterPortrait.m_RarityImage.gameObject.SetActive(false);
			m_SelectedPanels[slotIndex].m_HeroPower.transform.parent.gameObject.SetActive(false);
			m_SelectedPanels[slotIndex].m_MaxLevel.gameObject.SetActive(false);
			m_SelectedPanels[slotIndex].m_LevelText.SetActive(false);
			m_SelectedPanels[slotIndex].Unselect();
			m_SelectedPanels[slotIndex].InvalidateCharacter();

			m_SelectedUnits[slotIndex] = null;

			// Clearing the slot and then rebuilding the selection makes the unit show again in the
			// roster.
			UpdateSelectedHeroes();
		}
	}

	/// <summary>
	/// Turns a drag that begins on a filled slot into carrying that unit. The unit is captured
	/// before ButtonClearSlot empties the slot. Selecting first lets ButtonClearSlot take its
	/// clearing branch instead of just highlighting. The captured unit is then picked up as if it
	/// had been dragged from the roster.
	/// </summary>
	void OnWindowDrag(int slotIndex)
	{
		Character unitCache = m_SelectedUnits[slotIndex];

		if (unitCache == null)
		{
			return;
		}

		if (!m_HeroPanelData.ContainsKey(unitCache.unitID))
		{
			Debug.LogError(string.Format("MapHeroPicker.OnWindowDrag: Trying to clear slot filled by a unit with an ID({0}) " +
			                                  "which does not exist in the list of owned units.", unitCache.unitID));
			return;
		}

		AudioManager.Instance.PlaySoundAndForget("ui_loadout_hero_pickup");
		m_SelectedPanels[slotIndex].Select();
		ButtonClearSlot(slotIndex);
		UnitDragStartEvent(unitCache, 0);
	}
	#endregion

	#region Callback Events
	/// <summary>
	/// Marks the roster entry as selected and refilters so the unit disappears from the list while
	/// it is carried. Scrolling is turned off so that pointer motion moves only the tile. The call
	/// to Update at the end places the tile under the pointer on the same frame instead of one
	/// frame later.
	/// </summary>
	void UnitDragStartEvent(Character character, int unitIndex)
	{
		m_HeroPanelData[character.unitID].SetSelected(true);
		m_ScrollBox.ApplyFilter( (dataSource) =>
			{
				return ScrollBoxFilter( dataSource );
			} );
		m_ScrollBox.scrollRect.enabled = false;

		m_DraggableUnitTile.InitializeStaticCharacter(character, string.Empty);
		ZoopAnimation.StartZoop(m_DraggableUnitTile.gameObject, true);

		m_DraggingUnitID = character.unitID;

		// play audio
		AudioManager.Instance.PlaySoundAndForget("ui_loadout_hero_pickup");

		Update();
	}
	/// <summary>
	/// A long press on a roster unit opens its hero info menu; a null character does nothing.
	/// </summary>
	void UnitHoldEvent(Character character, int unitIndex)
	{
		if (character != null)
		{
			VillageManager.Instance.OpenMenu<Menu_HeroInfo>(VillageManager.MenuType.Menu_HeroInfo, delegate(Menu_HeroInfo menu)
			{
				menu.Setup(character, false);
			});
		}
	}

	void UnitDroppedEvent()
	{
		// FindIndex returns -1 when the pointer is over no slot or no enemy panel, which picks the
		// branch below.
		int panelIndex = System.Array.FindIndex(m_SelectedPanels, x => Core.Util.ScreenRectForRectTransform(x.transform as RectTransform, null).Contains(Input.mousePosition));
		int enemyIndex = System.Array.FindIndex(m_EnemyPanels, x => Core.Util.ScreenRectForRectTransform(x.transform as RectTransform, null).Contains(Input.mousePosition));

		// add character to the menu
		if (panelIndex >= 0)
		{
			// Dropping on a slot overwrites whatever it held. LoadUnit's selection rebuild then
			// returns the replaced unit to the roster.
			LoadUnit(panelIndex, m_HeroPanelData[m_DraggingUnitID].Character);

			// play sound cue
			AudioManager.Instance.PlaySoundAndForget("ui_loadout_hero_drop");
			AudioManager.Instance.PlaySoundAndForget("ui_loadout_hero_assign");
		}
		else
		{
			// Dropping anywhere else puts the unit back in the roster by clearing its mark and
			// refiltering.
			m_HeroPanelData[m_DraggingUnitID].SetSelected(false);
			m_ScrollBox.ApplyFilter( (dataSource) =>
				{
					return ScrollBoxFilter( dataSource );
				} );

			// play sound cue
			AudioManager.Instance.PlaySoundAndForget("ui_loadout_hero_drop");

			// show the enemies tooltip if dropped on the enemy
			if (enemyIndex >= 0)
			{
				Tooltip.Get().OpenTooltip("PvpEnemies");
			}
		}

		ZoopAnimation.StartZoop(m_DraggableUnitTile.gameObject, false);

		// Clearing the ID ends the dragging state that Update checks, before scrolling is turned
		// back on.
		m_DraggingUnitID = INVALID_ID;
		UpdateUnitScrollRect();
	}

	/// <summary>
	/// Turns scrolling back on and pulls the scroll position back into the 0 to 1 range; for
	/// example, an overscrolled 1.2 becomes 1 after the roster changes size.
	/// </summary>
	void UpdateUnitScrollRect()
	{
		m_ScrollBox.scrollRect.enabled = true;
		m_ScrollBox.scrollRect.horizontalNormalizedPosition = Mathf.Clamp01(m_ScrollBox.scrollRect.horizontalNormalizedPosition);
	}
	/// <summary>
	/// Puts a Character in a slot: it stores the unit, hides the slot's placeholder, sets up the
	/// panel with OnPlayerUnitHold as its hold callback, and writes the rounded power. In a
	/// tournament it also shows the level against the rarity's cap. It ends with
	/// UpdateSelectedHeroes so the roster, totals and start button follow.
	/// </summary>
	void LoadUnit(int selectionIndex, Character c)
	{
		m_SelectedUnits[selectionIndex] = c;

		GetComponent<ScaleBounce>().m_TargetTransforms[selectionIndex].gameObject.SetActive(false);

		m_SelectedPanels[selectionIndex].m_CharacterPortrait.m_RarityImage.gameObject.SetActive(true);
		m_SelectedPanels[selectionIndex].AdvancedSetUp(selectionIndex, c, null, null, OnPlayerUnitHold);
		m_SelectedPanels[selectionIndex].m_HeroPower.transform.parent.gameObject.SetActive(true);

		m_SelectedPanels[selectionIndex].Unselect();
		
		m_SelectedPanels[selectionIndex].m_HeroPower.text = Mathf.RoundToInt(c.displayPower).ToString();

		if (m_Tournament != null)
		{
			m_SelectedPanels[selectionIndex].SetLevel(c.rarity, c.level, (c.level >= m_Tournament.GetLevelForRarity(c.rarity)));
		}

		UpdateSelectedHeroes();
	}
	#endregion

	public void Initialize( ServerObjects.ServerObj_Response opponentData, TournamentEvent tournament = null )
	{
		// A tournament that is not a GSTournamentEvent leaves m_Tournament null, so the screen
		// runs in normal PvP mode.
		m_Tournament = tournament as GSTournamentEvent;

		// check if we're in trainer battles
		int numPlacementMatchesComplete = 0;
		// Counts the placement-match keys the user already owns. Outside tournaments, having fewer
		// than all of them means the player is still placing; with 3 keys and 2 owned, the fake
		// teams for stage 2 are used.
		for (int i = 0; i < PvpDB.s_PlacementMatchkeys.Length; i++)
		{
			if (BlitzHelper.currentUser.keys.ContainsKey( PvpDB.s_PlacementMatchkeys[i] ))
			{
				++numPlacementMatchesComplete;
			}
		}
		bool inPlacementMatches = (null == m_Tournament && numPlacementMatchesComplete < PvpDB.s_PlacementMatchkeys.Length);
		if (inPlacementMatches)
		{
			// grab the CMS-specified trainer teams and replace the enemies with ones we can beat
			PvpDB.ReplaceEnemiesWithFakes( ref opponentData.oppData, numPlacementMatchesComplete );
		}

		SetOpponenent(opponentData);
		// Rerolling is offered only in normal PvP after placement is done.
		m_NewEnemyButtonFrame.SetActive( null == m_Tournament && false == inPlacementMatches );
		m_DraggableUnitTile.gameObject.SetActive(false);

		m_PlayerName.text = BlitzHelper.currentUser.GetUsername();
		m_PlayerGuild.text = GetPlayerGuildText();
		SetupPlayerGuildFlag();

		// In a tournament with a known state, the tournament's personal trophies are shown;
		// otherwise the account's PvP trophies are shown.
		m_PlayerTrophyCount.text = (null != m_Tournament && null != TournamentEvent.currentState) ? TournamentEvent.currentState.personalTrophies.ToString() : BlitzHelper.currentUser.pvpTrophies.ToString();

		// first initialize the player avatar
		if( m_PlayerAvatarContainer )
		{
			PlayerAvatar avatar = PlayerAvatar.Instantiate( m_PlayerAvatarContainer );
			avatar.SetupForLocalUser( true );
		}
		
		// set the trophy icon based on the mode we're in
		string trophyIconName = UI.Util.GetPVPTrophyIcon(m_Tournament != null);
		m_PlayerTrophies.SetSprite(trophyIconName);
		m_OpponentTrophies.SetSprite(trophyIconName);

		if (null == m_Tournament)
		{
			m_PlayerTrophiesTooltip.SetTooltip("ArenaTrophy");
			m_OpponentTrophiesTooltip.SetTooltip("ArenaTrophy");
		}
		else
		{
			m_PlayerTrophiesTooltip.SetTooltip("TournamentTrophies");
			m_OpponentTrophiesTooltip.SetTooltip("TournamentTrophies");
		}

		// A multiplier of 1.25 shows the bonus panel with "25%"; 1.0 or lower hides the panel.
		m_DefendersBonus = (m_Tournament != null) ? m_Tournament.powerMultiplier : GSProperties.ByIdAsFloat("pvp opponent power multiplier");
		m_DefendersBonusPanel.SetActive(m_DefendersBonus > 1.0f);
		m_DefendersBonusText.text = Mathf.RoundToInt(100.0f * (m_DefendersBonus - 1)) + "%";

		// CACHE HEROES IN SIDEQUESTS
		List<ServerObjects.UserSideQuest> userSideQuests = SideQuestManager.Instance.GetCachedUserSideQuests();
		// Collects unit IDs from side quests that are not complete and whose end timestamp is
		// still in the future; null quests and quests with no units add nothing.
		List<int> heroesInSideQuests = userSideQuests == null ? new List<int>() : userSideQuests.SelectMany(x => x != null && x.units != null && x.complete == 0 && x.endTS - DBTimeHelper.GetCurrentDBTimestamp() > 0 ? x.units : new int[] { }).ToList();

		// The roster is built before slots are restored because the restore looks units up in
		// m_HeroPanelData.
		InitHeroes( userSideQuests, heroesInSideQuests );

		// load persistent unit selection
		for (int i = 0; i < m_SelectedUnits.Length; ++i)
		{
			m_SelectedUnits[i] = null;
			
			int initialUnitID = INVALID_ID;
			string key = (m_Tournament == null ? REMEMBER_SELECTED_UNIT_KEY : REMEMBER_TOURNAMENT_UNIT_KEY);
			
			initialUnitID = PlayerPrefs.GetInt(string.Format(key, i), INVALID_ID);
			
			// dont add the hero if it is out on a quest
			if (initialUnitID == INVALID_ID || heroesInSideQuests.Contains(initialUnitID))
			{
				continue;
			}
			
			Character unit = null;
			BlitzHelper.currentUser.units.TryGetValue(initialUnitID, out unit);
			if (null == unit)
			{
				continue;
			}

			if (null == m_Tournament)
			{
				MapHeroPanelData heroPanel = null;
				// since the global hero ID is unique to the account you can more or less use it as a hash to directly centralize the remembered unit to its entry in the list
				m_HeroPanelData.TryGetValue(unit.unitID, out heroPanel);
				if (null != heroPanel)
				{
					LoadUnit(i, heroPanel.Character);
				}
			}
			else
			{
				// for tournaments we can't restrict access to units that are eligible for a tournament
				foreach (MapHeroPanelData panel in m_HeroPanelData.Values)
				{
					if (panel.Character.classID == unit.classID)
					{
						LoadUnit(i, panel.Character);
						break;
					}
				}
			}
			
		}

		// find out if the selected slot is locked or not
		for(int i = 0; i < m_SelectedUnits.Length; i++)
		{
			// reset selected slots to empty and enable everything
			if (m_SelectedUnits[i] == null)
			{
				// remove all data from window
				m_SelectedPanels[i].m_HeroPower.transform.parent.gameObject.SetActive(false);
				GetComponent<ScaleBounce>().m_TargetTransforms[i].gameObject.SetActive(true);
				m_SelectedPanels[i].m_CharacterPortrait.m_RarityImage.gameObject.SetActive(false);
				m_SelectedPanels[i].m_CharacterPortrait.m_CharacterImage.SetSprite("PvP_Empty_Slot");

				// update pet display
				m_SelectedPanels[i].UpdatePetDisplay();
			}

			m_SelectedPanels[i].Unselect();
		}

		UpdateSelectedHeroes();	

		LoadingManager.Instance.DisableInputBlocker();

		// The opponent avatar is built from the first cached opponent's avatar class and level.
		if( m_OpponentAvatarContainer )
		{
			PlayerAvatar avatar = PlayerAvatar.Instantiate( m_OpponentAvatarContainer );
			avatar.SetupForRemoteUser( m_CachedOppData[ 0 ].avatarClassID, m_CachedOppData[ 0 ].level );
		}

		// The badge is hidden first, so that while the lookup is pending it does not keep showing
		// a state from earlier use.
		m_InYourBrawl.SetActive( false );
		if( m_Tournament == null )
		{
			BrawlManager.Instance.GetBrawl((Brawl brawl) =>
				{
					m_InYourBrawl.SetActive( brawl != null && brawl.users.Any(x => x.userID == m_CachedOppData[ 0 ].userID) );
				} );
		}
	}

	// Broke this out to enable setting the opponenent as background logic while the UI is still loading. 
	void SetOpponenent(ServerObjects.ServerObj_Response opponentData)
	{
		foreach( var o in opponentData.oppData )
		{
			if( o.pets != null )
			{
				o.pets = o.pets.Select(Pet.FromServer).ToList();
			}
		}
		BattleInitData.potentialOpponentsData = opponentData.oppData.ToList();

		m_CachedOppData = opponentData.oppData;

		// A blank username shows the localized unknown-user text instead of an empty label.
		if (Str.IsEmpty(m_CachedOppData[0].username))
		{
			m_OpponentName.text = I2.Loc.ScriptLocalization.TXT_SCRIPTS_Generic_UnknownUser;
		}
		else
		{
			m_OpponentName.text = GameUtil.DecodeNonAsciiString(m_CachedOppData[0].username);
		}
		m_OpponentGuildName.text = GetOpponentGuildText( m_CachedOppData[ 0 ] );
		m_OpponentTrophyCount.text = m_CachedOppData[0].numTrophies.ToString();
		SetupOpponentGuildFlag( m_CachedOppData[ 0 ] );

		UpdateEnemies();
		UpdateNewOppCost( opponentData.refreshCount );
	}

	/// <summary>
	/// Fills the roster. Units are sorted by ascending displayPower and walked backwards, so
	/// entries are created strongest first: powers 500, 800 and 650 become 800, 650, 500, and
	/// idCounter numbers them 0, 1, 2.
	/// </summary>
	void InitHeroes(List<ServerObjects.UserSideQuest> userSideQuests, List<int> heroesInSideQuests)
	{
		m_ScrollBox.Clear();

		int idCounter = 0;
		List<Character> unitList = BlitzHelper.currentUser.units.Values.OrderBy( x => x.displayPower ).ToList();
		for( int i = unitList.Count - 1; i >= 0; i-- )
		{
			Character c = unitList[ i ];
			int heroID = c.unitID;

			bool hasMaxExp = false;
			if (m_Tournament != null)
			{
				// replace the character stats with an artificial character that respects the tournament rank and level restrictions
				int rank = Mathf.Min(m_Tournament.GetRankForRarity(c.rarity), c.rank);
				int maxExp = m_Tournament.GetExpForRarity(c.rarity);
				hasMaxExp = c.GetExperience() >= maxExp;
				// Passing -1 gives the copy its own temporary negative unitID, so the keys in
				// m_HeroPanelData stay unique.
				Character unitCopy = Character.FromCharacter(GSStaticData<GSCharacter>.ByID(c.id), Mathf.Min(c.GetExperience(), maxExp), rank, -1);

				for(int awakenLevel =1; awakenLevel <= c.awakenedLevel; awakenLevel++)
				{
					unitCopy.AddUnitKey(AwakenDB.s_AwakenKeys[awakenLevel]);
				}

				c = unitCopy;
			}
			
			MapHeroPanelData data = new MapHeroPanelData( idCounter, c,
				                        ButtonUnitSelected,
				                        UnitDragStartEvent,
				                        UnitHoldEvent );
			data.SetupType = MapHeroPanelData.SetupFunction.Advanced;
			m_HeroPanelData.Add( c.unitID, data );

			idCounter++;

			// check all side quests for the hero ID
			int indexOfHeroInSideQuest = heroesInSideQuests.FindIndex(x => x == heroID);

			// if we find it in a sidequest
			if (indexOfHeroInSideQuest > -1)
			{
				Debug.Log("Away in quest!!! " + heroID);
				// get the usersidequest with the index
				ServerObjects.UserSideQuest uSideQuest = userSideQuests.FirstOrDefault(x => x != null && x.units != null && x.units.Contains(heroID));
				if (uSideQuest != null)
				{
					data.SetSideQuest(uSideQuest);
					Debug.Log("Got heroSideQuest");
				}
				else
				{
					Debug.Log("Couldn't find userSideQuest where the hero is WTF");
				}
			}
			
			if (null != m_Tournament)
			{
				// enforce the tournament stat rules here
				data.SetPowerOverrides(c.rarity, c.level, hasMaxExp);
			}

			// check if this unit is selected already, if so, make sure to set it as selected
			foreach (Character character in m_SelectedUnits)
			{
				if (null != character && character.unitID == c.unitID)
				{
					data.SetSelected(true);
					break;
				}
			}
		}
		m_ScrollBox.ApplyFilter( (dataSource) =>
			{
				return ScrollBoxFilter( dataSource );
			} );
		m_ScrollBox.AddItems( m_HeroPanelData.Values.ToList(), m_UnitPanelPrefab.gameObject, false );
		
		// The list starts scrolled to its beginning, where the strongest units are created.
		m_ScrollBox.scrollRect.horizontalNormalizedPosition = 0.0f;
	}

	/// <summary>
	/// Rebuilds every roster mark from scratch: all entries are cleared, then those whose unitID
	/// sits in a slot are marked. This drops marks left by units that have just left a slot. It
	/// then refilters, totals the rounded power of the slots, and enables the start button once at
	/// least MIN_UNITS slots are filled.
	/// </summary>
	void UpdateSelectedHeroes()
	{
		foreach (MapHeroPanelData panelData in m_HeroPanelData.Values)
		{
			panelData.SetSelected(false);
		}

		foreach (Character c in m_SelectedUnits)
		{
			if( c != null )
			{
				MapHeroPanelData panelData = null;
				if (m_HeroPanelData.TryGetValue(c.unitID, out panelData))
				{
					panelData.SetSelected(true);
				}
			}
		}

		m_ScrollBox.ApplyFilter( (dataSource) =>
			{
				return ScrollBoxFilter( dataSource );
			} );

		int playerPowerTotal = 0;
		int num = 0;
		for (int i = 0; i < m_SelectedUnits.Length; ++i)
		{
			Character unit = m_SelectedUnits[i];
			if (unit != null)
			{
				int power = Mathf.RoundToInt(unit.displayPower);
				playerPowerTotal += power;
				++num;
			}
		}
		m_PlayerPowerTotal.text = playerPowerTotal.ToString();
		m_ScrollBox.scrollRect.horizontalNormalizedPosition = Mathf.Clamp01( m_ScrollBox.scrollRect.horizontalNormalizedPosition );

		bool canEnterMatch = (num >= MIN_UNITS);
		// Disabling the component, rather than setting interactable, blocks presses, and the
		// greyscale shows that state.
		m_StartGameButton.enabled = canEnterMatch;
		m_StartGameButton.GetComponent<UIDesaturater>().SetGreyscaled(!canEnterMatch);

		if( m_FightButtonEventFX != null )
		{
			m_FightButtonEventFX.SetActive( false );
			if( canEnterMatch )
			{
				List<ProgressionEvent> progressionEvents = GSSchedule.GetPhaseAll<ProgressionEvent>( ScheduleState.MainPhase );
				for( int i = 0; i < progressionEvents.Count; i++ )
				{
					var hasActionsRemaining = progressionEvents[i].GetProgress().DailyActions.HasActionsRemaining;
					if( progressionEvents[ i ].progressionType == GSProgressionEvent.ProgressionType.pvp_kills &&
					    progressionEvents[ i ].actionButtonHasFX && hasActionsRemaining )
					{
						m_FightButtonEventFX.SetActive( true );
						break;
					}
				}
			}
		}
	}

	/// <summary>
	/// A tap on a roster unit puts it in the first empty slot; when all slots are full, nothing
	/// happens.
	/// </summary>
	private void ButtonUnitSelected(Character c, int unitIndex)
	{
		for (int i = 0; i < m_SelectedUnits.Length; ++i)
		{
			Character unit = m_SelectedUnits[i];
			if (unit == null)
			{
				LoadUnit(i, c);
				AudioManager.Instance.PlaySoundAndForget("ui_loadout_hero_drop");
				AudioManager.Instance.PlaySoundAndForget("ui_loadout_hero_assign");
				UpdateUnitScrollRect();
				return;
			}
		}
	}

	/// <summary>
	/// A long press on a slot ends the pending touch so it does not turn into a drag afterwards.
	/// </summary>
	void OnPlayerUnitHold(Character character, int index)
	{
		m_InTouch = false;
	}

	// called by UI button event in editor
	public void StartBattle()
	{
		// The button sound plays even when the press is then ignored.
		AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);

		if (m_MatchStarted)
			return;

		// go through list of units to see if there are any 
		bool noUnits = true;
		for (int i = 0; i < m_SelectedUnits.Length; ++i)
		{
			if (m_SelectedUnits[i] != null)
			{
				noUnits = false;
				break;
			}
		}

		// dont start if there are no units to start the match
		if (noUnits)
			return;

		m_MatchStarted = true;

		// The defender bonus is applied to the enemy Characters only at this point, after the
		// displayed powers were computed.
		foreach( var u in m_EnemyUnits )
		{
			u.multiplier = m_DefendersBonus;
		}

		if( m_Tournament == null )
		{
			StartPVP();
		}
		else
		{
			StartTournament();
		}
	}

	/// <summary>
	/// Registers the chosen units and their rounded powers as the player's defender team, then asks
	/// the server to start a match against the first cached opponent.
	/// </summary>
	void StartPVP()
	{
		List<int> powerSet 			= new List<int>();
		List<int> selectedHeroIDsTmp = new List<int>();

		foreach (var unit in m_SelectedUnits)
		{
			if (unit != null)
			{
				selectedHeroIDsTmp.Add(unit.unitID);
				powerSet.Add(Mathf.RoundToInt(unit.displayPower));
			}
		}

		ServerManager.Instance.SendMSG_pvpSetPVPDefender(selectedHeroIDsTmp, powerSet);
		ServerObjects.pvpOppData opponent = m_CachedOppData[ 0 ];
		ServerManager.Instance.SendMSG_pvpStartMatch(opponent.userID, OnPVPStartMatch);
	}

	void OnPVPStartMatch(ServerObjects.ServerObj_Response respObj)
	{
		// A pvpID of 0 counts as the server refusing the match, so no battle is started.
		if (respObj.pvpID == 0)
		{
			return;
		}

		// An empty enemy list stops the battle even after the server confirmed it.
		if (m_EnemyUnits == null || m_EnemyUnits.Count == 0)
		{
			Debug.LogError("[menu_PvpMatchFound.cs]: ERROR! a server-confirmed battle is starting with an empty list of enemies.");
			return;
		}
		List<Character> attackers = new List<Character>();
		List<int>       actualUnitIDs = new List<int>();

		// assemble the list of user-selected attackers, then call the 'char ready for battle' method to get fully formed characters.
		foreach( var unit in m_SelectedUnits )
		{
			if( unit != null )
			{
				attackers.Add( unit );
				actualUnitIDs.Add( unit.unitID );
			}
		}

		ServerObjects.pvpOppData opponent = m_CachedOppData[ 0 ];
		AnalyticsManager.Instance.DoBattleStart( respObj, null, "pvp", opponent.userID, actualUnitIDs );
		BattleStart.StartMultBattle( attackers, m_EnemyUnits, respObj.stealTokenCounts, respObj.pvpID, opponent );
	}

	/// <summary>
	/// Slots hold capped copies, so each one is mapped back to the owned unit of its class for the
	/// IDs sent to the server. These IDs are kept in the callback closure for analytics.
	/// </summary>
	void StartTournament()
	{
		List<int> defenderIds = new List<int>();
		foreach (var unit in m_SelectedUnits)
		{
			if (unit != null)
			{
				Character c = BlitzHelper.currentUser.GetUnitByClassID( unit.classID );
				if( c != null )
				{
					defenderIds.Add( c.unitID );
				}
			}
		}

		ServerObjects.pvpOppData opponent = m_CachedOppData[ 0 ];
		ServerManager.Instance.SendMSG_tournamentStartMatch( opponent.userID, 
			defenderIds, 
			(ServerObjects.ServerObj_Response resp) =>
			{
				OnTournamentStart(resp, defenderIds);
			} );
	}

	void OnTournamentStart(ServerObjects.ServerObj_Response respObj, List<int> actualHeroIDs)
	{
		// A non-empty error string or a non-zero error code counts as failure.
		if (Str.IsEmpty(respObj.error) == false || respObj.errorCode != 0)
		{
			Debug.LogError("menu_PvpMatchFound.OnTournamentStart() Failed to start match " + respObj.error + " " + respObj.errorCode);
			return;
		}

		List<Character> attackers = new List<Character>();

		// assemble the list of user-selected attackers, then call the 'char ready for battle' method to get fully formed characters.
		foreach( var unit in m_SelectedUnits )
		{
			if( unit != null )
			{
				attackers.Add( unit );
			}
		}

		ServerObjects.pvpOppData opponent = m_CachedOppData[ 0 ];
		AnalyticsManager.Instance.DoBattleStart( respObj, null, "tournament", opponent.userID, actualHeroIDs );
		BattleStart.StartTournamentBattle( attackers, m_EnemyUnits, respObj.stealTokenCounts, opponent, m_Tournament.mapID );
	}

	string GetPlayerGuildText()
	{
		LocalUser user = BlitzHelper.currentUser;
		// A guild is shown only when the guild, its info and a non-zero guild ID are all present.
		if (user.guild != null && user.guild.guildInfo != null && user.guild.guildInfo.guildID != 0)
			return user.guild.guildInfo.name;
		else
			return "TXT_SCRIPTS_Generic_NoGuild".Localize();
	}

	void SetupPlayerGuildFlag()
	{
		LocalUser user = BlitzHelper.currentUser;
		if (user.guild != null && user.guild.guildInfo != null && user.guild.guildInfo.guildID != 0)
		{
			string flagName = VillageManager.Instance.GetGuildFlag(user.guild.guildInfo.flag);
			m_PlayerGuildFlag.SetSprite( flagName );
			m_PlayerGuildFlag.gameObject.SetActive(true);
			m_PlayerNoGuildIcon.SetActive(false);
		}
		else
		{
			m_PlayerGuildFlag.gameObject.SetActive(false);
			m_PlayerNoGuildIcon.SetActive(true);
		}
	}

	/// <summary>
	/// The opponent's guild name is shown only with a non-zero guild ID and a non-empty name, while
	/// the flag below needs only the ID.
	/// </summary>
	string GetOpponentGuildText( ServerObjects.pvpOppData opponent )
	{
		if( opponent.guildID != 0 && !string.IsNullOrEmpty(opponent.guildName) )
		{
			return opponent.guildName;
		}
		else
		{
			return "TXT_SCRIPTS_Generic_NoGuild".Localize();
		}
	}

	void SetupOpponentGuildFlag( ServerObjects.pvpOppData opponent )
	{
		if( opponent.guildID != 0 )
		{
			string flagName = VillageManager.Instance.GetGuildFlag( opponent.guildFlag );
			m_OpponentGuildFlag.SetSprite( flagName );
			m_OpponentGuildFlag.gameObject.SetActive(true);
			m_OpponentNoGuildIcon.SetActive(false);
		}
		else
		{
			m_OpponentGuildFlag.gameObject.SetActive(false);
			m_OpponentNoGuildIcon.SetActive(true);
		}
	}

	#region Info Popup
	void OnInfoButtonClicked()
	{
		m_PropertyTooltipZoop.ZoopEvent(true);
	}
	#endregion

	// filter hero selection list from scroll box to remove any selected heroes
	private bool ScrollBoxFilter(ScrollBox2DataSource dataSource)
	{
		MapHeroPanelData panelData = dataSource as MapHeroPanelData;
		if (panelData == null)
		{
			return false;
		}
		return !panelData.Selected;
	}

	/// <summary>
	/// Refreshes the pet display on the first slot whose unit owns the activated pet.
	/// </summary>
	private void OnPetActivated(Pet pet, string source)
	{
		for (int i = 0; i < m_SelectedPanels.Length; ++i)
		{
			Character character = m_SelectedPanels[i].GetCharacter();
			if (null != character && pet.unitID == character.unitID)
			{
				m_SelectedPanels[i].UpdatePetDisplay();
				break;
			}
		}
	}

	// called by unity scene
	public void ChangeTopConfig()
	{
		// Shows the village top bar with this menu's layout of readouts, if the VillageManager
		// instance exists.
		if (null != VillageManager.Instance)
		{
			VillageManager.Instance.SetTopVisible(true, false, true, false, false, false, false, false, false, false, ReadoutEvent.ReadoutCategory.defaulted);
		}
	}
}
