using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One icon of a fighter's status bar: a group of effects of the same kind, shown with the kind's
/// icon and, for several stacks, their count.
/// </summary>
public class DMStatusPanel : MonoBehaviour
{
	public SpriteSwapper m_SpriteSwapper;
	public Text m_StackCount;

	private List<Effect> m_StatusEffects;

	public void Initialize(List<Effect> statusEffects)
	{
		m_StatusEffects = statusEffects;
		GSEffectType effectType = statusEffects.Count > 0 ? statusEffects[0].effectType : null;
		if (effectType != null && !string.IsNullOrEmpty(effectType.iconImage))
		{
			m_SpriteSwapper.SetSprite(effectType.iconImage);
		}
		if (m_StackCount != null)
		{
			m_StackCount.text = statusEffects.Count > 1 ? statusEffects.Count.ToString() : string.Empty;
		}
	}

	/// <summary>The very list given to Initialize; the status bar compares lists by reference.</summary>
	public List<Effect> GetStatusEffects()
	{
		return m_StatusEffects;
	}
}
