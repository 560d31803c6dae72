/*
 * Animates the display of a character's health, shield and max health as bar segments and a
 * "health/max" text. When the character reports that a value update is required, Update has
 * UpdateValues compare the latest values with what is displayed or already queued. Changed values
 * are appended to per-kind queues, plus one queue that records the order of kinds. LerpValues then
 * plays those changes one at a time, easing the displayed value along m_LerpCurve, and
 * UpdateBarsAndText redraws whenever something changed. In preview nothing is queued. Instead, the
 * preview values are drawn against the displayed ones to show damage or heal segments.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using Core;

[RequireComponent(typeof(RectTransform))]
public class DMHealthBar : MonoBehaviour
{
	/**********************************************************************/
	/// Nested Classes/Enums/etc
	/**********************************************************************/
	private enum ValueUpdate
	{
		/// <summary>
		/// None means no lerp is running. LerpValues starts the next queued change only when the
		/// current kind is None.
		/// </summary>
		None = 0,
		MaxHealth = 1,
		Health = 2,
		Shield = 3,
	}

	/**********************************************************************/
	/// Constants
	/**********************************************************************/
	private static readonly float LERP_RATE = 1.0f;
	/// <summary>
	/// Caps the lerp duration. A change is timed by its size as a fraction of max health divided by
	/// LERP_RATE, so at a rate of 1 a full-bar change would take one second anyway.
	/// </summary>
	private static readonly float MAX_LERP_DURATION = 1.0f;

	/**********************************************************************/
	/// Members
	/**********************************************************************/
	[Header("Settings")]
		[SerializeField]
		private AnimationCurve m_LerpCurve;

	[Header("References")]
		[SerializeField]
		private Text m_HealthText;

		[SerializeField]
		private Image m_HealthBar;

		[SerializeField]
		private Image m_ShieldBar;
		
		[SerializeField]
		private Image m_DamageBar;

		[SerializeField]
		private Image m_HealBar;

		[SerializeField]
		private Image m_GlowBar;

		[SerializeField]
		private Color m_DamageGlowColour = Color.red;

		[SerializeField]
		private Color m_HealGlowColour = Color.green;

	private BattleCharacter m_BattleCharacter;
	/// <summary>
	/// The displayed values. They lag behind the character while a lerp is running.
	/// </summary>
	private float m_MaxHealth;
	private float m_Health;
	private float m_Shield;
	/// <summary>
	/// Per-kind queues of target values. Each entry in m_ValueUpdates consumes the front element of
	/// the queue for its kind, keeping the order across kinds.
	/// </summary>
	private List<float> m_MaxHealthUpdates = new List<float>();
	private List<float> m_HealthUpdates = new List<float>();
	private List<float> m_ShieldUpdates = new List<float>();
	private List<ValueUpdate> m_ValueUpdates = new List<ValueUpdate>();
	private float m_LerpDuration;
	private float m_LerpTimer;
	/// <summary>
	/// The endpoints of the running lerp. During a MaxHealth lerp these hold health, while the
	/// MaxHealth pair below holds the max.
	/// </summary>
	private float m_FromValue;
	private float m_ToValue;
	private float m_FromMaxHealth;
	private float m_ToMaxHealth;
	private ValueUpdate m_ValueUpdate;
	/// <summary>
	/// Set by UpdateValues around preview and by LerpValues on every frame with an active lerp.
	/// Update redraws and then clears it.
	/// </summary>
	private bool m_UpdateNeeded = false;
	/// <summary>
	/// The preview state seen by the last UpdateValues, so the frame that leaves preview still
	/// triggers a redraw.
	/// </summary>
	private bool m_InPreview = false;

	/**********************************************************************/
	/// Setters
	/**********************************************************************/
	public void SetBattleCharacter(BattleCharacter battleCharacter)
	{
		// A null argument is ignored and the previous character is kept.
		if(battleCharacter == null)
		{
			return;
		}

		m_BattleCharacter = battleCharacter;

		// All queues are emptied, any running lerp is cancelled, and the display snaps to current
		// values, so the new character does not animate from the old one's numbers.
		m_MaxHealthUpdates.Clear();
		m_HealthUpdates.Clear();
		m_ShieldUpdates.Clear();
		m_ValueUpdates.Clear();

		m_MaxHealth = m_BattleCharacter.character.maxHP;
		m_Health = m_BattleCharacter.character.hp;
		m_Shield = m_BattleCharacter.character.shield;
		m_ValueUpdate = ValueUpdate.None;


		UpdateBarsAndText();
	}

	public void ClearBattleCharacter()
	{
		// Displayed values and queues are left alone. Update stops until a character is bound
		// again.
		m_BattleCharacter = null;
	}

	/**********************************************************************/
	/// Getters
	/**********************************************************************/
	public bool IsUpdating()
	{
		// Reports true while a lerp is running or still queued. The character UI handler uses this
		// to delay hiding a dead character.
		return m_ValueUpdates.Count > 0 || m_ValueUpdate != ValueUpdate.None;
	}

	/**********************************************************************/
	/// Private
	/**********************************************************************/
	private void UpdateValues()
	{
		if(m_BattleCharacter == null)
		{
			Debug.LogError("DMHealthBar.UpdateValues: Trying to update values on a null battle character.");
			return;
		}

		if(m_BattleCharacter.character == null)
		{
			Debug.LogError("DMHealthBar.UpdateValues: Null character on battle character " + m_BattleCharacter.name + ".", m_BattleCharacter);
			return;
		}

		// A redraw is needed while in preview and on the first poll after leaving it.
		m_UpdateNeeded = m_InPreview || m_BattleCharacter.character.InPreview();
		m_InPreview = m_BattleCharacter.character.InPreview();

		if(m_InPreview == false)
		{
			// New values are compared with the last queued target, or with the displayed value
			// when that queue is empty, so repeated polls with the same value queue nothing.
			// Negative values count as zero.
			float previousMaxHealth = m_MaxHealthUpdates.Count > 0 ? m_MaxHealthUpdates[m_MaxHealthUpdates.Count - 1] : m_MaxHealth;
			float previousHealth = m_HealthUpdates.Count > 0 ? m_HealthUpdates[m_HealthUpdates.Count - 1] : m_Health;
			float previousShield = m_ShieldUpdates.Count > 0 ? m_ShieldUpdates[m_ShieldUpdates.Count - 1] : m_Shield;
			float newMaxHealth = Mathf.Max(m_BattleCharacter.character.maxHP, 0.0f);
			float newHealth = Mathf.Max(m_BattleCharacter.character.hp, 0.0f);
			float newShield = Mathf.Max(m_BattleCharacter.character.shield, 0.0f);

			if(Util.Approximately(newMaxHealth, previousMaxHealth) == false)
			{
				m_MaxHealthUpdates.Add(newMaxHealth);
				m_ValueUpdates.Add(ValueUpdate.MaxHealth);
			}

			if(Util.Approximately(newShield, previousShield) == false)
			{
				m_ShieldUpdates.Add(newShield);
				m_ValueUpdates.Add(ValueUpdate.Shield);
			}

			// Health updates need to go after shield updates or health will get animated fully, then displayed as chipped
			if(Util.Approximately(newHealth, previousHealth) == false)
			{
				m_HealthUpdates.Add(newHealth);
				m_ValueUpdates.Add(ValueUpdate.Health);
			}
		}
	}

	private void LerpValues()
	{
		if(m_ValueUpdate != ValueUpdate.None)
		{
			m_UpdateNeeded = true;

			// A zero-length lerp, where from equals to, clamps to 1 on the first frame with
			// elapsed time and ends there.
			m_LerpTimer += Time.deltaTime;

			float lerpPercent = Mathf.Clamp01(m_LerpTimer / m_LerpDuration);

			float lerpValue = Mathf.Lerp(m_FromValue, m_ToValue, m_LerpCurve.Evaluate(lerpPercent));

			// A max-health lerp moves max health and health with the same curve value, so both
			// finish together.
			if(m_ValueUpdate == ValueUpdate.MaxHealth)
			{
				m_MaxHealth = Mathf.Lerp(m_FromMaxHealth, m_ToMaxHealth, m_LerpCurve.Evaluate(lerpPercent));
				m_Health = lerpValue;
			}
			else if(m_ValueUpdate == ValueUpdate.Health)
			{
				m_Health = lerpValue;
			}
			else if(m_ValueUpdate == ValueUpdate.Shield)
			{
				m_Shield = lerpValue;
			}

			// The comparison is strict, so the final frame is drawn at percent 1 before the lerp
			// ends.
			if(m_LerpTimer > m_LerpDuration)
			{
				m_ValueUpdate = ValueUpdate.None;
			}
		}

		// The next change is dequeued in the same frame the previous one ends, but its first step
		// happens next frame.
		if(m_ValueUpdates.Count > 0 && m_ValueUpdate == ValueUpdate.None)
		{
			m_ValueUpdate = m_ValueUpdates[0];
			m_ValueUpdates.RemoveAt(0);

			if(m_ValueUpdate == ValueUpdate.MaxHealth)
			{
				m_FromMaxHealth = m_MaxHealth;
				m_ToMaxHealth = m_MaxHealthUpdates[0];
				
				m_FromValue = m_Health;
				// Health keeps its fraction of the new max, rounded, and is never below 1. For
				// example, 300 of 600 with a new max of 800 gives 800*300/600 = 400.
				m_ToValue = Mathf.Max(Mathf.RoundToInt(m_ToMaxHealth * m_Health / m_MaxHealth), 1.0f);
				m_MaxHealthUpdates.RemoveAt(0);
			}
			else if(m_ValueUpdate == ValueUpdate.Health)
			{
				m_FromValue = m_Health;
				m_ToValue = m_HealthUpdates[0];
				m_HealthUpdates.RemoveAt(0);
			}
			else if(m_ValueUpdate == ValueUpdate.Shield)
			{
				m_FromValue = m_Shield;
				m_ToValue = m_ShieldUpdates[0];
				m_ShieldUpdates.RemoveAt(0);
			}

			// Duration is the change as a fraction of the displayed max health. For example, max
			// 1000 dropping from 1000 to 750 gives 250/1000/1.0 = 0.25 seconds, and changes larger
			// than the max are capped at one second.
			m_LerpDuration = Mathf.Min(Mathf.Abs(m_ToValue - m_FromValue) / m_MaxHealth / LERP_RATE, MAX_LERP_DURATION);
			m_LerpTimer = 0;
		}
	}

	private void PositionAndFillBar(Image bar, float fromAmount, float toAmount)
	{
		// Both ends are clamped to 0..1, then pulled inward by a tiny epsilon.
		fromAmount = Mathf.Clamp01(fromAmount);
		toAmount = Mathf.Clamp01(toAmount);

		fromAmount += Util.SUPER_LOW_PRECISION_EPSILON;
		toAmount -= Util.SUPER_LOW_PRECISION_EPSILON;

		bar.gameObject.SetActive(true);
		// The fill is the segment's length and the image shifts right by the start fraction times
		// its own width. For example, 0.25..0.75 with width 200 gives a fill of about 0.5 at about
		// x 50.
		bar.fillAmount = Mathf.Clamp01(toAmount - fromAmount);
		
		RectTransform transform = bar.GetComponent<RectTransform>();
		transform.anchoredPosition = new Vector2(Mathf.Clamp01(fromAmount) * transform.sizeDelta.x, transform.anchoredPosition.y);
	}

	private void UpdateBarsAndText()
	{
		// In preview the prospective values are used here, while the m_Shield and m_Health fields
		// still hold the displayed values, which the code below compares against.
		float shield = m_BattleCharacter.character.InPreview() ? m_BattleCharacter.character.GetShieldPreview() : m_Shield;
		float health = m_BattleCharacter.character.InPreview() ? m_BattleCharacter.character.GetHealthPreview() : m_Health;
		float maxHealth = m_BattleCharacter.character.InPreview() ? m_BattleCharacter.character.maxHP : m_MaxHealth;

		float shieldStart = 0.0f;
		// The shield covers 0..shield from the left, and health is drawn from the end of the
		// shield up to its own fraction. For example, max 100, shield 20 and health 50 give a
		// shield of 0..0.2 and health of 0.2..0.5.
		float shieldEnd = shield / maxHealth;

		float healthStart = Mathf.Max(m_Shield / maxHealth, shieldEnd);
		// The smaller of preview and displayed health is used, so a previewed heal appears only as
		// the separate heal segment.
		float healthEnd = Mathf.Min(health, m_Health) / maxHealth;

		string healthTextFormat = "{0}";
		string maxHealthTextFormat = "{1}";

		// The max text turns red or green when the drawn max differs from the displayed max, which
		// only happens in preview.
		if(maxHealth < m_MaxHealth - Util.LOW_PRECISION_EPSILON)
		{
			maxHealthTextFormat = Str.Build("<color=", ColorConstants.negativeStatTextRedHex, ">{1}</color>");
		}
		else if(maxHealth > m_MaxHealth + Util.LOW_PRECISION_EPSILON)
		{
			maxHealthTextFormat = Str.Build("<color=", ColorConstants.positiveStatTextGreenHex, ">{1}</color>");
		}

		if(Character.IsStatValueZero(shield) == false)
		{
			healthTextFormat = Str.Build("<color=", ColorConstants.shieldStatTextBlueHex, ">{0}</color>");

			PositionAndFillBar(m_HealthBar, healthStart, healthEnd);
			PositionAndFillBar(m_ShieldBar, shieldStart, shieldEnd);
		}
		else
		{
			PositionAndFillBar(m_HealthBar, healthStart, healthEnd);
			m_ShieldBar.gameObject.SetActive(false);
		}

		// A net drop in health plus shield shows red damage and glow segments and overrides the
		// blue text. The segment runs from preview to displayed shield when a shield is drawn, and
		// otherwise from preview to displayed health.
		if(health + shield < m_Health + m_Shield - Util.LOW_PRECISION_EPSILON)
		{
			healthTextFormat = Str.Build("<color=", ColorConstants.negativeStatTextRedHex, ">{0}</color>");

			float damageStart = Character.IsStatValueZero(shield) ? health / maxHealth : shield / maxHealth;
			float damageEnd = Character.IsStatValueZero(shield) ? m_Health / maxHealth : m_Shield / maxHealth;

			PositionAndFillBar(m_DamageBar, damageStart, damageEnd);

			PositionAndFillBar(m_GlowBar, damageStart, damageEnd);
			UITintable.SetBaseColor(m_GlowBar, Util.NewColor(m_DamageGlowColour, m_GlowBar.color.a));

			m_HealBar.gameObject.SetActive(false);
		}
		else if(health > m_Health + Util.LOW_PRECISION_EPSILON)
		{
			healthTextFormat = Str.Build("<color=", ColorConstants.positiveStatTextGreenHex, ">{0}</color>");

			float healStart = Mathf.Max(shieldEnd, m_Health / maxHealth);
			float healEnd = health / maxHealth;

			PositionAndFillBar(m_HealBar, healStart, healEnd);

			PositionAndFillBar(m_GlowBar, healStart, healEnd);
			UITintable.SetBaseColor(m_GlowBar, Util.NewColor(m_HealGlowColour, m_GlowBar.color.a));

			m_DamageBar.gameObject.SetActive(false);
		}
		else
		{
			m_DamageBar.gameObject.SetActive(false);
			m_HealBar.gameObject.SetActive(false);
			m_GlowBar.gameObject.SetActive(false);
		}


		// The text shows the ceiling of health plus shield, so 12.3 displays as 13. Subtracting
		// the epsilon keeps float noise such as 12.0000001 at 12. A revive-blocked preview
		// replaces the numbers with localized text.
		if(m_HealthText != null)
		{
			if(m_BattleCharacter.character.IsRevivedBlockedPreview())
			{
				LocUtil.AssignText(m_HealthText, I2.Loc.ScriptLocalization.TXT_SCRIPTS_ReviveBlocked.ToUpper());
			}
			else
			{
				LocUtil.AssignText(m_HealthText, string.Format(Str.Build(healthTextFormat, "/", maxHealthTextFormat), GameUtil.FormatNumber(Mathf.CeilToInt(health + shield - Util.LOW_PRECISION_EPSILON)), GameUtil.FormatNumber(Mathf.CeilToInt(maxHealth - Util.EPSILON))));
			}
		}
	}

	private void OnEnable()
	{
		// Update does not run while disabled, so values are polled again on enable.
		if(m_BattleCharacter != null)
		{
			UpdateValues();
		}
	}

	private void Update()
	{
		if(m_BattleCharacter == null)
		{
			return;
		}

		// Values are polled only when the character asks, but the lerp advances every frame.
		if(m_BattleCharacter.IsValueUpdateRequired())
		{
			UpdateValues();
		}

		LerpValues();

		if(m_UpdateNeeded)
		{
			m_UpdateNeeded = false;

			if(m_BattleCharacter != null)
			{
				UpdateBarsAndText();
			}
		}
	}
}
