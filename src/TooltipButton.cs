/*
 * Holds one content source per button and opens it on tap. Every setter calls Clear first, so only
 * the last source set stays; the serialized m_TooltipID is used until a setter replaces it. On a
 * tap, OnPointerClick checks in order the callback-only mode, a chance item, custom content and
 * then the tooltip ID. The chosen source decides whether RewardTooltip or the shared Tooltip
 * opens.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

/// <summary>
/// Opens a tooltip when tapped: a GSTooltip by id, a custom text (with an item, hero card or hero
/// token image), or the possible rewards of an item with their chances. With m_JustCallback set
/// the tap only fires m_Callback.
/// </summary>
public class TooltipButton : MonoBehaviour, IPointerClickHandler
{
    [SerializeField] private string m_TooltipID;
    public bool m_Interactable = true;
    public bool m_JustCallback;
    public UnityEvent m_Callback = new UnityEvent();

    private GSTooltip m_Custom;
    private Action m_OnOpen;
    private string m_ChanceTitle;
    /// <summary>
    /// -1 means no chance tooltip; OnPointerClick treats any ID of 0 or more as a chance item.
    /// </summary>
    private int m_ChanceItemID = -1;

    public void SetTooltip(string tooltipID)
    {
        Clear();
        m_TooltipID = tooltipID;
    }

    public void SetCustomTooltip(string headerText, string infoText)
    {
        SetCustomTooltipWithImage(headerText, infoText, null);
    }

    public void SetCustomTooltip(GSTooltip tooltip)
    {
        Clear();
        m_Custom = tooltip;
    }

    public void SetCustomTooltipWithImage(string headerText, string infoText, string image, Action onOpen = null)
    {
        Clear();
        // A null image makes Tooltip hide its image object.
        m_Custom = new GSTooltip { localizedHeaderText = headerText, localizedInfoText = infoText, image = image };
        m_OnOpen = onOpen;
    }

    public void SetCustomTooltipWithHeroCard(string headerText, string infoText, string characterID)
    {
        GSCharacter character = GSCharacter.ByID(characterID);
        // An unknown character ID leaves the tooltip without an image instead of failing.
        SetCustomTooltipWithImage(headerText, infoText, character != null ? character.image : null);
    }

    public void SetCustomTooltipWithHeroToken(string headerText, string infoText, string characterID, Action onOpen = null)
    {
        GSCharacter character = GSCharacter.ByID(characterID);
        GSItem token = character != null ? DB.ItemDB.GetItem(character.tokenItemID) : null;
        SetCustomTooltipWithImage(headerText, infoText, token != null ? token.img : null, onOpen);
    }

    public void GenerateFromItem(GSItem item)
    {
        // A null item changes nothing, so the button keeps whatever content it had before.
        if (item != null)
        {
            SetCustomTooltipWithImage(item.localizedDisplayName, item.localizedDisplayDescription, item.img);
        }
    }

    /// <summary>
    /// The tooltip lists what the item can give, with the chance of each; the title is a term.
    /// </summary>
    public void SetChanceTooltip(string titleTerm, int itemID)
    {
        Clear();
        m_ChanceTitle = titleTerm;
        m_ChanceItemID = itemID;
    }

    /// <summary>
    /// Closes the open tooltip.
    /// </summary>
    public void ForceOff()
    {
        // The tooltip is shared, so this closes it even when another button opened it.
        Tooltip tooltip = Tooltip.Get();
        if (tooltip != null && tooltip.IsOpen())
        {
            tooltip.CloseTooltip();
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // A disabled component, or m_Interactable set to false, ignores taps, including the
        // callback-only mode.
        if (!m_Interactable || !enabled)
        {
            return;
        }
        if (m_JustCallback)
        {
            m_Callback.Invoke();
            return;
        }
        if (m_ChanceItemID >= 0)
        {
            List<DB.CraftingDB.QuantityChanceItem> items = DB.CraftingDB.FlattenItemQC(m_ChanceItemID);
            RewardTooltip.Get().OpenTooltip(items, null, m_ChanceTitle);
            return;
        }
        GSTooltip content = Current();
        if (content != null)
        {
            Tooltip.Get().OpenTooltip(content);
            if (m_OnOpen != null)
            {
                // The open callback runs only after OpenTooltip is called, and not at all when no
                // content is found.
                m_OnOpen();
            }
        }
    }

    private GSTooltip Current()
    {
        if (m_Custom != null)
        {
            return m_Custom;
        }
        // A missing or unshowable ID gives null, and the tap then does nothing.
        return GSTooltip.CanTooltipBeShown(m_TooltipID) ? GSStaticData<GSTooltip>.ByID(m_TooltipID) : null;
    }

    private void Clear()
    {
        // m_ChanceTitle is not reset here; it is only read while m_ChanceItemID is 0 or more.
        m_TooltipID = null;
        m_Custom = null;
        m_OnOpen = null;
        m_ChanceItemID = -1;
    }
}
