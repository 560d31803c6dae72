/*
 * Builds generic popups as children of one manager object and keeps the open ones in a list, so
 * IsPopupActive is true while any remains. Each builder opens a popup from its prefab and sets up
 * its buttons. Button callbacks are wrapped by Closing, which removes and destroys the popup
 * before running the callback. The story popup instead steps through lines with a counter held by
 * its button handler.
 */
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Opens the generic popups over everything, kept across scenes. Pressing a popup's button closes it
/// and then calls that button's callback.
/// </summary>
public class PopupManager : MonoBehaviour
{
    static PopupManager s_Instance;

    readonly List<GenericPopup> m_Popups = new List<GenericPopup>();

    public static PopupManager Instance()
    {
        // An existing manager in the scene is used first; only when there is none is a new one
        // created and kept across scene loads.
        if (s_Instance == null)
        {
            s_Instance = FindObjectOfType<PopupManager>();
            if (s_Instance == null)
            {
                s_Instance = new GameObject("PopupManager").AddComponent<PopupManager>();
                DontDestroyOnLoad(s_Instance.gameObject);
            }
        }
        return s_Instance;
    }

    public bool IsPopupActive()
    {
        return m_Popups.Count > 0;
    }

    GenericPopup Open(string title, string message)
    {
        GenericPopup popup = Instantiate(Resources.Load<GenericPopup>(ResourcePaths.GENERIC_POPUP_RESOURCES_PATH), transform);
        popup.Setup(title, message);
        // Only a Closing action takes a popup back off this list.
        m_Popups.Add(popup);
        return popup;
    }

    UnityAction Closing(GenericPopup popup, UnityAction then)
    {
        return delegate
        {
            // Removing and destroying come before the callback, so a callback that opens another
            // popup or checks IsPopupActive no longer sees this one.
            m_Popups.Remove(popup);
            Destroy(popup.gameObject);
            if (then != null)
            {
                then();
            }
        };
    }

    public GenericPopup NewOkayPopup(string title, string message, UnityAction onOkay = null)
    {
        GenericPopup popup = Open(title, message);
        popup.HideLeftButton();
        popup.SetRightButton(ScriptLocalization.TXT_UI_Generic_OKAY, Closing(popup, onOkay));
        return popup;
    }

    public GenericPopup NewYesNoPopup(string title, string message, UnityAction<bool> onAnswer)
    {
        GenericPopup popup = Open(title, message);
        // Both buttons go to the same onAnswer, the left with true and the right with false.
        popup.SetLeftButton(ScriptLocalization.TXT_UI_Generic_Yes, Closing(popup, delegate { onAnswer(true); }));
        popup.SetRightButton(ScriptLocalization.TXT_UI_Generic_No, Closing(popup, delegate { onAnswer(false); }));
        return popup;
    }

    public GenericPopup NewYesNoPopup(string title, string message, UnityAction onYes, UnityAction onNo)
    {
        return NewConfirmationPopup(title, message, ScriptLocalization.TXT_UI_Generic_Yes, ScriptLocalization.TXT_UI_Generic_No, onYes, onNo);
    }

    public GenericPopup NewConfirmationPopup(string title, string message, string leftLabel, string rightLabel, UnityAction onLeft, UnityAction onRight, Color leftColor = default(Color), Color rightColor = default(Color))
    {
        GenericPopup popup = Open(title, message);
        popup.SetLeftButton(leftLabel, Closing(popup, onLeft), leftColor);
        popup.SetRightButton(rightLabel, Closing(popup, onRight), rightColor);
        return popup;
    }

    /// <summary>
    /// Shows the story a line at a time (speaker as title), the right button going on; after the last
    /// line, or on skip when skippable, it closes and calls onDone.
    /// </summary>
    public GenericPopup NewStoryPopup(DB.StoryDB.BattleStory story, UnityAction onDone, bool skippable)
    {
        GenericPopup popup = Open(null, null);
        UnityAction finish = Closing(popup, onDone);
        int line = -1;
        UnityAction next = delegate
        {
            line++;
            if (line >= story.lines.Count)
            {
                finish();
                return;
            }
            popup.Setup(story.lines[line].localizedSpeaker, story.lines[line].localizedText);
        };
        popup.SetRightButton(ScriptLocalization.TXT_UI_Generic_OKAY, next);
        if (skippable)
        {
            // Skip runs the same finish action, so skipping closes the popup and calls onDone
            // exactly as reaching the end does.
            popup.SetLeftButton(LocUtil.Localize("TXT_UI_Generic_Skip"), finish);
        }
        else
        {
            popup.HideLeftButton();
        }
        next();
        return popup;
    }
}
