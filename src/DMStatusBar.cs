/*
 * Keeps a row of status icon panels in step with a character's effects. UpdateStatusEffects reads
 * all effects, FilterStatusEffects drops invisible ones, and GroupStatusEffects bundles the rest
 * into one list per panel. Unless filtering is off, the filter keeps only buffs, debuffs and pet
 * effects, excluding titan effects. Existing panels whose exact effect list reappears are kept,
 * the others are removed with a shrink animation, and new panels are created for the leftover
 * groups before the layout is reapplied. Update reruns this when the character asks for a value
 * update or when the shared filter switch flips.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;

using Core;
using Core.UI;

public class DMStatusBar : MonoBehaviour
{
	/**********************************************************************/
	/// Constants
	/**********************************************************************/
	private static readonly List<EffectType> SHOWN_EFFECTS = new List<EffectType>( new EffectType[]
	{
		EffectType.Buff,
		EffectType.Debuff,
	});

	/// <summary>
	/// Effects of these types join a group whose first effect has the same effectType, instead of
	/// getting a panel each.
	/// </summary>
	private static readonly List<EffectType> COMBINED_EFFECTS = new List<EffectType>( new EffectType[]
	{
		EffectType.Buff, EffectType.Debuff, EffectType.Resistance, EffectType.Shield
	});

	/**********************************************************************/
	/// Members
	/**********************************************************************/
	public static bool s_FilterStatusEffects = true;
	
	[Header("Settings")]
		[SerializeField]
		private DMStatusPanel m_StatusPanelPrefab;

		[SerializeField]
		private Transform m_StatusPanelParent;

		/// <summary>
		/// Per-bar override that shows every visible effect regardless of the shared switch.
		/// </summary>
		[SerializeField]
		private bool m_DontFilter;

	private List<DMStatusPanel> m_ActiveStatusPanels = new List<DMStatusPanel>(10);
	private BattleCharacter m_BattleCharacter;
	/// <summary>
	/// The last seen value of the shared switch. Update compares against it to rebuild when the
	/// switch flips.
	/// </summary>
	private bool m_FilteringStatusEffects = true;

	/**********************************************************************/
	/// Setters
	/**********************************************************************/
	public void SetBattleCharacter(BattleCharacter battleCharacter)
	{
		// Old panels are destroyed at once, without animation. The object is activated so the new
		// panels can animate in.
		ClearStatusEffects();

		gameObject.SetActive(true);

		m_BattleCharacter = battleCharacter;
		UpdateStatusEffects();
	}

	public void ClearBattleCharacter()
	{
		ClearStatusEffects();
		gameObject.SetActive(false);
		m_BattleCharacter = null;
	}

	public void DisplayPotentialCleanse(List<Effect> potentiallyRemovedEffects)
	{
		// Every panel resets to white, turns red when none of its effects are cleansable, and
		// turns green when any would be removed. Green wins when both apply.
		foreach(DMStatusPanel panel in m_ActiveStatusPanels)
		{
			List<Effect> statusEffects = panel.GetStatusEffects();
			panel.m_SpriteSwapper.myImg.color = Color.white;

			if(statusEffects.Any(x => x.isCleansable) == false)
			{
				panel.m_SpriteSwapper.myImg.color = Color.red;
			}

			if(statusEffects.Any(x => potentiallyRemovedEffects.Contains(x)))
			{
				panel.m_SpriteSwapper.myImg.color = Color.green;
			}
		}
	}

	public void ClearPotentialCleanse()
	{
		foreach(DMStatusPanel panel in m_ActiveStatusPanels)
		{
			panel.m_SpriteSwapper.myImg.color = Color.white;
		}
	}

	private void ClearStatusEffects()
	{
		foreach(DMStatusPanel panel in m_ActiveStatusPanels)
		{
			// Destroyed immediately, with no shrink animation.
			Destroy(panel.gameObject);
		}

		m_ActiveStatusPanels.Clear();
	}

	/**********************************************************************/
	/// Private
	/**********************************************************************/
	private List<Effect> FilterStatusEffects(List<Effect> activeStatusEffects)
	{
		List<Effect> statusEffectsToDisplay = new List<Effect>(activeStatusEffects.Count);

		for(int i = 0; i < activeStatusEffects.Count; ++i)
		{
			if(activeStatusEffects[i].isVisible == false)
			{
				continue;
			}

			bool filter = m_DontFilter == false && m_FilteringStatusEffects;
			bool isMatch = SHOWN_EFFECTS.Contains(activeStatusEffects[i].type) || activeStatusEffects[i].isPetEffect;

			// We don't show titan effects on status bar, they only show in bottom close up UI
			isMatch = isMatch && activeStatusEffects[i].isTitanEffect == false;

			// With filtering off, all visible effects are kept, titan effects included.
			if(filter == false || isMatch == true)
			{
				statusEffectsToDisplay.Add(activeStatusEffects[i]);
			}
		}

		return statusEffectsToDisplay;
	}

	private List<List<Effect>> GroupStatusEffects(List<Effect> activeStatusEffects)
	{
		// Groups are built in the order their effects first appear.
		List<List<Effect>> statusEffectsToDisplay = new List<List<Effect>>(20);

		List<Effect> petStatusEffects = new List<Effect>(5);
		List<Effect> titanStatusEffects = new List<Effect>(5);

		for(int i = 0; i < activeStatusEffects.Count; ++i)
		{
			if(activeStatusEffects[i].isPetEffect)
			{
				petStatusEffects.Add(activeStatusEffects[i]);
			}
			else if(activeStatusEffects[i].isTitanEffect)
			{
				titanStatusEffects.Add(activeStatusEffects[i]);
			}
			else if(COMBINED_EFFECTS.Contains(activeStatusEffects[i].type))
			{
				bool foundMatch = false;
				// The search does not stop at the first hit, so an effect joins every group whose
				// first entry has the same effectType.
				for(int j = 0; j < statusEffectsToDisplay.Count; ++j)
				{
					if(activeStatusEffects[i].effectType == statusEffectsToDisplay[j][0].effectType)
					{
						foundMatch = true;
						statusEffectsToDisplay[j].Add(activeStatusEffects[i]);
					}
				}
				if(foundMatch == false)
				{
					statusEffectsToDisplay.Add(new List<Effect>(5){activeStatusEffects[i]});
				}
			}
			else
			{
				// Effects of any other type get a panel of their own.
				statusEffectsToDisplay.Add(new List<Effect>(5){activeStatusEffects[i]});
			}
		}

		// Titan before pets
		if(titanStatusEffects.Count > 0)
		{
			statusEffectsToDisplay.Insert(0, titanStatusEffects);
		}

		if(petStatusEffects.Count > 0)
		{
			// This insert runs last, so the final order is the pet group, then the titan group,
			// then the rest.
			statusEffectsToDisplay.Insert(0, petStatusEffects);
		}
		
		return statusEffectsToDisplay;
	}

	private void UpdateStatusEffects()
	{
		// Make sure the battle character is valid
		if(m_BattleCharacter == null)
		{
			Debug.LogError("DMStatusBar.UpdateStatusEffects: Trying to update status effects on a null battle character.");
			return;
		}

		if(m_BattleCharacter.character == null)
		{
			Debug.LogError("DMStatusBar.UpdateStatusEffects: Null character on battle character " + m_BattleCharacter.name + ".", m_BattleCharacter);
			return;
		}

		// Filter out the effects that are set in the filter
		List<Effect> activeStatusEffects = FilterStatusEffects(m_BattleCharacter.character.GetAllEffects(true));

		// Combine specially grouped status effect icons to make the bar nice and tight
		List<List<Effect>> statusEffectsToDisplay = GroupStatusEffects(activeStatusEffects);

		// Destroy status panels that are no longer relevant
		// NOTE: This is O(n^2) but whatever
		for(int i = 0; i < m_ActiveStatusPanels.Count; ++i)
		{
			// Storing this because we need a reference to it within the zoop callback
			DMStatusPanel statusPanel = m_ActiveStatusPanels[i];

			List<Effect> statusEffects = statusPanel.GetStatusEffects();

			// Groups are matched by the effects they hold, so a panel survives if a group with the
			// same effects reappears.
			List<Effect> matchingGroup = statusEffectsToDisplay.Find(x => x.SequenceEqual(statusEffects));
			// SequenceEqual needs the same effects in the same order. A matched group is removed
			// so it is not recreated and cannot match a second panel.
			bool shouldBeRemoved = matchingGroup == null;
			
			if(shouldBeRemoved)
			{
				// The panel animates out only while the bar is active in the hierarchy. Otherwise
				// it is destroyed at once.
				if(gameObject.activeInHierarchy)
				{
					ZoopAnimation.StartZoop(statusPanel.gameObject, false, delegate{ Destroy(statusPanel.gameObject); });
				}
				else
				{
					Destroy(statusPanel.gameObject);
				}

				// The panel leaves the list immediately, even while its animation is still
				// playing.
				m_ActiveStatusPanels.RemoveAt(i);
				--i; // Recheck this index since we removed an item
			}
			else
			{
				statusEffectsToDisplay.Remove(matchingGroup);
			}
		}

		// New status effects
		foreach(List<Effect> statusEffectGroup in statusEffectsToDisplay)
		{
			DMStatusPanel statusPanel = Instantiate<DMStatusPanel>(m_StatusPanelPrefab);
			m_ActiveStatusPanels.Add(statusPanel);
			statusPanel.Initialize(statusEffectGroup);
			statusPanel.transform.SetParent(m_StatusPanelParent, false);

			// When the bar is active, new panels start inactive and ZoopAnimation brings them in.
			// Otherwise they are simply shown.
			if(gameObject.activeInHierarchy)
			{
				statusPanel.gameObject.SetActive(false);
				ZoopAnimation.StartZoop(statusPanel.gameObject, true);
			}
			else
			{
				statusPanel.gameObject.SetActive(true);
			}
		}

		// Refresh the auto layout
		if(m_StatusPanelParent != null)
		{
			// Expects a UILayout on the parent and reapplies it so positions reflect the added and
			// removed panels.
			m_StatusPanelParent.GetComponent<UILayout>().ApplyLayout();
		}
	}

	private void OnEnable()
	{
		// The bar catches up on changes that happened while it was disabled.
		if(m_BattleCharacter != null)
		{
			UpdateStatusEffects();
		}
	}

	private void Update()
	{
		if(m_BattleCharacter == null)
		{
			return;
		}

		// The switch is static and shared by every bar, and each bar notices a flip in its own
		// Update.
		if(m_FilteringStatusEffects != s_FilterStatusEffects)
		{
			m_FilteringStatusEffects = s_FilterStatusEffects;
			UpdateStatusEffects();
		}

		// When both this and the filter flip fire, the bar is rebuilt twice in one frame.
		if(m_BattleCharacter.IsValueUpdateRequired())
		{
			UpdateStatusEffects();
		}
	}
}
