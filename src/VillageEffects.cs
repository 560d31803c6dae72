/*
 * Spawns effect prefabs by EffectType through a scene-wide instance available from Get. Awake
 * registers the instance and OnDestroy clears it, so Get returns null when no instance exists. The
 * enum value indexes m_effectsList, so the list order must match the enum order.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class VillageEffects : MonoBehaviour
{
    public Camera m_effectCam;
    public List< GameObject > m_effectsList;


    private static VillageEffects s_Singleton = null;
    public enum EffectType
    {
        confetti,
        lvlUp,
        lvlUpSmall,
        rankUp,
        rankUpSmall,
        magicPurpleFlashSmall,
        magicPurpleFlashDouble,
        FX_RewardsChest_Intro,
        FX_Magic_ChestReward_Blue,
        FX_Magic_BlueFlash_Small,
        FX_Magic_BlueFlash_Double,
        FX_Magic_RedFlash_Small,
        FX_Magic_RedFlash_Double,
        FX_Magic_YellowFlash_Small,
        FX_Magic_YellowFlash_Double,
        FX_Magic_RankUp,
        FX_Magic_Awakening_Particles
    }

    public static VillageEffects Get()
    {
        return s_Singleton;
    }

    /// <summary>
    /// Spawns at worldPos + offset and destroys the effect after lifeTime seconds, 5 by default.
    /// Layer 5 is set on the root and its direct children only.
    /// </summary>
    public void InstantiateEffect( EffectType eType, Vector3 worldPos, Vector3 offset = default( Vector3 ), float lifeTime = 5.0f )
    {

        GameObject fx = null;
        fx = Instantiate( m_effectsList[ (int)eType ] );
        fx.transform.position = worldPos + offset;
        Destroy( fx, lifeTime );
		fx.gameObject.layer = 5;
		for ( int i = 0; i < fx.gameObject.transform.childCount; ++i ) 
			fx.gameObject.transform.GetChild(i).gameObject.layer = 5;
    }

    /// <summary>
    /// Places the effect at the rect's world position plus offset and leaves its layer unchanged.
    /// </summary>
    public void InstantiateUIEffect( EffectType eType, RectTransform targetRect, Vector3 offset = default( Vector3 ), float lifeTime = 5.0f )
    {
        GameObject fx = null;
        fx = Instantiate( m_effectsList[ (int)eType ] );
        fx.name = "UI effect";
        fx.transform.position = targetRect.transform.position + offset;
        Destroy( fx, lifeTime );
    }

    private void Awake()
    {
        s_Singleton = this;
    }

    private void OnDestroy()
    {
        s_Singleton = null;
    }
};
