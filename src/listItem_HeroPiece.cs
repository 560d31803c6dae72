/*
 * Displays a hero-piece icon with a quantity label and an idle effect whose skin follows the
 * character's affinity. It can also show a looted state with a reset timer and greyscale, play an
 * entrance animation, and open hero info when clicked. One Setup overload takes a character
 * directly; the other takes an item token and maps it to a character with ByTokenID. Animate arms
 * state that Update advances, enabling the hit and idle effects at the end. OnClicked uses the
 * character cached by Setup.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using Spine.Unity;

public class listItem_HeroPiece : MonoBehaviour
{
	public static readonly float ANIMATION_WAIT_TIME = 0.35f;
	private static readonly float TOTAL_ANIMATION_DURATION = 0.4f;
	private static readonly float ALPHA_ANIMATION_DURATION = 0.05f;
	/// <summary>
	/// Indexed by the position of the character's affinity in GSCharacter.affinities, so the two
	/// orders must line up.
	/// </summary>
	private static readonly string[] SKIN_NAMES = { "Black", "Yellow", "Purple", "Red", "Green" };

	public SpriteSwapper	m_Hero;
	public Text				m_Quantity;
	public UITintable		m_Tint;
	public GameObject		m_IdleFX;
	public GameObject		m_AnimationHitFX;
	public GameObject		m_LootResetPanel;
	public Text				m_ResetTimer;
	/// <summary>
	/// Stays -1 until a looted Setup stores its timer.
	/// </summary>
	public float			m_ResetTime = -1;
	public UIDesaturater	m_Desaturater;
	public Image			m_AlternateBackground;
	public GSCharacter		m_CachedCharacter;

	private bool m_Animating = false;
	private float m_Timer;
	private AnimationCurve m_AnimationCurve;

    /// <summary>
    /// Loads the prefab from Resources, clones it and runs Setup; the caller parents the result.
    /// </summary>
    public static listItem_HeroPiece Instantiate(GSCharacter c, int quantity, bool showQ = true, bool useAlternateBG = false)
	{
		listItem_HeroPiece ret = Instantiate( Resources.Load< listItem_HeroPiece >(ResourcePaths.LISTITEM_HERO_PIECE_RESOURCES_PATH ) );

		ret.Setup(c, quantity, showQ, useAlternateBG);

		return ret;
	}

    public void Setup(GSCharacter c, int quantity, bool showQ = true, bool useAlternateBG = false)
	{
		// The object is activated first, so a hidden item becomes visible on Setup.
		gameObject.SetActive( true );

		// A null character keeps the previous sprite and cached character and skips the skin
		// change.
		if( c != null )
		{
			m_CachedCharacter = c;
			m_Hero.SetSprite(c.image);
		}

		if( showQ )
		{
			m_Quantity.text = "x"+quantity;
		}
		else
		{
			m_Quantity.text = string.Empty;
		}

		// IndexOf returns -1 for an unknown affinity, which skips the skin; an affinity at index 2
		// selects "Purple".
		int af = (c != null) ? GSCharacter.affinities.IndexOf(c.affinity) : -1;
		if( af >= 0 )
		{
			SkeletonGraphic spine = m_IdleFX.GetComponentInChildren<SkeletonGraphic>();
			spine.initialSkinName = SKIN_NAMES[af];
			// Initialize(true) rebuilds the skeleton so the new initial skin takes effect.
			spine.Initialize(true);
		}

		if( m_AlternateBackground != null )
		{
			if( useAlternateBG )
				m_AlternateBackground.enabled = true;
			else
				m_AlternateBackground.enabled = false;
		}
	}	
	public void Setup(GSItem c, string quantity, bool looted, float timer, bool showQ = true, bool useAlternateBG = false)
	{
		gameObject.SetActive( true );

		if( c != null )
		{

			// The item ID is a token mapped to its character; here the quantity arrives as
			// preformatted text.
			m_CachedCharacter = GSCharacter.ByTokenID(c.ID);
			m_Hero.SetSprite(m_CachedCharacter.image); 
		}

		if( showQ )
		{
			m_Quantity.text = quantity;
		}
		else
		{
			m_Quantity.text = string.Empty;
		}

		int af = (c != null) ? GSCharacter.affinities.IndexOf(GSCharacter.ByTokenID(c.ID).affinity) : -1;
		if( af >= 0 )
		{
			SkeletonGraphic spine = m_IdleFX.GetComponentInChildren<SkeletonGraphic>();
			spine.initialSkinName = SKIN_NAMES[af];
			spine.Initialize(true);
		}

		// A Setup that is not looted leaves the panel and greyscale as an earlier looted call set
		// them.
		if( looted )
		{
			m_LootResetPanel.SetActive(true);
			m_ResetTime = timer;
			m_ResetTimer.text = timer.ToString();
			m_Desaturater.SetGreyscaled( true );
		}

		if( m_AlternateBackground != null )
		{
			if( useAlternateBG )
				m_AlternateBackground.enabled = true;
			else
				m_AlternateBackground.enabled = false;
		}
	}	

	/// <summary>
	/// Hides or shows the hero sprite and quantity together; this does nothing if m_Hero is
	/// unassigned.
	/// </summary>
	public void SetHeroImageVisable(bool b)
	{
		if( m_Hero != null )
		{
			m_Hero.gameObject.SetActive( b );
			m_Quantity.gameObject.SetActive( b );
		}
	}

	static public void Animate(Transform transform, AnimationCurve animationCurve)
	{
		listItem_HeroPiece heroPiece = transform.GetComponent<listItem_HeroPiece>();
		if( heroPiece == null )
			return;

		if( transform.GetComponent<UIButtonBloop>() != null )
			transform.GetComponent<UIButtonBloop>().ignoreOnInstantiateTime = 5.0f;

		heroPiece.m_Animating = true;
		heroPiece.m_Timer = 0.0f;
		heroPiece.m_AnimationCurve = animationCurve;
	}

	void Update()
	{
		if( !m_Animating )
			return;

		m_Timer += Time.deltaTime;
		float step = m_AnimationCurve.Evaluate( m_Timer / TOTAL_ANIMATION_DURATION );
		// Scale drops from 6x to 1x unclamped, while rotation uses a clamped Lerp from 120° to 0,
		// so curve overshoot affects only the scale; at 0.2 s the curve is sampled at 0.5.
		transform.localScale = Vector3.LerpUnclamped( Vector3.one * 6f, Vector3.one, step );
		transform.localEulerAngles = Vector3.Lerp( Vector3.forward * 120f, Vector3.zero, step );
		m_Tint.SetAlpha( Mathf.Clamp01(m_Timer / ALPHA_ANIMATION_DURATION) );


		if( m_Timer > TOTAL_ANIMATION_DURATION )
		{
			// Once the animation ends, the hit and idle effects turn on and the transform snaps to
			// rest.
			m_AnimationHitFX.SetActive(true);
			m_IdleFX.SetActive(true);
			transform.localScale = Vector3.one;
			transform.localEulerAngles = Vector3.zero;
			m_Tint.SetAlpha( 1f );
			m_Animating = false;
		}
	}

	public void OnClicked()
	{
		// open the Character Menu
		VillageManager.Instance.OpenMenu<Menu_HeroInfo>( VillageManager.MenuType.Menu_HeroInfo, (Menu_HeroInfo menu) =>
			{
				// Uses the character cached by the last Setup call that received a non-null input.
				menu.SetupFromStatic(m_CachedCharacter, true);
			});
	}

}
