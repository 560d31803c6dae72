using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Builds one popup per distinct effect tooltip of a skill and stacks them, reusing earlier
/// instances.
/// </summary>
public class ContextualTooltip : MonoBehaviour
{
    private GSSkill m_CurrentSkill = null;
    private List<GSEffect> effectsForSkill = new List<GSEffect>();
    private List<GSContextualTooltip> tooltipsToDisplay;

    public GameObject m_TooltipToInstantiate;     //Which prefab should this script be instantiating?
    public RectTransform m_ParentRect;            //Rect transform used as parent for instantiated tooltips
    private List<MultiTip> m_InstantiatedTooltips;//A list of the tooltips that get created so that we can use them as we go along.
    private List<float> tooltipHeights = new List<float>();     //A list of the heights of tooltips that have been created; used for determining the position of the next tooltip
    public float f_XOffset;     //Default x offset for tooltips
    public float f_YOffset;     //Default y offset for tooltips
    public float f_Spacing;     //Default spacing between tooltips

    /// <summary>
    /// Effects from an earlier skill remain when givenSkill is null, because effectsForSkill is not
    /// reset.
    /// </summary>
    public void Setup(GSSkill givenSkill)
    {
        tooltipsToDisplay = new List<GSContextualTooltip>();

        if (m_InstantiatedTooltips == null) m_InstantiatedTooltips = new List<MultiTip>();

        m_CurrentSkill = givenSkill;

        if(m_CurrentSkill != null) effectsForSkill = m_CurrentSkill.FindAllPossibleStaticEffects();

        foreach (GSEffect oneEffect in effectsForSkill)
        {
            if (oneEffect.isVisible == false) continue;
            
            GSContextualTooltip possibleTooltip = GSContextualTooltip.GetContextualTooltipByID(Enum.GetName(typeof(EffectType), (int)oneEffect.type));
            if (possibleTooltip != null)
            {
                if (tooltipsToDisplay.Contains(possibleTooltip)) continue; //Don't add the same tip multiple times, even if it's supposed to be multiple icons.
                tooltipsToDisplay.Add(possibleTooltip);
            }
            else if(oneEffect.type == EffectType.Resistance)
            {
                GSContextualTooltip resistExtension = GSContextualTooltip.GetContextualTooltipByID(Enum.GetName(typeof(EffectType), (int)oneEffect.resistanceType));
                if(resistExtension != null)
                {
                    if (tooltipsToDisplay.Contains(resistExtension)) continue; //Don't add the same tip multiple times, even if it's supposed to be multiple icons.
                    tooltipsToDisplay.Add(resistExtension);
                }
            }
            
        }
    }

    /// <summary>
    /// Each tip is offset by the summed heights of the tips above it. Tips beyond the current count
    /// are hidden.
    /// </summary>
    public void DisplayTooltipsSimultaneously()
    {
        if (tooltipsToDisplay == null || m_TooltipToInstantiate == null) return;

        tooltipHeights.Clear();

        for (int curTip = 0; curTip < tooltipsToDisplay.Count; curTip++)
        {
            if (curTip < m_InstantiatedTooltips.Count)
            {
                float curHeights = 0;

                for (int i = 0; i < tooltipHeights.Count; i++) curHeights += tooltipHeights[i];

                m_InstantiatedTooltips[curTip].OpenTooltip(
                    tooltipsToDisplay[curTip].tooltipID,
                    f_XOffset, f_YOffset, f_Spacing, curHeights, curTip); //Remember, (0, 0) is bottom left.    
                RectTransform rt = m_InstantiatedTooltips[curTip].m_RectTransform;
                tooltipHeights.Add(rt.rect.height); //Keep a running list of the heights of all of the instantiated objects so far.
            }
            else
            {
                GameObject t = GameObject.Instantiate(m_TooltipToInstantiate);
                MultiTip instance = t.GetComponent<MultiTip>();
                float curHeights = 0;

                for (int i = 0; i < tooltipHeights.Count; i++) curHeights += tooltipHeights[i];

                instance.OpenTooltip(
                    tooltipsToDisplay[curTip].tooltipID,
                    f_XOffset, f_YOffset, f_Spacing, curHeights, curTip); //Remember, (0, 0) is bottom left.
                instance.m_RectTransform.SetParent(m_ParentRect.transform, false);

                m_InstantiatedTooltips.Add(instance); //Add instance of tooltip prefab to the list of instantiated tooltips, and its tooltip height.
                RectTransform rt = instance.m_RectTransform;
                tooltipHeights.Add(rt.rect.height); //Keep a running list of the heights of all of the instantiated objects so far.
            }
        }

        for (int extra = tooltipsToDisplay.Count; extra < m_InstantiatedTooltips.Count; extra++)
        {
            m_InstantiatedTooltips[extra].gameObject.SetActive(false);
        }
    }
}
