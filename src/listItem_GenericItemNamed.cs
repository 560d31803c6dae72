/*
 * Shows one item icon with either a quantity label or a localized caption, and can play a pop-in
 * entrance animation. Setup fills an existing instance from item data, while
 * InstantiateWithSpriteAndName clones the prefab and fills it from a sprite path and a name. The
 * static Animate arms per-instance state (flag, timer, curve), which Update advances every frame.
 * When the timer runs out, Update snaps the item to its resting scale and full alpha.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class listItem_GenericItemNamed : MonoBehaviour
{
	public static readonly float ANIMATION_WAIT_TIME = 0.075f;
	/// <summary>
	/// Seconds over which the curve input runs from 0 to 1; passing it also ends the animation.
	/// </summary>
	private static readonly float TOTAL_ANIMATION_DURATION = 0.3f;
	private static readonly float ALPHA_ANIMATION_DURATION = 0.05f;

	[SerializeField]
	protected SpriteSwapper	m_Img;
	[SerializeField]
	protected Text			m_TxtQuantity;
	[SerializeField]
	protected Image			m_BackgroundImage;
	[SerializeField]
	protected UITintable	m_Tint;
	[SerializeField]
	protected GameObject	m_AnimationHitFX;
	[SerializeField]
	protected Image			m_AlternateBackground;

	/// <summary>
	/// These three are written only by Animate and read by Update.
	/// </summary>
	private bool m_Animating = false;
	private float m_Timer;
	private AnimationCurve m_AnimationCurve;

	public void Setup( GSItem item, int minAmount, int maxAmount, bool showBackground = true, bool useAlternateBG = false)
	{
		// The database sprite is tried first, and item.img is used only if the swapper ends up
		// with no sprite.
		m_Img.SetSprite( DB.ItemDB.LoadSpriteImageName(item.ID ), false );
		if( m_Img.myImg.sprite == null )
		{
			m_Img.SetSprite( item.img, false );
		}
		if( showBackground == false && m_BackgroundImage != null)
		{
			m_BackgroundImage.enabled = false;
		}

		if( m_AlternateBackground != null )
		{
			if( useAlternateBG )
			{
				m_AlternateBackground.enabled = true;
				// The alternate background replaces the normal one, so the normal one is turned
				// off even when showBackground is true.
				m_BackgroundImage.enabled = false;
			}
			else
				m_AlternateBackground.enabled = false;
		}

		// Equal bounds give a fixed count such as "x5"; different bounds give a range such as
		// "2-4".
		if( minAmount == maxAmount )
		{
			m_TxtQuantity.text = "x" + minAmount;
		}
		else
		{
			m_TxtQuantity.text = minAmount + "-" + maxAmount;
		}

		// The tooltip is optional and is filled only if a TooltipButton exists among the children.
		TooltipButton tooltipButton = GetComponentInChildren<TooltipButton>();
		if( tooltipButton != null )
		{
			tooltipButton.SetCustomTooltipWithImage( item.localizedDisplayName, item.localizedDisplayDescription, item.img );
		}
	}

	static public listItem_GenericItemNamed InstantiateWithSpriteAndName( string spritePath, string name, bool showBackground = true, bool useAlternateBG = false)
	{
		// Each call loads the prefab from Resources and clones it; the caller owns the clone and
		// must parent it.
		listItem_GenericItemNamed ret = Instantiate( Resources.Load< listItem_GenericItemNamed >( ResourcePaths.LISTITEM_GENERICNAMED_RESOURCES_PATH ) );
		ret.m_Img.SetSprite( spritePath, false );
		if( showBackground == false && ret.m_BackgroundImage != null)
		{
			ret.m_BackgroundImage.enabled = false;
		}

		if( ret.m_AlternateBackground != null )
		{
			if( useAlternateBG )
			{
				ret.m_AlternateBackground.enabled = true;
				ret.m_BackgroundImage.enabled = false;
			}
			else
				ret.m_AlternateBackground.enabled = false;
		}
		// In this mode the quantity text shows the localized name instead of a count.
		ret.m_TxtQuantity.text = LocUtil.Localize(name);

		return ret;
	}

	static public void Animate(Transform transform, AnimationCurve animationCurve)
	{
		listItem_GenericItemNamed nameItem = transform.GetComponent<listItem_GenericItemNamed>();
		if( nameItem == null )
			return;

		if( transform.GetComponent<UIButtonBloop>() != null )
			transform.GetComponent<UIButtonBloop>().ignoreOnInstantiateTime = 5.0f;

		nameItem.m_Animating = true;
		nameItem.m_Timer = 0.0f;
		nameItem.m_AnimationCurve = animationCurve;
	}

	void Update()
	{
		if( !m_Animating )
			return;

		m_Timer += Time.deltaTime;
		// Example: at 0.15 s the curve is sampled at 0.5. Scale is lerped unclamped from 3x to 1x,
		// so curve values above 1 shrink the item below 1x, while alpha is already full after 0.05
		// s.
		float step = m_AnimationCurve.Evaluate( m_Timer / TOTAL_ANIMATION_DURATION );
		transform.localScale = Vector3.LerpUnclamped( Vector3.one * 3f , Vector3.one, step );
		m_Tint.SetAlpha( Mathf.Clamp01(m_Timer / ALPHA_ANIMATION_DURATION) );

		// The last sampled frame may not land exactly on the rest values, so scale and alpha are
		// set explicitly here.
		if( m_Timer > TOTAL_ANIMATION_DURATION )
		{
			transform.localScale = Vector3.one;
			m_Tint.SetAlpha( 1f );
			if( m_AnimationHitFX != null )
				m_AnimationHitFX.SetActive(true);
			m_Animating = false;
		}
	}
}
