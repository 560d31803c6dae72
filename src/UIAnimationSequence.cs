using System.Collections.Generic;
using UI;
using UnityEngine;

/// <summary>
/// A group of UI animations played together (each with its own start delay); it is playing while
/// any of them is.
/// </summary>
public class UIAnimationSequence : MonoBehaviour
{
    [SerializeField] private List<UIBaseAnimationHandler> m_Animations = new List<UIBaseAnimationHandler>();

    public void Play()
    {
        gameObject.SetActive(true);
        foreach (UIBaseAnimationHandler animation in m_Animations)
        {
            animation.PlayAnimation(true);
        }
    }

    public bool IsPlaying()
    {
        foreach (UIBaseAnimationHandler animation in m_Animations)
        {
            if (animation.IsPlaying())
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Sets the skin of the index-th Spine animation of the group.
    /// </summary>
    public void SetSpineSkin(int index, string skinName)
    {
        int found = 0;
        foreach (UIBaseAnimationHandler animation in m_Animations)
        {
            UISpineAnimationHandler spine = animation as UISpineAnimationHandler;
            if (spine != null && found++ == index)
            {
                spine.SetSkin(skinName);
                return;
            }
        }
    }
}
