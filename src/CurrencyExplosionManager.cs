/*
 * Animates currency icons and floating "+amount" text across the UI by cloning inactive template
 * handlers and playing translate animations on the clones. An icon burst runs as a coroutine that
 * clones one handler per icon, staggers their start delays and pauses after every other icon; a
 * world-space source is followed through a temporary anchored RectTransform. Live icon clones are
 * tracked in a shared list that caps bursts, drops each icon when its animation events fire and
 * can be purged at once. One instance registers itself in Awake and is reached through Get.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Core;
using UI;
using UnityEngine.UI;

/// <summary>
/// Manages the spawning of currency icons in menus
/// </summary>
public class CurrencyExplosionManager : MonoBehaviour
{
	/// <summary>
	/// Once the tracked list grows past this count, older icons are forced to finish early.
	/// </summary>
	private const int MAX_EXPLOSION_COUNT = 60;
    public static readonly int CURRENCY_EXPLOSION_SIZE = 20;
    private static readonly float OVERMAX_CAPACITY_NOTIFICATION_DURATION = 3f;
    private static readonly float ICON_EXPLOSION_STAGGERING_MIN = 0f;
    private static readonly float ICON_EXPLOSION_STAGGERING_MAX = 0.05f;
    /// <summary>
    /// Set in Awake and read through Get; null before any instance wakes or after the registered
    /// one is destroyed.
    /// </summary>
    private static CurrencyExplosionManager s_Singleton;
    /// <summary>
    /// Inactive template cloned once per icon; its parent becomes the parent of every clone.
    /// </summary>
    public UITranslateToAnimationHandler m_IconExplosionSource;
    /// <summary>
    /// Template cloned as the start point when icons fly from a 3D transform.
    /// </summary>
    public RectTransform m_IconExplosionFromSource;
    public UITranslateToAnimationHandler m_FloatingTextSource;
	public List<UITranslateToAnimationHandler> m_IconExplosionList = new List<UITranslateToAnimationHandler>();
    private Canvas m_Canvas;
    
    /// <summary>
    /// Created once and reused for every pause in SpawnIcons.
    /// </summary>
    private WaitForSeconds m_Wait = new WaitForSeconds(0.15f);
    
    public static CurrencyExplosionManager Get()
    {
        return s_Singleton;
    }

    public void SpawnFloatingText(int amount, Sprite iconSprite, Transform worldParent)
    {
        UITranslateToAnimationHandler handler = Instantiate(m_FloatingTextSource);
        ((MonoBehaviour)handler).transform.SetParent(((MonoBehaviour)m_FloatingTextSource).transform.parent, false);
        ((MonoBehaviour)handler).transform.localPosition = Vector3.zero;

        // The start point is briefly parented to the world transform to snap to its origin, then
        // moved back under the clone with its world position kept, so the text starts where
        // worldParent is.
        RectTransform animFrom = handler.GetAnimateFrom();
        animFrom.SetParent(worldParent.transform, true);
        animFrom.localPosition = Vector3.zero;
        animFrom.SetParent(((MonoBehaviour)handler).transform, true);

        ((MonoBehaviour)handler).GetComponentInChildren<Image>(true).sprite = iconSprite;
        // Shows the amount with a leading plus sign, formatted by Core.Util.FormatNumber.
        LocUtil.AssignText(((MonoBehaviour)handler).GetComponentInChildren<Text>(true), string.Format("+{0}", Core.Util.FormatNumber(amount)));
        ((MonoBehaviour)handler).gameObject.SetActive(true);
        handler.PlayAnimation(true);
    }

    public void SpawnIconExplosion3D(Transform animateFrom3D, RectTransform animateTo, Sprite iconSprite, int iconCount, UnityEngine.Events.UnityAction onSingleCompleteAction = null, UnityEngine.Events.UnityAction onFullCompleteAction = null)
    {
        // Passes null as the UI source so the world transform drives the start point.
        StartCoroutine(this.SpawnIcons(null, animateFrom3D, animateTo, iconSprite, iconCount, onSingleCompleteAction, onFullCompleteAction));
    }

    public void SpawnIconExplosion(RectTransform animateFrom, RectTransform animateTo, Sprite iconSprite, int iconCount, UnityEngine.Events.UnityAction onSingleCompleteAction = null, UnityEngine.Events.UnityAction onFullCompleteAction = null)
    {
        StartCoroutine(this.SpawnIcons(animateFrom, null, animateTo, iconSprite, iconCount, onSingleCompleteAction, onFullCompleteAction));
    }

    /// <summary>
    /// Clones one handler per icon, all flying to the same target; the per-icon callback is
    /// attached to every clone, while the full-completion callback goes only on the last.
    /// </summary>
    private IEnumerator SpawnIcons(RectTransform animateFrom, Transform worldAnimateFrom, RectTransform animateTo, Sprite iconSprite, int iconCount, UnityEngine.Events.UnityAction onSingleCompleteAction = null, UnityEngine.Events.UnityAction onFullCompleteAction = null)
    {
        UIBaseAnimationHandler lastHandler = null;
        float startDelay = 0f;

        RectTransform animFrom = null;
        UITranslateToAnimationHandler handler = m_IconExplosionSource;
        // One anchor object follows the world transform for the whole burst and is shared by every
        // icon.
        if(worldAnimateFrom != null)
        {
            animFrom = Instantiate(m_IconExplosionFromSource);
            animFrom.transform.SetParent(handler.transform.parent, false);
            animFrom.gameObject.AddComponent<UIWorldAnchor>().Anchor(worldAnimateFrom, Vector3.zero);
        }

        for (int i = 0; i < iconCount; ++i)
        {
            UITranslateToAnimationHandler animationHandler = null;

            // Past 60 live icons, forcing events on the entry at index 7 runs its removal
            // callback, trimming the list while keeping the earliest entries; the count check
            // guarantees that index exists.
            if (m_IconExplosionList.Count > MAX_EXPLOSION_COUNT)
            {
                // get rid of the 7th items so that we don't get rid of the first few coin/energy icons
                m_IconExplosionList[7].ForceAllEvents();
            }
            // Tracked before its animation starts, so PurgeIcons and the cap can reach it.
            animationHandler = Instantiate(handler);
			m_IconExplosionList.Add(animationHandler);

                ((MonoBehaviour)animationHandler).transform.SetParent(((MonoBehaviour)handler).transform.parent, false);
            ((MonoBehaviour)animationHandler).GetComponentInChildren<Image>(true).sprite = iconSprite;
            animationHandler.SetStartDelay(startDelay);
            if(worldAnimateFrom != null)
            {
                animationHandler.SetAnimateFrom(animFrom);
            }
            else if(animateFrom != null)
            {
                animationHandler.SetAnimateFrom(animateFrom);
            }
            animationHandler.SetAnimateTo(animateTo);
            // The second event removes this clone from the tracking list, so the list holds only
            // icons still animating.
            animationHandler.AddAnimationEvent(-1f, onSingleCompleteAction);
			animationHandler.AddAnimationEvent(-1f, () => {
				m_IconExplosionList.Remove(animationHandler);
			});

            ((MonoBehaviour)animationHandler).gameObject.SetActive(true);

            animationHandler.PlayAnimation(true);

            lastHandler = animationHandler;

            // Delays accumulate: each icon waits 0 to 0.05 s longer than the one before, so the
            // tenth icon starts up to about 0.45 s after the first.
            startDelay += Random.Range(ICON_EXPLOSION_STAGGERING_MIN, ICON_EXPLOSION_STAGGERING_MAX);

            // Pauses 0.15 s after icons 0, 2, 4 and so on, so five icons spawn as {0}, {1,2},
            // {3,4} with a pause after each group.
            if (i % 2 == 0)
                yield return m_Wait;
        }

        // With iconCount zero no clone exists, so onFullCompleteAction is never attached or
        // called.
        if (lastHandler != null)
        {
            if(onFullCompleteAction != null)
                lastHandler.AddAnimationEvent(-1f, onFullCompleteAction);

            if(worldAnimateFrom != null)
            {
                // The shared anchor is destroyed only with the last icon's events, because every
                // earlier icon uses it as its start point.
                lastHandler.AddAnimationEvent(-1f, delegate
                {
                    Destroy(animFrom.gameObject);
                });
            }
        }
    }

    public void SpawnCurrencyExplosion(RectTransform animateFrom, RectTransform target, Sprite icon, int splosionCount, UnityEngine.Events.UnityAction onSingleCompleteAction = null, UnityEngine.Events.UnityAction onCompleteAction = null)
    {
        SpawnCurrencyExplosionInternal(animateFrom, null, target, icon, splosionCount, onSingleCompleteAction, onCompleteAction);
    }

    /// <summary>
    /// Works from the end, removing each entry before destroying it, so no index shifts during the
    /// loop.
    /// </summary>
    public void PurgeIcons()
    {
		if(m_IconExplosionList == null)
			return;
		while(m_IconExplosionList.Count > 0)
		{
			var last = m_IconExplosionList[m_IconExplosionList.Count - 1].gameObject;
			m_IconExplosionList.RemoveAt(m_IconExplosionList.Count - 1);
			GameObject.Destroy(last);
		}
    }
    
    private void SpawnCurrencyExplosionInternal(RectTransform animateFrom, Transform worldAnimateFrom, RectTransform target, Sprite icon, int splosionCount, UnityEngine.Events.UnityAction onSingleCompleteAction = null, UnityEngine.Events.UnityAction onCompleteAction = null)
    {
        StartCoroutine(this.SpawnIcons(animateFrom, worldAnimateFrom, target, icon, splosionCount, onSingleCompleteAction, onCompleteAction));
    }

    private void Awake()
    {
        s_Singleton = this;

        // Templates are hidden so that only their clones are visible.
        m_IconExplosionSource.gameObject.SetActive(false);
        m_FloatingTextSource.gameObject.SetActive(false);
    }

    private void OnDestroy()
    {
        // Clears the singleton only if it still points at this instance, so destroying an older
        // copy leaves a newer registration in place.
        if (s_Singleton != null && s_Singleton.GetInstanceID() == GetInstanceID())
        {
            s_Singleton = null;
        }
    }
}
