/*
 * Runs a side quest team picker: the player fills up to the quest's hero count of slots
 * (m_PlayerUnits) with owned heroes, shown as MapHeroPanelData entries in a scroll box. Heroes
 * move by tapping a list entry (ButtonUnitSelected), dragging a list entry or a filled slot, or
 * with ButtonAutoTeam. Initialize must run first: it resets the slots, gives slots their
 * requirements and builds the hero list through InitHeroes. m_SelectedUnits (slot to unit ID) and
 * the panel data's Selected flags are kept in step by LoadUnit and UnLoadUnit, and the scroll box
 * filter hides every Selected hero. Each load or clear recomputes total power, the success
 * percentage against the quest's power and whether the start button is enabled.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Core;
using ServerObjects;
using Debug = UnityEngine.Debug;

public class submenu_sideQuestTeamSelect : SubMenu
{
    /// <summary>
    /// Marks an empty slot in m_SelectedUnits and no dragged hero in m_DraggingUnitIndex. Because
    /// it equals -1, it is also compared against FindIndex results, which return -1 when nothing
    /// matches.
    /// </summary>
    public readonly static int INVALID_ID = -1;
    /// <summary>
    /// UpdateCount needs at least this many filled slots before the start button is enabled.
    /// </summary>
    public readonly static int MIN_UNITS = 1;
    public readonly static int MAX_UNITS = 6;
    public readonly static int MAX_SELECTABLE_UNITS = 6;

    #region Public Variables
    public Button m_StartGameButton = null;
    /// <summary>
    /// Indexed by slot: holds the unit ID placed in that slot, or INVALID_ID. Unit IDs index
    /// BlitzHelper.currentUser.units.
    /// </summary>
    public int[] m_SelectedUnits = new int[MAX_SELECTABLE_UNITS];
    public SimpleCharacterPortrait m_DraggableUnitTile;
    #endregion Public Variables

    #region Serialized Private Variables
    [SerializeField]
    private ScrollBox2 m_ScrollBox = null;
    private MapHeroPanel[] m_HeroPanels = new MapHeroPanel[0];
    /// <summary>
    /// Hero list data in display order. The "unitIndex" parameters throughout this class are
    /// indexes into this list, not unit IDs.
    /// </summary>
    private List<MapHeroPanelData> m_HeroPanelData = new List<MapHeroPanelData>();

    [SerializeField]
    public MapHeroPanel m_UnitPanelPrefab = null;
    [SerializeField]
    public MapHeroPanel[] m_PlayerUnits = null;
    [SerializeField]
    public Image m_LeftEdgeGradient = null;
    [SerializeField]
    public Image m_RightEdgeGradient = null;
    [SerializeField]
    public Text m_PowerText = null;
    [SerializeField]
    public Text m_SuccessRateText = null;
    [SerializeField]
    public Text m_StoryText = null;
    [SerializeField]
    public Text m_QuestTitleText = null;
    [SerializeField]
	public TooltipButton storyInfoButton = null;
    [SerializeField]
    public Gradient successGradient = null;
    [SerializeField]
    public GameObject m_Background = null;

    #endregion Serialized Private Variables

    #region Private Variables
    /// <summary>
    /// Index into m_HeroPanelData of the hero being dragged. Update treats any value of zero or
    /// more as an active drag.
    /// </summary>
    private int m_DraggingUnitIndex = INVALID_ID;
    private bool m_Init = false;
    private bool m_Dragging = false;
    private int m_SelectedUnitCount = 0;
    /// <summary>
    /// Where the press on a slot began; Update measures drag distance from here.
    /// </summary>
    private Vector3 m_InitialTouchPosition = Vector3.zero;
    private int m_TutorialUnitID = 0;
    /// <summary>
    /// True from a press on a slot until release. OnUnitHold clears it so that a hold does not
    /// become a drag.
    /// </summary>
    private bool m_InTouch = false;
    private int m_TouchedWindowIndex = INVALID_ID;
    /// <summary>
    /// When set, only slot 0 can be dragged from.
    /// </summary>
    private bool tutorialLock = false;
    private DB.SideQuestDB.SideQuest sideQuest;
    private ServerObjects.UserSideQuest currentQuest;
    public System.Action<ServerObjects.UserSideQuest> fightButtonCb;

    /// <summary>
    /// Predicate handed to the scroll box. Initialize resets it to ScrollBoxFilter, and
    /// ApplyTutorialFilter swaps in the tutorial one.
    /// </summary>
    private System.Func<ScrollBox2DataSource, bool> m_Filter;

    #endregion Private Variables

    #region Public Functions
    public MapHeroPanel[] GetHeroPanels()
    {
        return m_HeroPanels;
    }

    public bool IsInitialized() 
    {
        return m_Init;
    }

    /// <summary>
    /// Takes two taps. If the slot's panel is not marked selected, the first tap only selects it.
    /// Once it is selected, a tap empties the slot, puts the hero back in the list and recomputes
    /// power and success rate.
    /// </summary>
    public void ButtonClearSlot(int slotIndex)
    {
        if (m_SelectedUnits[slotIndex] == INVALID_ID)
        {
            return;
        }

        // The panel index must be found while the slot still holds the unit ID, because the slot
        // is set to INVALID_ID further down.
        int unitIndex = m_HeroPanelData.FindIndex(match => match.GetUnitID() == m_SelectedUnits[slotIndex]);
        if (unitIndex == -1)
        {
            Debug.LogError(string.Format("MapHeroPicker.ButtonClearSlot: Trying to clear slot filled by a unit with an ID({0}) which does not exist in the list of owned units.", m_SelectedUnits[slotIndex]));
            return;
        }

        //Select the right panel if it's not already selected
        if (!m_PlayerUnits[slotIndex].m_Selected.activeSelf && m_SelectedUnits[slotIndex] != INVALID_ID)
        {
            // Every slot is unselected first so that only the tapped slot shows the selection
            // marker.
            for (int i = 0; i < m_PlayerUnits.Length; i++) m_PlayerUnits[i].Unselect();
            m_PlayerUnits[slotIndex].Select();
            return;
        }

        //Unload unit
        Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_loadout_hero_drop");

        // RefreshSlot redraws the slot as empty, showing either its requirement art or the empty
        // sprite with the plus icon.
        RefreshSlot(slotIndex);
        m_SelectedUnits[slotIndex] = INVALID_ID;
        m_SelectedUnitCount--;

        m_Init = false;

        // The panel to deselect is found by the unit that was in the slot.
        MapHeroPanelData panelData = m_HeroPanelData[unitIndex];
        if (panelData != null)
        {
            panelData.SetSelected(false);
            // Clearing Selected and refiltering makes the hero visible in the scroll list again.
            ApplyFilter();
        }

        UpdateCount();

        //reset scroll position
        m_ScrollBox.scrollRect.horizontalNormalizedPosition = 0;

        //power update logic
        int powerForQuest = 0;
        // Sums the rounded displayPower of every slot that is still filled. For example, units of
        // 412.3 and 587.8 add 412 + 588 = 1000.
        for (int i = 0; i < m_SelectedUnits.Length; i++)
        {
            if (m_SelectedUnits[i] != INVALID_ID)
            {
                int unitPower = Mathf.RoundToInt(BlitzHelper.currentUser.units[m_SelectedUnits[i]].displayPower);
                powerForQuest += unitPower;
                // This loop adds each filled slot onto the count; UpdateCount recounts the filled
                // slots before the count is read.
                m_SelectedUnitCount++;
            }
        }
        m_PowerText.text = powerForQuest.ToString();
        float goalPower = DB.SideQuestDB.GetSideQuestById(currentQuest.sideQuestID).power;
        // powerForQuest is cast to float by the division. With 1000 against a quest power of 1600
        // this gives 62.5, truncated to 62%. At 2000 it gives 125, capped at 100.
        float successRate = Mathf.Min(100, ((powerForQuest / goalPower) * 100));
        
        int roundedSuccess = (int)successRate;
        m_SuccessRateText.text = roundedSuccess.ToString() + "%";

        // The gradient is sampled with the raw ratio, not the capped percentage. 1000/1600 samples
        // it at 0.625.
        m_SuccessRateText.color = successGradient.Evaluate(powerForQuest/goalPower);
    }

    #endregion Public Functions

    #region Private Functions
    /// <summary>
    /// Empties one slot and clears the Selected flag on the hero's panel so it shows in the list
    /// again. It does not redraw the slot panel or recompute power.
    /// </summary>
    private void UnLoadUnit(int unitIndex, int selectionIndex, int unitId)
    {
        m_SelectedUnits[selectionIndex] = INVALID_ID;

        Character character = BlitzHelper.currentUser.units[unitId];

        m_HeroPanelData[unitIndex].SetSelected(false);
        ApplyFilter();

        UpdateCount();
    }

    /// <summary>
    /// Recounts the filled slots from m_SelectedUnits, so any earlier changes to
    /// m_SelectedUnitCount are overwritten here. The start button is enabled only when the count
    /// reaches MIN_UNITS and the quest's required characters check passes. Outside the tutorial,
    /// the button is also greyed when disabled.
    /// </summary>
    private void UpdateCount()
    {
        // Keeps the list's scroll position in the 0..1 range after items were hidden or shown by
        // the filter.
        m_ScrollBox.scrollRect.horizontalNormalizedPosition = Mathf.Clamp01(m_ScrollBox.scrollRect.horizontalNormalizedPosition);

        m_SelectedUnitCount = m_SelectedUnits.Count(x => x != INVALID_ID);
        bool validUnitCountToStartMission = m_SelectedUnitCount >= MIN_UNITS;
        validUnitCountToStartMission &= menu_SideQuests.HasRequiredCharactersForTeamSelect(currentQuest);
        m_StartGameButton.enabled = validUnitCountToStartMission;

        if (!IntroTutorialManager.isTutorial)
        {
            m_StartGameButton.GetComponent<UIDesaturater>().SetGreyscaled(!validUnitCountToStartMission);
        }
    }

    /// <summary>
    /// Lifts the hero out of a filled slot when Update sees a drag start on it. The slot is emptied
    /// and a drag begins with that hero, as if it had been picked up from the list.
    /// </summary>
    private void OnWindowDrag(int slotIndex)
    {
        // With tutorialLock set, presses on any slot except the first are ignored.
        if (tutorialLock && slotIndex != 0) return;

        if (m_SelectedUnits[slotIndex] == INVALID_ID)
        {
            return;
        }

        int unitIndex = m_HeroPanelData.FindIndex(match => match.GetUnitID() == m_SelectedUnits[slotIndex]);
        if (unitIndex == -1)
        {
            Debug.LogError(string.Format("MapHeroPicker.OnWindowDrag: Trying to clear slot filled by a unit with an ID({0}) which does not exist in the list of owned units.", m_SelectedUnits[slotIndex]));
            return;
        }

        //Unload unit
        Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_loadout_hero_pickup");

        // The unit ID is read before ButtonClearSlot sets the slot to INVALID_ID.
        int unitId = m_SelectedUnits[slotIndex];
        // Select runs before ButtonClearSlot, whose unload branch is reached only when the slot's
        // m_Selected marker is already active.
        m_PlayerUnits[slotIndex].Select();
        m_PlayerUnits[slotIndex].InvalidateCharacter();
        ButtonClearSlot(slotIndex);
        // Clears the slot and the panel's Selected flag again, even if ButtonClearSlot left early.
        UnLoadUnit(unitIndex, slotIndex, unitId);

        //Update visual state
        Character character = BlitzHelper.currentUser.units[unitId];
        UnitDragStartEvent(character, unitIndex);
    }

    /// <summary>
    /// Starts a drag for a list entry or a lifted slot hero. It marks the panel Selected so the
    /// list hides it, freezes list scrolling, shows the floating tile and stores the panel index
    /// that Update and UnitDroppedEvent read.
    /// </summary>
    private void UnitDragStartEvent(Character character, int unitIndex)
    {
        m_HeroPanelData[unitIndex].SetSelected(true);
        ApplyFilter();

        // Scrolling is turned off so the drag does not also move the list. UpdateUnitScrollRect
        // turns it back on after the drop.
        m_ScrollBox.scrollRect.enabled = false;

        m_DraggableUnitTile.InitializeStaticCharacter(character, string.Empty);
        ZoopAnimation.StartZoop(m_DraggableUnitTile.gameObject);

        m_DraggingUnitIndex = unitIndex;
        Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_loadout_hero_pickup");

        // Calling Update at once places the floating tile under the pointer in the same frame the
        // drag starts.
        Update();
    }

    /// <summary>
    /// A hold on a list entry opens the hero info menu for that character; it does nothing when the
    /// character is null.
    /// </summary>
    private void UnitHoldEvent(Character character, int unitIndex)
    {
        if (character != null)
        {
            VillageManager.Instance.OpenMenu<Menu_HeroInfo>(VillageManager.MenuType.Menu_HeroInfo, (Menu_HeroInfo menu) =>
            {
                menu.Setup(character);
            });
        }
    }

    /// <summary>
    /// Resets the displayed power to 0 and hides the background whenever the menu is disabled.
    /// </summary>
    protected override void OnDisable()
    {
        base.OnDisable();
        m_PowerText.text = "0";
        m_Background.SetActive(false);
    }

    /// <summary>
    /// Shows the background again each time the menu is enabled.
    /// </summary>
    protected override void OnEnable()
    {
        base.OnEnable();
        m_Background.SetActive(true);
    }

    /// <summary>
    /// Runs the drag state machine each frame. A press over a slot is recorded, and a drag out of
    /// the slot starts once the pointer moves far enough. While a hero is being dragged, the tile
    /// follows the pointer and a drop happens on release. Last, the edge gradients are updated to
    /// match the scroll position.
    /// </summary>
    private void Update()
    {
        if(Input.GetMouseButtonDown(0))
        {
            for (int i = 0; i < m_PlayerUnits.Length; i++)
            {
                // Only the first slot whose screen rect holds the pointer is recorded, because of
                // the break below.
                if (Util.ScreenRectForRectTransform(m_PlayerUnits[i].transform as RectTransform, null).Contains(Input.mousePosition))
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
            if (!Input.GetMouseButton(0))
            {
                m_InTouch = false;
            }
            else
            {
                // A drag starts after moving more than 1% of the screen width (19.2 pixels on a
                // 1920-wide screen) or on leaving the slot's rect. m_InTouch is not cleared here,
                // so this check repeats each frame while the press is held. After the first pickup
                // the slot holds INVALID_ID and OnWindowDrag returns early.
                if(Vector3.Distance(Input.mousePosition, m_InitialTouchPosition) > Screen.width * 0.01f || !Util.ScreenRectForRectTransform(m_PlayerUnits[m_TouchedWindowIndex].transform as RectTransform, null).Contains(Input.mousePosition))
                {
                    // Locked slots, set by InitHeroes for class-bound slots, keep their hero and
                    // cannot be dragged from.
                    if(!m_PlayerUnits[m_TouchedWindowIndex].isLocked)
                    {
                        OnWindowDrag(m_TouchedWindowIndex);
                    }
                }
            }
        }

        if (m_DraggingUnitIndex >= 0)
        {
            // Screen-space mouse position divided by the canvas scale gives the tile's anchored
            // position in canvas units.
            m_DraggableUnitTile.GetRectTransform().anchoredPosition = Input.mousePosition / Util.GetCanvasScale(m_DraggableUnitTile.GetRectTransform());
            // Releasing the button ends the drag. UnitDroppedEvent resets m_DraggingUnitIndex, but
            // the rest of this block still runs for the current frame.
            if (!Input.GetMouseButton(0)) UnitDroppedEvent();

            m_Dragging = true;
            for (int i = 0; i < m_PlayerUnits.Length; i++)
            {
                m_PlayerUnits[i].Unselect();
                m_PlayerUnits[i].SetDragging(m_Dragging);
            }
        }
        else
        {
            m_Dragging = false;
            for (int i = 0; i < m_PlayerUnits.Length; i++)
            {
                m_PlayerUnits[i].SetDragging(m_Dragging);
            }
        }

        //Disable edge gradients when there is no enough items to display
        if (m_ScrollBox.scrollRect != null)
        {
            // If the content is narrower than the viewport, nothing can scroll and both gradients
            // are hidden. Otherwise the left one shows once the list has moved away from its
            // start, and the right one shows until it reaches the end.
            if (m_ScrollBox.scrollRect.viewport.rect.width > m_ScrollBox.scrollRect.content.rect.width)
            {
                m_LeftEdgeGradient.gameObject.SetActive(false);
                m_RightEdgeGradient.gameObject.SetActive(false);
            }
            else
            {
                m_LeftEdgeGradient.gameObject.SetActive(m_ScrollBox.scrollRect.normalizedPosition.x > Util.SUPER_LOW_PRECISION_EPSILON);
                m_RightEdgeGradient.gameObject.SetActive(m_ScrollBox.scrollRect.normalizedPosition.x < 1 - Util.SUPER_LOW_PRECISION_EPSILON);
            }
        }

    }

    /// <summary>
    /// Resolves a drop. It finds the slot under the pointer and rejects it if the slot's
    /// requirement or the quest's hero count forbids the hero. An accepted drop moves any current
    /// occupant back to the list and loads the dragged hero. A rejected drop returns the dragged
    /// hero to the list. Either way the tile is shrunk away and list scrolling is restored.
    /// </summary>
    private void UnitDroppedEvent()
    {
        // FindIndex returns -1 when the drop lands outside every slot, which equals INVALID_ID.
        int slotIndex = System.Array.FindIndex(m_PlayerUnits, x => Util.ScreenRectForRectTransform(x.transform as RectTransform, null).Contains(Input.mousePosition));
        if (slotIndex != INVALID_ID)
        {
            if(m_PlayerUnits[slotIndex].requirement != null)
            {
                int playerUnitClassID = m_PlayerUnits[slotIndex].m_ClassID;
                // Affinity slots compare the hero's affinity to the requirement's string value. If
                // the unit ID is missing from the user's units, tempCharacter stays null and the
                // hero is accepted.
                if (m_PlayerUnits[slotIndex].requirement.type == "affinity")
                {
                    Character tempCharacter = null;
                    BlitzHelper.currentUser.units.TryGetValue(m_HeroPanelData[m_DraggingUnitIndex].GetUnitID(), out tempCharacter);

                    if(tempCharacter != null && tempCharacter.affinity != m_PlayerUnits[slotIndex].requirement.valueAsString)
                    {
                        slotIndex = INVALID_ID;
                    }
                }
                else if(playerUnitClassID != 0 && m_HeroPanelData[m_DraggingUnitIndex].Character.classID != playerUnitClassID)
                {
                    // Other requirement types compare the slot's m_ClassID with the hero's
                    // classID. A slot class of 0 accepts any class.
                    slotIndex = INVALID_ID;
                }
            }
        }
        // Slots at or past heroCount are hidden by Initialize and cannot take a hero. For
        // heroCount 3, slots 3 to 5 are refused.
        if(slotIndex >= sideQuest.heroCount){
            slotIndex = INVALID_ID;
        }
        if (slotIndex >= 0)
        {
            // Dropping on a filled slot swaps: the occupant is unloaded back into the list before
            // the new hero loads.
            if (m_SelectedUnits[slotIndex] != INVALID_ID)
            {
                int unitIndex = m_HeroPanelData.FindIndex(match => match.GetUnitID() == m_SelectedUnits[slotIndex]);
                if (unitIndex == -1)
                {
                    Debug.LogError(string.Format("MapHeroPicker.UnitDroppedEvent: Cannot find index of map hero panel with id {0}.", m_SelectedUnits[slotIndex]));
                    return;
                }

                UnLoadUnit(unitIndex, slotIndex, m_SelectedUnits[slotIndex]);
            }

            LoadUnit(m_DraggingUnitIndex, slotIndex, m_HeroPanelData[m_DraggingUnitIndex].GetUnitID());

            Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_loadout_hero_drop");
            Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_loadout_hero_assign");
        }
        else
        {
            // Clearing Selected makes the dragged hero reappear in the list when the drop is
            // refused.
            m_HeroPanelData[m_DraggingUnitIndex].SetSelected(false);
            ApplyFilter();

            Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_loadout_hero_drop");
        }
        ZoopAnimation.StartZoop(m_DraggableUnitTile.gameObject, false);
        // The index is reset before UpdateUnitScrollRect, so the next Update sees no drag.
        m_DraggingUnitIndex = INVALID_ID;

        UpdateUnitScrollRect();
    }

    /// <summary>
    /// Undoes the scroll freeze set in UnitDragStartEvent and clamps the position into 0..1.
    /// </summary>
    private void UpdateUnitScrollRect()
    {
        m_ScrollBox.scrollRect.enabled = true;
        m_ScrollBox.scrollRect.horizontalNormalizedPosition = Mathf.Clamp01(m_ScrollBox.scrollRect.horizontalNormalizedPosition);
    }

    /// <summary>
    /// Places a unit in a slot, then redraws every filled slot, not only the new one. It recomputes
    /// total power and the success rate the same way as ButtonClearSlot, hides the hero from the
    /// list and refreshes the start button state.
    /// </summary>
    private void LoadUnit(int unitIndex, int selectionIndex, int unitId)
    {
        m_SelectedUnits[selectionIndex] = unitId;

        // update power
        int power = 0;

        for (int i = 0; i < m_SelectedUnits.Length; i++)
        {
            // Slots whose unit ID is no longer among the user's units are skipped in both the
            // power sum and the redraw.
            if (m_SelectedUnits[i] != INVALID_ID && BlitzHelper.currentUser.units.ContainsKey(m_SelectedUnits[i]))
            {
                int unitPower = Mathf.RoundToInt(BlitzHelper.currentUser.units[m_SelectedUnits[i]].displayPower);

                m_PlayerUnits[i].m_CharacterPortrait.m_RarityImage.gameObject.SetActive(true);
                m_PlayerUnits[i].m_CharacterPortrait.m_iconPlus.gameObject.SetActive(false);
                // OnUnitHold is given to the slot as its hold callback, so holding a filled slot
                // cancels the pending drag detection.
                m_PlayerUnits[i].AdvancedSetUp(i, BlitzHelper.currentUser.units[m_SelectedUnits[i]], null, null, OnUnitHold);
                m_PlayerUnits[i].m_HeroPower.transform.parent.gameObject.SetActive(true);
                m_PlayerUnits[i].Unselect();
                m_PlayerUnits[i].m_HeroPower.text = unitPower.ToString();

                power += unitPower;
                // Every filled slot adds to the count on each load; UpdateCount recounts the
                // filled slots before the count is read.
                m_SelectedUnitCount++;
            }
        }

        m_PowerText.text = power.ToString();
        float goalPower = DB.SideQuestDB.GetSideQuestById(currentQuest.sideQuestID).power;
        // For example, slot powers of 300, 450 and 250 sum to 1000. Against a quest power of 800
        // that is 125, shown as 100%, and the gradient is sampled at 1.25.
        float successRate = Mathf.Min(100, ((power / goalPower) * 100));
        int roundedSuccess = (int)successRate;
        m_SuccessRateText.text = roundedSuccess.ToString() + "%";
        m_SuccessRateText.color = successGradient.Evaluate(power/goalPower);

        // Marking the panel Selected hides the hero from the list while it sits in a slot.
        m_HeroPanelData[unitIndex].SetSelected(true);
        ApplyFilter();

        UpdateCount();
    }

    /// <summary>
    /// Empties both the panel data list and the scroll box's items. It leaves m_Init false, even
    /// when the data list is null.
    /// </summary>
    private void ClearHeroPanels()
    {
        m_Init = false;

        if (m_HeroPanelData == null)
        {
            return;
        }

        m_HeroPanelData.Clear();
        m_ScrollBox.Clear();
    }

    /// <summary>
    /// Prepares the menu for one quest. It restores the normal filter, empties every slot and shows
    /// the quest's texts with zero power. It then gives the first slots the quest's requirements,
    /// hides the slots past heroCount and rebuilds the hero list. Call it before any other method
    /// that reads sideQuest or currentQuest.
    /// </summary>
    public void Initialize(ServerObjects.UserSideQuest selectedUserSideQuest)
    {
        // This replaces any tutorial filter left from a previous ApplyTutorialFilter call.
        m_Filter = ScrollBoxFilter;

        currentQuest = selectedUserSideQuest;

        // reset units to unselected
        for (int i = 0; i < m_SelectedUnits.Length; i++)
        {
            m_SelectedUnits[i] = INVALID_ID;
        }
        m_DraggableUnitTile.gameObject.SetActive(false);

        sideQuest = DB.SideQuestDB.GetSideQuestById(selectedUserSideQuest.sideQuestID);
        if(sideQuest != null && sideQuest.reqs != null)
        {
            // Sorts requirements by type string, descending, so "classID" requirements come before
            // "affinity" ones. Slot i takes reqs[i] below, and ButtonAutoTeam adds its required
            // heroes in this same order.
            sideQuest.reqs = sideQuest.reqs
                .OrderByDescending(x => x.type)
                .ToList();
        }
        storyInfoButton.SetCustomTooltip("<color=#55FFEAFF>" + sideQuest.localizedName + "</color>",sideQuest.localizedDescription + " <color=#FFFF80FF>" + I2.Loc.ScriptLocalization.TXT_SCRIPTS_SideQuests_HeroesOnQuestsCantBeUsed + "</color>");

        // Forces a layout pass so the story text's cached generator has a current
        // visible-character count before StoryTextForString reads it.
        Canvas.ForceUpdateCanvases();
        m_StoryText.text = StoryTextForString(sideQuest.localizedDescription);
        m_QuestTitleText.text = sideQuest.localizedName;
        m_SuccessRateText.color = successGradient.Evaluate(0);
        m_SuccessRateText.text = "0%";
        m_PowerText.text = "0";

        // For heroCount 4 and two requirements: slots 0 and 1 get the requirements, slots 2 and 3
        // are free, and slots 4 and 5 are hidden.
        for (int i = 0; i < m_PlayerUnits.Length; i++)
        {
            if(i < sideQuest.heroCount){
                m_PlayerUnits[i].gameObject.SetActive(true);
                if(sideQuest.reqs != null && sideQuest.reqs.Count > 0 && i < sideQuest.reqs.Count)
                {
                    SetCharacterSlot(sideQuest.reqs[i], i);
                }else{
                    SetCharacterSlot(i);
                }
            }else{
                m_PlayerUnits[i].gameObject.SetActive(false);
            }
        }

        InitHeroes();

        Singleton<LoadingManager>.Instance.DisableInputBlocker();
        m_Init = false;
    }

    /// <summary>
    /// Rebuilds the hero list from all owned units, strongest first, and tags heroes that are busy
    /// on unfinished quests. It then auto-places heroes for slots with a class ID and locks those
    /// slots against dragging.
    /// </summary>
    public void InitHeroes()
    {
        if (m_Init)
        {
            return;
        }

        m_Init = true;

        ClearHeroPanels();

        for (int i = 0; i < m_PlayerUnits.Length; i++)
        {
            m_PlayerUnits[i].isLocked = false;
        }
        int currentCharIndex = 0;

        List<ServerObjects.UserSideQuest> userSideQuestList = Singleton<SideQuestManager>.Instance.GetCachedUserSideQuests();
        // Collects unit IDs from cached quests that are not complete and whose end timestamp is
        // still ahead of the current DB time.
        List<int> heroesInSideQuests = userSideQuestList != null ? userSideQuestList.SelectMany(x => (x != null && x.units != null && x.complete == 0 && x.endTS - DBTimeHelper.GetCurrentDBTimestamp() > 0) ? x.units : new int[0]).ToList() : new List<int>();

        // Heroes are sorted by ascending power and read back to front, so panel index 0 is the
        // strongest hero.
        List<Character> availableHeroes = BlitzHelper.currentUser.units.Values
            .OrderBy(x => x.displayPower)
            .ToList();


        m_HeroPanelData = new List<MapHeroPanelData>();
        for (int i = availableHeroes.Count - 1; i >= 0; i--)
        {
            MapHeroPanelData mapHeroPanelData = new MapHeroPanelData(currentCharIndex, availableHeroes[i], ButtonUnitSelected, UnitDragStartEvent, UnitHoldEvent);
            mapHeroPanelData.SetupType = MapHeroPanelData.SetupFunction.Advanced;
            // A hero on an active quest stays in the list. It only gets the first cached quest
            // whose units contain it attached through SetSideQuest.
            int heroId = heroesInSideQuests.FindIndex(x => x == availableHeroes[i].unitID);
            if (heroId > -1)
            {
                int hero = heroesInSideQuests[heroId];
                ServerObjects.UserSideQuest tempUserSideQuest = userSideQuestList.FirstOrDefault(x => x != null && x.units != null && x.units.Contains(hero));

                if (tempUserSideQuest != null)
                    mapHeroPanelData.SetSideQuest(tempUserSideQuest);
            }
            m_HeroPanelData.Add(mapHeroPanelData);
            currentCharIndex++;
        }

        ApplyFilter();

        m_ScrollBox.AddItems(m_HeroPanelData, m_UnitPanelPrefab.gameObject, false);

        // For each slot, the first listed hero whose classID equals the slot's m_ClassID goes
        // through ButtonUnitSelected. That places it in the first empty slot that accepts it.
        for (int i = 0; i < m_PlayerUnits.Length; i++)
        {
            int index = m_HeroPanelData.FindIndex(match => match.Character.classID == m_PlayerUnits[i].m_ClassID);
            if (index != INVALID_ID)
            {
                ButtonUnitSelected(m_HeroPanelData[index].Character, index);
            }
        }

        // Slots with a class ID are locked after filling, so Update will not let their hero be
        // dragged out.
        for (int i = 0; i < m_PlayerUnits.Length; i++)
        {
            if (m_PlayerUnits[i].m_ClassID > 0)
            {
                m_PlayerUnits[i].isLocked = true;
            }
        }

        UpdateCount();

        // Resets the list to its start after the items were rebuilt.
        m_ScrollBox.scrollRect.horizontalNormalizedPosition = 0;
    }

    /// <summary>
    /// Toggles a hero. If it is already in a slot, it is unloaded. Otherwise it is offered to the
    /// first empty slot below heroCount.
    /// </summary>
    public void ButtonUnitSelected(Character character, int unitIndex)
    {
        int unitId = m_HeroPanelData[unitIndex].GetUnitID();

        for (int i = 0; i < m_SelectedUnits.Length; i++)
        {
            if (m_SelectedUnits[i] == unitId)
            {
                UnLoadUnit(unitIndex, i, unitId);
                Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_loadout_hero_drop");
                UpdateUnitScrollRect();

                // This happens when we are removing a unit from the team
                // In this case, don't try to add it, so we just return.
                return;
            }
        }
        bool acceptedUnit = true;
        // Only the first empty slot is tried. If its requirement refuses the hero, the method
        // returns without trying later slots.
        for (int i = 0; i < m_SelectedUnits.Length && i < sideQuest.heroCount; i++)
        {
            if (m_SelectedUnits[i] == INVALID_ID)
            {
                if(m_PlayerUnits[i].requirement != null)
                {
                    int playerUnitClassID = m_PlayerUnits[i].m_ClassID;
                    if (m_PlayerUnits[i].requirement.type == "affinity")
                    {
                        Character tempCharacter = null;
                        BlitzHelper.currentUser.units.TryGetValue(unitId, out tempCharacter);

                        if (tempCharacter != null && tempCharacter.affinity != m_PlayerUnits[i].requirement.valueAsString)
                        {
                            acceptedUnit = false;
                        }
                    }
                    else if (playerUnitClassID != 0 && m_HeroPanelData[unitIndex].Character.classID != playerUnitClassID)
                    {
                        acceptedUnit = false;
                    }
                }
                if (acceptedUnit)
                {
                    LoadUnit(unitIndex, i, unitId);

                    Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_loadout_hero_drop");
                    Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_loadout_hero_assign");
                    UpdateUnitScrollRect();
                }
                return;
            }
        }
    }

    /// <summary>
    /// Picks a team automatically. First it takes the strongest free hero for each requirement, in
    /// the order Initialize sorted them. Then it adds the strongest remaining heroes, up to
    /// heroCount minus the requirement count, until the team's power beats the quest's power by at
    /// least 1. Busy heroes are skipped. The current team is cleared and each pick is placed
    /// through ButtonUnitSelected, so required heroes land in the slots whose requirements they
    /// were chosen for.
    /// </summary>
    public void ButtonAutoTeam()
    {
        if (currentQuest == null)
        {
            return;
        }

        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);

        // Build team
        int maxGeneralHeroes = sideQuest.heroCount - (sideQuest.reqs != null ? sideQuest.reqs.Count : 0);

        List<ServerObjects.UserSideQuest> userSideQuestList = Singleton<SideQuestManager>.Instance.GetCachedUserSideQuests();
        List<int> heroesInSideQuests = userSideQuestList != null ? userSideQuestList.SelectMany(x => (x != null && x.units != null && x.complete == 0 && x.endTS - DBTimeHelper.GetCurrentDBTimestamp() > 0) ? x.units : new int[0]).ToList() : new List<int>();

        // Free heroes, strongest first, so FirstOrDefault below always returns the strongest one
        // still available.
        List<Character> availableHeroes = BlitzHelper.currentUser.units.Values
            .Where(x => !heroesInSideQuests.Contains(x.unitID))
            .OrderByDescending(x => x.displayPower)
            .ToList();

        List<Character> teamList = new List<Character>();
        // A null reqs list is treated as no requirements. Unknown requirement types or class IDs
        // of 0 or less add nobody.
        foreach (DB.SideQuestDB.SideQuestRequirements req in sideQuest.reqs ?? Enumerable.Empty<DB.SideQuestDB.SideQuestRequirements>())
        {
            Character char1 = null;

            switch (req.type)
            {
                case "classID":
                    int classID = req.valueAsInt;
                    if (classID > 0)
                    {
                        char1 = availableHeroes.FirstOrDefault(x => x.classID == classID);
                    }
                    else
                        Debug.LogError("Invalid side quest classID requirement: " + req.valueAsString);

                    break;
                case "affinity":
                    string aff = req.valueAsString;
                    char1 = availableHeroes.FirstOrDefault(x => x.affinity == aff);
                    break;
                default:
                    Debug.LogError("Unsupported side quest hero requirement type: " + req.type);
                    break;
            }

            if (char1 != null)
            {
                teamList.Add(char1);
                availableHeroes.Remove(char1);
            }
            else
            {
                Debug.Log("Character is null and couldn't add to team");
            }
        }

        //Add other characters to hit power
        for (int i = 0; i < maxGeneralHeroes && availableHeroes.Count > 0; i++)
        {
            // Checked before each addition. For a quest power of 1000 with a required hero of 600:
            // the first pass sees -400 and adds a 500 hero, and the next pass sees 100 and stops.
            float powerSumFromChar = teamList.Sum(x => x.displayPower);
            float extraPower = powerSumFromChar - sideQuest.power;
            if (extraPower >= 1f)
            {
                break;
            }

            Character character = availableHeroes.FirstOrDefault();
            teamList.Add(character);
            availableHeroes.Remove(character);
        }
        // Empties every slot before the picks are placed, so ButtonUnitSelected loads them rather
        // than toggling them out.
        ClearSelectedUnits();

        foreach (Character character in teamList)
        {
            // Heroes without a panel in the list are skipped.
            int unitIndex = m_HeroPanelData.FindIndex(match => match.GetUnitID() == character.unitID);
            if (unitIndex != INVALID_ID)
            {
                ButtonUnitSelected(m_HeroPanelData[unitIndex].Character, unitIndex);
            }
        }

    }

    public void ClearSelectedUnits()
    {
        int i = 0;
        foreach (int unitID in m_SelectedUnits)
        {
            // i follows the slot position of the foreach. Empty slots hold INVALID_ID, which
            // matches no panel, so they are skipped.
            int unitIndex = m_HeroPanelData.FindIndex(match => match.GetUnitID() == unitID);
            if (unitIndex != INVALID_ID)
            {
                RefreshSlot(i);
                UnLoadUnit(unitIndex, i, unitID);

            }
            i++;
        }
        // Only the success text is reset here; the power text keeps its last value.
        m_SuccessRateText.text = "0%";
    }

    /// <summary>
    /// Limits the list to the single unit with this ID (hidden once it is placed) until Initialize
    /// restores the normal filter.
    /// </summary>
    public void ApplyTutorialFilter(int unitID)
    {
        m_TutorialUnitID = unitID;
        m_Filter = TutorialScrollBoxFilter;
        ApplyFilter();
    }

    /// <summary>
    /// Redraws a slot as empty. A requirement slot shows its class or affinity art; a free slot
    /// shows the empty sprite and plus icon. In both cases the power readout and rarity are hidden
    /// and the panel's unit ID is reset.
    /// </summary>
    private void RefreshSlot(int slotIndex)
    {
        if(m_PlayerUnits[slotIndex].requirement != null)
        {
            switch(m_PlayerUnits[slotIndex].requirement.type)
            {
                case "classID":
                    m_PlayerUnits[slotIndex].RequiredTextEnable(true);
                    m_PlayerUnits[slotIndex].SimpleSetUp(m_PlayerUnits[slotIndex].requirement.valueAsInt);
                    break;
                case "affinity":
                    m_PlayerUnits[slotIndex].RequiredTextEnable(true);
                    m_PlayerUnits[slotIndex].AffinitySetUp(m_PlayerUnits[slotIndex].requirement.valueAsString);
                    break;
            }
            m_PlayerUnits[slotIndex].m_HeroPower.transform.parent.gameObject.SetActive(false);   // hide power copy
            m_PlayerUnits[slotIndex].m_CharacterPortrait.m_RarityImage.gameObject.SetActive(false);
            m_PlayerUnits[slotIndex].Unselect();
            // A unit ID of 0 is what GetHeroIDsForQuest treats as an empty slot.
            m_PlayerUnits[slotIndex].m_UnitID = 0;
        }
        else
        {
            m_PlayerUnits[slotIndex].RequiredTextEnable(false);
            m_PlayerUnits[slotIndex].m_CharacterPortrait.m_CharacterImage.SetSprite("PvP_Empty_Slot");
            m_PlayerUnits[slotIndex].m_CharacterPortrait.m_RarityImage.gameObject.SetActive(false);
            m_PlayerUnits[slotIndex].m_CharacterPortrait.m_iconPlus.gameObject.SetActive(true);   
            m_PlayerUnits[slotIndex].m_HeroPower.transform.parent.gameObject.SetActive(false);   
            m_PlayerUnits[slotIndex].Unselect();
            m_PlayerUnits[slotIndex].m_UnitID = 0;
        }
    }

    /// <summary>
    /// Builds the team from the slot panels' own unit IDs rather than m_SelectedUnits. Hidden slots
    /// and slots with unit ID 0 are skipped. It returns null, not an empty list, when nothing is
    /// chosen.
    /// </summary>
    public List<int> GetHeroIDsForQuest()
    {
        List<int> chosenIds = new List<int>();
        foreach (MapHeroPanel map in m_PlayerUnits)
        {
            if (map.gameObject.activeSelf)
            {
                if (map.GetUnitID() != 0)
                {
                    chosenIds.Add(map.GetUnitID());
                }
            }
        }

        if (chosenIds.Count > 0)
        {
            return chosenIds;
        }
        else
        {
            print("ERROR: No Ids for SideQuest!");
            return null;
        }
    }

    /// <summary>
    /// Removes unit ID, class ID and requirement from every slot panel, including hidden ones.
    /// </summary>
    public void ClearUnitIDs()
    {
        foreach (MapHeroPanel map in m_PlayerUnits)
        {
            map.m_UnitID = 0;
            map.m_ClassID = 0;
        }
        foreach (MapHeroPanel map in m_PlayerUnits)
        {
            map.requirement = null;
        }
    }

    /// <summary>
    /// Hands the current quest to whatever callback was assigned; without one only the button sound
    /// plays.
    /// </summary>
    public void FightButtonClicked()
    {
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);

        if(fightButtonCb != null)
        {
            fightButtonCb(currentQuest);
        }
    }

    /// <summary>
    /// Sets up a requirement slot: it shows class art for "classID" or affinity art for "affinity".
    /// Other types get no art but are still reset. The plus icon stays hidden because the slot
    /// shows its requirement instead.
    /// </summary>
    public void SetCharacterSlot(DB.SideQuestDB.SideQuestRequirements req, int slot)
    {
        m_PlayerUnits[slot].requirement = req;
        if (req.type == "classID")
        {
            m_PlayerUnits[slot].RequiredTextEnable(true);
            m_PlayerUnits[slot].SimpleSetUp(req.valueAsInt);
        }
        else if (req.type == "affinity")
        {
            m_PlayerUnits[slot].RequiredTextEnable(true);
            m_PlayerUnits[slot].AffinitySetUp(req.valueAsString);
        }
        m_PlayerUnits[slot].m_HeroPower.transform.parent.gameObject.SetActive(false);   // hide power copy
        m_PlayerUnits[slot].m_CharacterPortrait.m_RarityImage.gameObject.SetActive(false);
        m_PlayerUnits[slot].m_CharacterPortrait.m_iconPlus.gameObject.SetActive(false);
        m_PlayerUnits[slot].Unselect();
    }

    /// <summary>
    /// Sets up a free slot with no requirement, showing the empty sprite and the plus icon.
    /// </summary>
    public void SetCharacterSlot(int slot)
    {
        
            m_PlayerUnits[slot].requirement = null;
            m_PlayerUnits[slot].RequiredTextEnable(false);
            m_PlayerUnits[slot].m_HeroPower.transform.parent.gameObject.SetActive(false);   // hide power copy
            m_PlayerUnits[slot].m_CharacterPortrait.m_RarityImage.gameObject.SetActive(false);
            m_PlayerUnits[slot].m_CharacterPortrait.m_CharacterImage.SetSprite("PvP_Empty_Slot");
            m_PlayerUnits[slot].m_CharacterPortrait.m_iconPlus.gameObject.SetActive(true);
            m_PlayerUnits[slot].Unselect();
    }

    /// <summary>
    /// Shortens text longer than the story box's visible character count to end at a whitespace,
    /// then appends "...". Text that already fits is returned unchanged.
    /// </summary>
    public string StoryTextForString(string str)
    {
        int maxLetters = m_StoryText.cachedTextGenerator.characterCountVisible;

        // str = "this is the coolio scoop on like whats going on."
        // maxLetters=26
        // output = "this is the coolio scoop on like..."


        if (str.Length > maxLetters)
        {
            // Positions of every whitespace character, in ascending order.
            List<int> wsIndices = new List<int>();

            for (int i = 0; i < str.Length; i++)
            {
                if (char.IsWhiteSpace(str[i]))
                {
                    wsIndices.Add(i);
                }
            }

            // Ends as the last whitespace position below maxLetters. If every whitespace sits at
            // or past maxLetters, it stays 0, so the cut falls at the first whitespace. For
            // example, "abcdefgh ij" with maxLetters 5 becomes "abcdefgh...".
            int uptoLetter = 0;
            for (int i = 0; i < wsIndices.Count; i++)
            {
                if (wsIndices[i] < maxLetters)
                {
                    uptoLetter = i;
                }
            }

            // takes the index of the greatest whitespace index less than maxLetters
            int cutIndex = wsIndices.Count > 0 ? wsIndices[uptoLetter] : Mathf.Max(0, maxLetters);
            // Text with no whitespace is cut at maxLetters itself.
            str = str.Remove(cutIndex, str.Length - cutIndex);
            // adds ...
            str += "...";
        }

        return str;
    }

    /// <summary>
    /// Looks up the current quest's definition and opens its reward popup.
    /// </summary>
    public void RewardInfoClicked()
    {
        //Show reward pop up 
        DB.SideQuestDB.SideQuest selectedQuest = DB.SideQuestDB.GetSideQuestById(currentQuest.sideQuestID);
        menu_SideQuests.RewardChestClicked(selectedQuest);
    }

    /// <summary>
    /// Cancels the touch that began on the slot, so moving the pointer after a hold does not start
    /// a drag in Update.
    /// </summary>
    private void OnUnitHold(Character character, int index)
    {
        m_InTouch = false;
    }

    /// <summary>
    /// Reapplies whichever predicate m_Filter holds. It must run after every change to a panel's
    /// Selected flag to keep the list in step.
    /// </summary>
    private void ApplyFilter()
    {
        m_ScrollBox.ApplyFilter(m_Filter);
    }

    /// <summary>
    /// Returns true for hero entries not marked Selected, and false for Selected heroes and for
    /// data of any other type.
    /// </summary>
    private bool ScrollBoxFilter(ScrollBox2DataSource dataSource)
    {
        MapHeroPanelData mapHeroPanelData = dataSource as MapHeroPanelData;
        if (mapHeroPanelData == null)
        {
            return false;
        }

        return !mapHeroPanelData.Selected;
    }

    /// <summary>
    /// Like ScrollBoxFilter, but additionally requires the entry's unit ID to equal
    /// m_TutorialUnitID.
    /// </summary>
    private bool TutorialScrollBoxFilter(ScrollBox2DataSource dataSource)
    {
        MapHeroPanelData mapHeroPanelData = dataSource as MapHeroPanelData;
        if (mapHeroPanelData == null)
        {
            return false;
        }

        return mapHeroPanelData.GetUnitID() == m_TutorialUnitID && !mapHeroPanelData.Selected;
    }

    /// <summary>
    /// Passes false for every visibility flag of the top bar, but only when a VillageManager
    /// instance exists.
    /// </summary>
    public override void ChangeTopConfig()
    {
        if(VillageManager.Instance != null)
        {
            VillageManager.Instance.SetTopVisible(false, false, false, false, false, false, false, false, false, false, ReadoutEvent.ReadoutCategory.defaulted);
        }
    }
    #endregion Private Functions
}
