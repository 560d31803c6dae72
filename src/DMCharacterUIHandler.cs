/*
 * Drives the overhead UI for one battle character: a health bar, optional health text, a status
 * bar and strong/weak indicators. Awake reparents these pieces under separate parent transforms
 * and tracks them in one list, so they can be moved, reordered and faded together.
 * SetBattleCharacter binds a character to this handler and to its child widgets, and
 * ClearBattleCharacter undoes that binding. Each frame, Update first settles visibility, fading
 * the tracked pieces only when visibility changes. It then projects the character's overhead point
 * onto the canvas and moves every tracked piece there.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using Core;
using Core.UI;

using I2.Loc;

public class DMCharacterUIHandler : MonoBehaviour
{
	/**********************************************************************/
	/// Constants
	/**********************************************************************/
	private static readonly float FADE_DURATION = 0.25f;

	/**********************************************************************/
	/// Members
	/**********************************************************************/
	[Header("General")]
		[SerializeField]
		private DMHealthBar m_HealthBar;

		/// <summary>
		/// Optional. Awake moves and tracks it only when it is set and repositioning is allowed.
		/// </summary>
		[SerializeField]
		private GameObject m_HealthText;

		[SerializeField]
		private Text m_NameText;

		[SerializeField]
		private DMStatusBar m_StatusBar;

		[SerializeField]
		private DMStrongWeakIndicators m_StrongWeakIndicators;

	/// <summary>
	/// Optional. When set, it receives the bound character's affinity image on each bind.
	/// </summary>
	public SpriteSwapper propertyImage;

	[Header("Parents")]
		[SerializeField]
		private Transform m_HealthBarParent;

		[SerializeField]
		private Transform m_HealthTextParent;

		[SerializeField]
		private Transform m_StatusBarParent;

		[SerializeField]
		private Transform m_IndicatorParent;

	[Header("Misc")]
		[SerializeField]
		private bool m_DontReposition;

		[System.NonSerialized]
		public bool m_Hide = false;

		/// <summary>
		/// Holds the result of the last CalculateBounds. GetBounds returns it without recomputing,
		/// so it is an empty Rect until CalculateBounds has run.
		/// </summary>
		private Rect m_ScreenRect = new Rect();
		private RectTransform m_RectTransform;
		/// <summary>
		/// Awake fills this list and m_HandledTints in the same order, so index i of one pairs with
		/// index i of the other.
		/// </summary>
		private List<Transform> m_HandledTransforms = new List<Transform>();
		private List<UITintable> m_HandledTints = new List<UITintable>();
		private BattleCharacter m_BattleCharacter;
		/// <summary>
		/// Starts false to match Awake deactivating every piece, so the first frame with a visible
		/// character triggers FadeIn.
		/// </summary>
		private bool m_Visible = false;

	/**********************************************************************/
	/// Setters
	/**********************************************************************/
	public void SetBattleCharacter(BattleCharacter battleCharacter)
	{
		// A null argument is logged and ignored, and the current binding stays.
		if(battleCharacter == null)
		{
			Debug.LogError("DMCharacterUIHandler.SetBattleCharacter: Null battleCharacter");
			return;
		}

		// Rebinding the same character is a no-op, so the health bar keeps its queued animations
		// and is not reset.
		if(battleCharacter == m_BattleCharacter)
		{
			return;
		}

		// When another character is bound, that character's back reference is cleared so it no
		// longer points at this handler.
		if(IsInUse())
		{
			Debug.LogError("DMCharacterUIHandler.SetBattleCharacter: Stealing a character UI handler that is already being used.\n" +
				"Current character id: " + m_BattleCharacter.character.id + " unitID: " + m_BattleCharacter.character.unitID + " teamIndex: " + m_BattleCharacter.teamIndex + "\n" +
				"New character id: " + battleCharacter.character.id + " unitID: " + battleCharacter.character.unitID + " teamIndex: " + battleCharacter.teamIndex);

			m_BattleCharacter.currentUIHandler = null;
		}

		m_BattleCharacter = battleCharacter;
		m_BattleCharacter.currentUIHandler = this;
		m_HealthBar.SetBattleCharacter(battleCharacter);
		m_StatusBar.SetBattleCharacter(battleCharacter);
		// Bonus damage markers from the previous character are cleared on every bind.
		m_StrongWeakIndicators.ClearBonusDamageEffects();

		if(propertyImage != null)
		{
			propertyImage.SetSprite(battleCharacter.character.affinityImage);
		}

		if(m_NameText != null && battleCharacter != null && battleCharacter.character != null)
		{
			m_NameText.text = battleCharacter.character.localizedDisplayName;
		}
	}

	public Vector2 GetTutorialAffinityAnchor()
	{
		return m_StrongWeakIndicators.GetTutorialAffinityAnchor();
	}

	/**********************************************************************/
	/// Property Calcualtions
	/**********************************************************************/
	public Rect CalculateBounds()
	{
		// The RectTransform is looked up once and cached. If there is none, the previous rect is
		// returned unchanged.
		if(m_RectTransform == null)
		{
			m_RectTransform = transform as RectTransform;
		}

		if(m_RectTransform == null)
		{
			return m_ScreenRect;
		}

		m_ScreenRect = Core.Util.ScreenRectForRectTransform(m_RectTransform);

		// Needs a bound character. The rect grows by its own width toward one side. For example, x
		// 100..150 (width 50) becomes 100..200 for the hero team and 50..150 otherwise.
		if(GetBattleCharacter().isHeroTeam)
		{
			m_ScreenRect.xMax += m_ScreenRect.width;
		}
		else
		{
			m_ScreenRect.xMin -= m_ScreenRect.width;
		}

		return m_ScreenRect;
	}

	/**********************************************************************/
	/// Getters
	/**********************************************************************/
	public Rect GetBounds()
	{
		return m_ScreenRect;
	}

	/**********************************************************************/
	/// Event Handling
	/**********************************************************************/
	public void ClickProperty()
	{
		// Needs a bound character, since it reads the current affinity from it.
		Tooltip.Get().OpenTooltip(m_BattleCharacter.character.currentAffinity);
	}
	
	public void ClearBattleCharacter()
	{
		// The back reference is cleared only when a character is bound, but the child widgets are
		// cleared either way.
		if(IsInUse())
		{
			m_BattleCharacter.currentUIHandler = null;
		}

		m_BattleCharacter = null;
		m_HealthBar.ClearBattleCharacter();
		m_StatusBar.ClearBattleCharacter();
		m_StrongWeakIndicators.ClearBonusDamageEffects();
	}

	/**********************************************************************/
	/// Tweaking
	/**********************************************************************/
	public void SetAsFirstSibling()
	{
		// Each tracked piece moves to the front of its own parent's child list, so it draws behind
		// its siblings there.
		foreach(Transform transform in m_HandledTransforms)
		{
			transform.transform.SetAsFirstSibling();
		}
	}

	public void ShowBonusDamageEffect(float damgeModifier)
	{
		m_StrongWeakIndicators.ShowBonusDamageEffect(damgeModifier);
	}

	/// <summary>
	/// Preview calls are forwarded only while a character is bound. StartNewPreview below works the
	/// same way.
	/// </summary>
	public void EndPreview()
	{
		if(m_BattleCharacter != null)
		{
			m_BattleCharacter.character.EndPreview();
		}
	}

	public void StartNewPreview()
	{
		if(m_BattleCharacter != null)
		{
			m_BattleCharacter.character.StartNewPreview();
		}
	}

	public void ClearBonusDamageEffects()
	{
		m_StrongWeakIndicators.ClearBonusDamageEffects();
	}

	/**********************************************************************/
	/// Getters
	/**********************************************************************/
	public BattleCharacter GetBattleCharacter()
	{
		return m_BattleCharacter;
	}

	public bool IsInUse()
	{
		return m_BattleCharacter != null;
	}

	/**********************************************************************/
	/// Private
	/**********************************************************************/
	public void PositionUI()
	{
		if(m_DontReposition || m_BattleCharacter == null)
		{
			return;
		}
		
		// Projection needs a canvas. Without one, the UI stays where it is.
		Canvas canvas = Core.Util.GetComponentInHighestParent<Canvas>(transform);

		if(canvas == null)
		{
			return;
		}

		Vector3 overheadPoint = m_BattleCharacter.battleChar.GetFixedOverheadPoint();
		Vector3 result = Core.Util.ProjectOntoCanvas(overheadPoint, canvas);
		// The pieces were reparented away in Awake, so they do not follow this transform and each
		// one is given the same position explicitly.
		transform.position = result;
		
		foreach(Transform transform in m_HandledTransforms)
		{
			transform.position = result;
		}
	}

	private void FadeIn()
	{
		foreach(UITintable tint in m_HandledTints)
		{
			tint.gameObject.SetActive(true);
				
			// Alpha is reset to zero only when no fade is running, so a fade-in that interrupts a
			// fade-out continues from the current alpha.
			if(tint.IsFading() == false)
			{
				tint.SetAlpha(0.0f);
			}

			tint.StartFadeIn(FADE_DURATION);
		}
	}

	private void FadeOut()
	{
		// In a for loop because we need an index value
		for(int i = 0; i < m_HandledTints.Count; ++i)
		{
			// Each delegate captures its own copy of the index. Capturing the loop variable would
			// give every callback the final count. The callback deactivates the piece once its
			// fade-out ends.
			int index = i;
			m_HandledTints[index].StartFadeOut(FADE_DURATION, delegate{ m_HandledTints[index].gameObject.SetActive(false); } );
		}
	}

	private void SetVisible()
	{
		// Character is in the process of fading out so we shouldn't really touch this
		bool previewCheck = m_BattleCharacter != null && m_BattleCharacter.character != null && m_BattleCharacter.character.isDead && m_BattleCharacter.deathHandler.IsDead() && m_HealthBar.IsUpdating() == false;

		// In preview, if the preview does not kill the character or its revival is blocked, the
		// hide decision is cancelled so the UI stays up.
		bool previewDeath = m_BattleCharacter != null && m_BattleCharacter.character.InPreview() &&
			(!m_BattleCharacter.character.IsDeadPreview() || m_BattleCharacter.character.IsRevivedBlockedPreview());

		previewCheck = previewCheck && !previewDeath;

		bool newVisible = m_Hide == false && m_BattleCharacter != null && previewCheck == false;
		
		// Fades start only when visibility flips, so they are not restarted every frame.
		if(newVisible != m_Visible)
		{
			m_Visible = newVisible;

			if(m_Visible)
			{
				FadeIn();
			}
			else
			{
				FadeOut();
			}
		}
	}

	private void Awake()
	{
		// SetParent with false keeps each piece's local layout values under its new parent.
		m_HandledTransforms.Add(m_HealthBar.transform);
		m_HealthBar.transform.SetParent(m_HealthBarParent, false);

		if(m_HealthText != null && m_DontReposition == false)
		{
			m_HandledTransforms.Add(m_HealthText.transform);
			m_HealthText.transform.SetParent(m_HealthTextParent, false);
		}

		m_HandledTransforms.Add(m_StatusBar.transform);
		m_StatusBar.transform.SetParent(m_StatusBarParent, false);

		m_HandledTransforms.Add(m_StrongWeakIndicators.transform);
		m_StrongWeakIndicators.transform.SetParent(m_IndicatorParent, false);

		for(int i = 0; i < m_HandledTransforms.Count; ++i)
		{
			// Every tracked piece gets a UITintable, adding one if missing. Each piece is then
			// deactivated so it stays hidden until the first FadeIn.
			UITintable tintable = m_HandledTransforms[i].GetComponent<UITintable>();
			if(tintable == null)
			{
				tintable = m_HandledTransforms[i].gameObject.AddComponent<UITintable>();
			}

			m_HandledTints.Add(tintable);

			m_HandledTransforms[i].gameObject.SetActive(false);
		}
	}

	private void Update()
	{
		// Visibility is settled before positioning. PositionUI still runs for hidden pieces while
		// a character is bound.
		SetVisible();
		PositionUI();
	}
}
