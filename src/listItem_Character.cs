/*
 * Renders one hero cell in a scrolling hero grid. The hero is shown either as one the current user
 * owns, or greyed out when it is known only from its static data record. Setup(HeroGridData) picks
 * between two private Setup overloads. Each one fills the portrait, token count and rank bar,
 * stores one tap callback and clears the other, which is what Tapped later invokes. The static
 * path then calls SetState, which picks the notification banner and, for limited-time or
 * key-obtainable heroes, extra widgets. Update keeps the limited-time countdown text current each
 * frame, and the static Instantiate helpers load the prefab and run the matching setup.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class listItem_Character : MonoBehaviour, ScrollBox2ListItem<HeroGridData>
{
    public SimpleCharacterPortrait characterPortrait;
    public UIDesaturater desaturater;
    public ProgressBarBehaviour rankProgressBar;
    public Text heroPiecesText;
    public TooltipButton tooltipButton;

    /// <summary>
    /// Only one of these callbacks is kept at a time: each Setup overload assigns one and nulls the
    /// other, so Tapped never has two live handlers to choose between.
    /// </summary>
    System.Action<Character> m_OnTapUnlocked;
    System.Action<GSCharacter> m_OnTapLocked;

    /// <summary>
    /// m_Character is set only for owned heroes, while m_StaticCharacter is set on both setup
    /// paths, so code that must work in either state reads m_StaticCharacter.
    /// </summary>
    Character m_Character;
    GSCharacter m_StaticCharacter;

    public Text m_NotificationText;
    public Image m_NotificationFlag;
    public Sprite[] m_NotificationFlagImages;
    
    public Text m_LimitedTimeTimer;

    // Hero will be obtained from key
    public GameObject m_ObtainFromKey;

    /// <summary>
    /// Last countdown string written to m_LimitedTimeTimer; Update compares against it so the Text
    /// is reassigned only when the formatted value changes.
    /// </summary>
    string m_CurrentTimerTime;

    HeroGridData m_HeroGridData;

    /// <summary>
    /// Each Instantiate helper loads the same prefab from Resources, clones it and runs the setup
    /// for its data type; the GSCharacter variants always start desaturated.
    /// </summary>
    public static listItem_Character Instantiate(Character c, 
        System.Action<Character> onTap = null)
    {
        listItem_Character obj = Instantiate(Resources.Load<listItem_Character>(ResourcePaths.LISTITEM_CHARACTER_RESOURCES_PATH));
        obj.Setup(c, onTap);
        return obj;
    }

    public static listItem_Character Instantiate(GSCharacter c,
        System.Action<GSCharacter> onTap = null)
    {
        listItem_Character obj = Instantiate(Resources.Load<listItem_Character>(ResourcePaths.LISTITEM_CHARACTER_RESOURCES_PATH));
        obj.Setup(c, true, onTap);
        return obj;
    }

    public static listItem_Character InstantiateAsNewHero(GSCharacter c,
        System.Action<GSCharacter> onTap = null, HeroState state = HeroState.None)
    {
        listItem_Character obj = Instantiate(Resources.Load<listItem_Character>(ResourcePaths.LISTITEM_CHARACTER_RESOURCES_PATH));
        // The state is written onto the passed GSCharacter before setup because SetState reads
        // c.heroState; passing newHero true lets the LimitedTime branch show its countdown.
        c.heroState = state;
        
        obj.Setup(c, true, onTap, true);
        return obj;
    }

    /// <summary>
    /// A non-null Character means the hero is owned and is shown in colour with the owned tap
    /// callback; otherwise the static record is shown greyed out with the static tap callback.
    /// </summary>
    public void Setup(HeroGridData heroGridData)
    {
        m_HeroGridData = heroGridData;

        if (heroGridData.Character != null)
        {
            Setup(m_HeroGridData.Character, m_HeroGridData.OnCharacterTapped);
        }
        else
        {
            Setup(m_HeroGridData.StaticCharacter, true, m_HeroGridData.OnStaticCharacterTapped);
        }
    }

    private void Setup(Character c, System.Action<Character> onTap)
    {
        // Owned heroes keep notification objects tied to this unit's ID and hide the flag image,
        // whereas the static path hides notification objects instead.
        NotificationHandler.SetAssociatedID(gameObject, c.unitID);
        
        m_OnTapUnlocked = onTap;
        m_OnTapLocked = null;

        m_Character = c;
        m_StaticCharacter = c;

        m_NotificationFlag.gameObject.SetActive(false);

        characterPortrait.InitializeCharacter(c);
        tooltipButton.SetTooltip("HeroTokenLocked");

        heroPiecesText.text = GetHeroPiecesText(m_Character.classID, m_Character.rank);

        // The bar starts empty and is filled only if rank-up costs exist and the user holds some
        // of this hero's token item.
        rankProgressBar.SetCurrentFill(0);
            
        GSCharacterRankUp rankupInfo = GSCharacterRankUp.GetRankUpCosts(c);

        if (rankupInfo != null)
        {
            if (BlitzHelper.currentUser.items.ContainsKey(c.tokenItemID))
            {
                // Fill is owned tokens divided by the token cost of the next rank, clamped to
                // 0..1: 30 of 50 tokens gives 0.6, while 80 of 50 gives 1.6, clamped to a full
                // bar.
                var fillPercentage = Mathf.Clamp((((float)BlitzHelper.currentUser.items[c.tokenItemID]) / rankupInfo.tokenQuantity), 0, 1);
                rankProgressBar.SetCurrentFill(fillPercentage);
            }
        }

        desaturater.SetGreyscaled(false);
    }

    /// <summary>
    /// Static setup shows the hero from its data record only, with an empty rank bar, and leaves it
    /// to SetState to choose the banner and whether the item is visible at all.
    /// </summary>
    private void Setup(GSCharacter gsCharacter, bool desaturated = true, System.Action<GSCharacter> onTap = null, bool newHero = false)
    {
        NotificationHandler.HideNotificationObjects(gameObject);
        
        m_StaticCharacter = gsCharacter;
        m_Character = null;
        m_OnTapLocked = onTap;
        m_OnTapUnlocked = null;

        characterPortrait.InitializeStaticCharacter(gsCharacter, string.Empty);
        tooltipButton.SetTooltip("SummonInfo");

        heroPiecesText.text = GetHeroPiecesText(m_StaticCharacter.classID, 1);

        desaturater.SetGreyscaled(desaturated);

        rankProgressBar.SetCurrentFill(0);

        SetState(gsCharacter, newHero);
    }

    /// <summary>
    /// The unlocked callback wins when set; if neither callback was supplied, a tap does nothing.
    /// </summary>
    public void Tapped()
    {
        if (m_OnTapUnlocked != null)
        {
            m_OnTapUnlocked(m_Character);
        }
        else if (m_OnTapLocked != null)
        {
            m_OnTapLocked(m_StaticCharacter);
        }
    }

    /// <summary>
    /// Looks up the token item for the class and returns how many the current user holds; on a
    /// missing entry TryGetValue leaves the count at 0, so the text is "0".
    /// </summary>
    string GetHeroPiecesText(int classID, int rank)
    {
        GSCharacter charData = GSCharacter.ByClassID(classID);
        if (charData == null)
        {
            Debug.LogError("listItem_Character.GetHeroPiecesText: Couldn't find token item id for class id " + classID + ".");
            // An unknown class ID logs an error and shows int.MaxValue as the count instead of
            // throwing.
            return int.MaxValue.ToString();
        }

        int heroPieceCount = 0;
        BlitzHelper.currentUser.items.TryGetValue(charData.tokenItemID, out heroPieceCount);

        return heroPieceCount.ToString();
    }

    public void SetState(GSCharacter c, bool newHero = false)
    {
        // The enum value doubles as an index into m_NotificationFlagImages; any value at or past
        // the array length falls back to sprite 0, so value 5 with four sprites uses the first
        // one.
        int heroState = (int)c.heroState;

        if (heroState  >= m_NotificationFlagImages.Length)
        {
            heroState = 0;
        }

        m_NotificationFlag.sprite = m_NotificationFlagImages[heroState];

        // Every state except Hidden makes the item visible and sets a localized banner text;
        // states without their own case show the generic new text.
        switch (c.heroState)
        {
            case HeroState.New:
                gameObject.SetActive(true);
                m_NotificationText.AssignText(I2.Loc.ScriptLocalization.TXT_UI_Summoner_NEWHERO);
                break;
            case HeroState.ComingSoon:
                gameObject.SetActive(true);
                m_NotificationText.AssignText(I2.Loc.ScriptLocalization.TXT_SCRIPTS_HeroGrid_ComingSoon);
                break;
            case HeroState.Locked:
                gameObject.SetActive(true);
                m_NotificationText.AssignText(I2.Loc.ScriptLocalization.TXT_SCRIPTS_ListItemCharacter_EventOnly);
                break;
            case HeroState.LimitedTime:
                gameObject.SetActive(true);
                m_NotificationText.AssignText(I2.Loc.ScriptLocalization.TXT_SCRIPTS_ListItemCharacter_LimitedTime);

                // The countdown, hidden rank bar and full colour apply only to items created as
                // new heroes; otherwise a limited-time hero keeps the greyed look from Setup.
                if (newHero)
                {
                    m_LimitedTimeTimer.transform.parent.gameObject.SetActive(true);
                    GSCharacterEvent characterEvent = GSCharacterEvent.ByClassId(c.classID);

                    // If the event has no schedule entry, the timer container is still shown but
                    // its text is left unset.
                    CharacterEvent charSchedule = GSSchedule.GetSchedulableByItem<CharacterEvent>(characterEvent.CharacterID);

                    if (charSchedule != null)
                    {
                        // Remaining time is the schedule end minus the current database time,
                        // truncated to whole seconds and formatted as days, hours, minutes and
                        // seconds with zeros shown.
                        m_LimitedTimeTimer.text = TimeStringConverter.SecToString((int)(charSchedule.schedule.end - DBTimeHelper.GetCurrentDBDateTime()).TotalSeconds, TimeStringConverter.timeFormat.dayHourMinSec_Letters_ShowZeros);
                    }

                    rankProgressBar.transform.parent.gameObject.SetActive(false);

                    desaturater.SetGreyscaled(false);
                }

                break;
            case HeroState.InKeys:
                gameObject.SetActive(true);
                m_NotificationText.AssignText(I2.Loc.ScriptLocalization.TXT_SCRIPTS_ListItemCharacter_InKeys);

                // m_ObtainFromKey acts as a template: it is cloned under the same parent for each
                // key shown, and the template itself is deactivated after the loop.
                m_ObtainFromKey.transform.parent.gameObject.SetActive(true);

                List<GSSummonKey> heroKeys = GSSummonKey.KeysThatSummonHero(c.id);

                int keyRows = 0;

                foreach (GSSummonKey key in heroKeys)
                {
                    // Hidden keys, with hidden 1 or more, are skipped.
                    if (key.hidden >= 1)
                    {
                        continue;
                    }


                    // keyRows counts only clones that got a SpriteSwapper, and this check runs
                    // before the next clone, so at most three key icons are added; hidden keys and
                    // keys whose item is missing or has ID 0 add none.
                    if (keyRows > 2)
                    {
                        break;
                    }

                    GSItem summonKeyItem = null;

                    summonKeyItem = DB.ItemDB.GetItem(key.itemID);

                    if (summonKeyItem != null && summonKeyItem.ID != 0)
                    {
                        GameObject newObtainObject = GameObject.Instantiate(m_ObtainFromKey);
                        newObtainObject.transform.SetParent(m_ObtainFromKey.transform.parent);

                        var swapper = newObtainObject.GetComponent<SpriteSwapper>();

                        if (swapper != null && summonKeyItem != null)
                        {
                            var tooltip = newObtainObject.GetComponentInChildren<TooltipButton>();
                            if(tooltip != null)
                            {
                                tooltip.SetCustomTooltipWithImage(summonKeyItem.localizedDisplayName,
                                    summonKeyItem.localizedDisplayDescription, summonKeyItem.img);
                            }
                            swapper.SetSprite(summonKeyItem.img);
                            keyRows++;
                        }
                    }

                }

                m_ObtainFromKey.gameObject.SetActive(false);
                rankProgressBar.transform.parent.gameObject.SetActive(false);
                desaturater.SetGreyscaled(false);
                break;
            case HeroState.Hidden:
                // Hidden deactivates the whole list item, so the hero does not appear in the grid.
                gameObject.SetActive(false);
                break;
            default:
                gameObject.SetActive(true);
                m_NotificationText.AssignText(I2.Loc.ScriptLocalization.TXT_SCRIPTS_Generic_New);
                break;
        }

        // The flag sprite chosen above is shown for every state other than None; None leaves the
        // flag as it was.
        if (c.heroState != HeroState.None)
        {
            m_NotificationFlag.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Prefers the owned hero's affinity, falls back to the static record, and returns an empty
    /// string if neither is set.
    /// </summary>
    public string GetCharacterAffinity()
    {
        if (m_Character != null)
        {
            return m_Character.affinity;
        }
        else if (m_StaticCharacter != null)
        {
            return m_StaticCharacter.affinity;
        }

        return string.Empty;
    }

    public void Update()
    {
        // Runs every frame but works only for limited-time heroes, computing the remaining time
        // the same way SetState does.
        if (m_StaticCharacter.heroState == HeroState.LimitedTime)
        {
            GSCharacterEvent characterEvent = GSCharacterEvent.ByClassId(m_StaticCharacter.classID);

            CharacterEvent charSchedule = GSSchedule.GetSchedulableByItem<CharacterEvent>(characterEvent.CharacterID);

            if (charSchedule != null)
            {
                string timeToCompare = TimeStringConverter.SecToString((int)(charSchedule.schedule.end - DBTimeHelper.GetCurrentDBDateTime()).TotalSeconds, TimeStringConverter.timeFormat.dayHourMinSec_Letters_ShowZeros);

                // The Text is written only when the string changes, so with second precision the
                // UI updates about once per second instead of every frame.
                if (!Core.Str.Equals(timeToCompare, m_CurrentTimerTime))
                {
                    m_LimitedTimeTimer.text = timeToCompare;
                    m_CurrentTimerTime = timeToCompare;
                }
            }
        }
    }
}
