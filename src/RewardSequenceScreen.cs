using System;
using System.Collections;
using ServerObjects;
using Spine.Unity;
using UnityEngine;

/// <summary>
/// World-space reward screen: a chest in the given skin opens and the rewards of a server reply
/// appear one by one; closing it calls the caller back.
/// </summary>
public class RewardSequenceScreen : GameMenu, IGameMenu
{
    public enum Skintype { Treasure, GotachBox, Bronze, Silver, Gold, Platinum, Diamond, Master }

    [SerializeField] SkeletonGraphic m_Chest;
    [SerializeField] Transform m_RewardContainer;
    [SerializeField] GameObject m_ButtonClose;
    [SerializeField] float m_OpenDelay = 1f;
    [SerializeField] float m_RewardInterval = 0.15f;

    Action m_OnComplete;
    Action m_OnShown;

    /// <summary>
    /// League chests follow the PvP tier order (tier 1 is Bronze); other tiers get the treasure chest.
    /// </summary>
    public static Skintype GetSkinForPvpTier(int tier)
    {
        int skin = (int)Skintype.Bronze + tier - 1;
        return (tier >= 1 && skin <= (int)Skintype.Master) ? (Skintype)skin : Skintype.Treasure;
    }

    public void Setup(ServerObj_Response response, Skintype skin, Action onComplete = null, Action onShown = null)
    {
        Setup(response, skin.ToString(), onComplete, onShown);
    }

    /// <summary>
    /// onShown runs once every reward is on screen, onComplete once the screen closes.
    /// </summary>
    public void Setup(ServerObj_Response response, string skinName, Action onComplete, Action onShown)
    {
        m_OnComplete = onComplete;
        m_OnShown = onShown;
        m_ButtonClose.SetActive(false);
        foreach (Transform child in m_RewardContainer)
            Destroy(child.gameObject);

        if (m_Chest.Skeleton != null)
            m_Chest.Skeleton.SetSkin(string.IsNullOrEmpty(skinName) ? Skintype.Treasure.ToString() : skinName);
        StopAllCoroutines();
        StartCoroutine(PlaySequence(response));
    }

    IEnumerator PlaySequence(ServerObj_Response response)
    {
        m_Chest.AnimationState.SetAnimation(0, "open", false);
        Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_quest_rewards_scoop");
        yield return new WaitForSeconds(m_OpenDelay);

        if (response != null)
        {
            menu_ShowRewards.AddRewardItems(response, m_RewardContainer);
            foreach (Transform child in m_RewardContainer)
            {
                child.gameObject.SetActive(false);
            }
            foreach (Transform child in m_RewardContainer)
            {
                child.gameObject.SetActive(true);
                ZoopAnimation.StartZoop(child.gameObject, true);
                yield return new WaitForSeconds(m_RewardInterval);
            }
        }

        m_ButtonClose.SetActive(true);
        if (m_OnShown != null)
            m_OnShown();
    }

    public override void OnMenuClose()
    {
        StopAllCoroutines();
        Action onComplete = m_OnComplete;
        m_OnComplete = null;
        if (onComplete != null)
            onComplete();
    }

    public void ChangeTopConfig()
    {
        if (VillageManager.Instance != null)
        {
            VillageManager.Instance.SetBottomVisible(false);
            VillageManager.Instance.SetTopVisible(false);
        }
    }
}
