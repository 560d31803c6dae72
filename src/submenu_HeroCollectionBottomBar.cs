/*
 * Manages a row of pet preview slots for a hero. Position 0 holds the main pet at full scale, and
 * the other positions are smaller secondary slots that an Animator fans out or collapses. A
 * dictionary maps each preview to the position it currently occupies. Swaps exchange these indices
 * and tween the previews, so array order and displayed order can differ until
 * RebuildAndSnapPreviews realigns them on close. Clicking a preview, or equipping a pet from
 * elsewhere, activates that pet through PetManager and the server, while a set of pet IDs records
 * which pets already have a slot.
 */
using System;
using System.Collections.Generic;
using ServerObjects;
using UnityEngine;

public class submenu_HeroCollectionBottomBar : GameMenu, IGameMenu
{
	[SerializeField] private Animator m_OpenPreviewsAnimator;
	[SerializeField] private submenu_PetPreview[] m_PetPreviews;
	/// <summary>
	/// Scale for every preview away from position 0; position 0 always uses scale 1.
	/// </summary>
	[SerializeField] private float m_SecondaryPreviewsScale = 1f;
	[SerializeField] private float m_PreviewTweenDuration = 0.5f;

	private bool m_IsFirstSetup = true;
	private bool m_SecondaryPreviewsVisible;
	/// <summary>
	/// Scene layout positions of the previews, captured once on first Setup; index 0 is the main
	/// slot.
	/// </summary>
	private Vector2[] m_AnchoredPositions;
	private Character m_Character;
	private menu_HeroCollections m_HeroMenu;
	private submenu_PetPreview m_SelectedPreview;
	private HashSet<int> m_EquippedPetIDs;
	private Dictionary<submenu_PetPreview, int> m_PositionIndices;
	private Action m_OnPetPreviewsOpenCallback;

	public void Setup(Character character)
	{
		if (m_IsFirstSetup)
		{
			m_OpenPreviewsAnimator.Play("MultiPetIdle");
			m_HeroMenu = GetComponentInParent<menu_HeroCollections>();
			m_AnchoredPositions = new Vector2[m_PetPreviews.Length];
			for (int i = 0; i < m_AnchoredPositions.Length; i++)
			{
				m_AnchoredPositions[i] = m_PetPreviews[i].GetComponent<RectTransform>().anchoredPosition;
			}
		}

		// Rebuilds only when the hero changes; calling Setup again for the same hero keeps the
		// arrangement and just reselects position 0.
		if (m_Character != character)
		{
			m_Character = character;
			m_PositionIndices = new Dictionary<submenu_PetPreview, int>();
			m_EquippedPetIDs = new HashSet<int>();

			List<Pet> petList = GetSortedPetList();
			for (int i = 0; i < m_PetPreviews.Length; i++)
			{
				submenu_PetPreview petPreview = m_PetPreviews[i];
				m_PositionIndices[petPreview] = i;
				petPreview.Setup(petList[i], OnPetPreviewClicked);

				float scale = i == 0 ? 1f : m_SecondaryPreviewsScale;
				// While collapsed, every preview snaps onto the main slot's position.
				Vector2 anchoredPosition = m_SecondaryPreviewsVisible ? m_AnchoredPositions[i] : m_AnchoredPositions[0];
				petPreview.SnapTo(anchoredPosition, Vector3.one * scale);

				if (petList[i] != null)
				{
					m_EquippedPetIDs.Add(petList[i].petID);
				}
			}
		}

		m_SelectedPreview = GetPreviewAtIndex(0);
		m_IsFirstSetup = false;
	}

	public void OpenPetPreviews()
	{
		OpenPetPreviews(null);
	}

	public void ClosePetPreviews()
	{
		if (m_SecondaryPreviewsVisible)
		{
			RebuildAndSnapPreviews();
			m_OpenPreviewsAnimator.enabled = true;
			m_OpenPreviewsAnimator.SetFloat("Direction", -1f);
			// Starting at the current normalized time lets the reversed play continue from
			// mid-animation if opening is still running, rather than jumping.
			m_OpenPreviewsAnimator.Play("MultiPetOpen", -1, GetNormalizedAnimationTime());
			m_SecondaryPreviewsVisible = false;
			// Cancels any pending OnPetPreviewsOpened or DisableAnimator from an earlier open or
			// close, so only the latest timer fires.
			CancelInvoke();
			Invoke("DisableAnimator", GetAnimationLength("MultiPetOpen"));
		}
	}

	public void OnPetUnequipped(Pet pet)
	{
		m_EquippedPetIDs.Remove(pet.petID);

		submenu_PetPreview preview = GetPreviewForPetID(pet.petID);
		if (preview != null)
		{
			preview.Setup(null, OnPetPreviewClicked);
		}
	}

	public void OnPetEquipped(Pet pet)
	{
		// Ignores pets equipped to other heroes, and pets that already have a slot need no change.
		if (pet.equippedTo.unitID != m_Character.unitID)
		{
			return;
		}

		if (!m_EquippedPetIDs.Contains(pet.petID))
		{
			if (m_SecondaryPreviewsVisible)
			{
				EquipPetFromPetInfo(pet);
			}
			else
			{
				// While collapsed, the equip runs only after the open animation completes.
				OpenPetPreviews(() => EquipPetFromPetInfo(pet));
			}
		}
	}

	private void EquipPetFromPetInfo(Pet pet)
	{
		// With an empty slot, the main pet is deactivated and swapped outward while the empty
		// preview moves to position 0 and receives the new pet. Without one, the main preview's
		// pet is replaced in place and its ID dropped from the set.
		submenu_PetPreview emptyPreview = GetEmptyPreview();
		if (emptyPreview != null)
		{
			submenu_PetPreview equippedPreview = GetPreviewAtIndex(0);
			ClearCachedPet(equippedPreview.pet);
			DeactivatePreview(equippedPreview);
			SwapPreviewPositions(equippedPreview, emptyPreview);
			ActivatePet(pet);
			m_SelectedPreview = emptyPreview;
			m_SelectedPreview.Setup(pet, OnPetPreviewClicked);
			m_EquippedPetIDs.Add(pet.petID);
		}
		else
		{
			submenu_PetPreview equippedPreview = GetPreviewAtIndex(0);
			m_EquippedPetIDs.Remove(equippedPreview.pet.petID);
			ClearCachedPet(equippedPreview.pet);
			DeactivatePreview(equippedPreview);
			ActivatePet(pet);
			m_SelectedPreview = equippedPreview;
			m_SelectedPreview.Setup(pet, OnPetPreviewClicked);
			m_EquippedPetIDs.Add(pet.petID);
		}
	}

	private List<Pet> GetSortedPetList()
	{
		List<Pet> list = new List<Pet>(m_Character.GetAllEquippedPets());

		list.Sort(PetSorting.CompareByActive);

		// If any pet is active, nulls pad the end; otherwise they pad the front. For example,
		// three previews and one inactive pet give [null, null, pet].
		bool existActivePets = list.Exists(match => match.active);
		if (existActivePets)
		{
			while (list.Count < m_PetPreviews.Length)
			{
				list.Add(null);
			}
		}
		else
		{
			while (list.Count < m_PetPreviews.Length)
			{
				list.Insert(0, null);
			}
		}

		return list;
	}

	private void OnPetPreviewClicked(submenu_PetPreview preview)
	{
		OpenPetPreviews(null);

		if (m_SelectedPreview != preview)
		{
			// If the previous selection was an empty slot, its glow is cleared and selection falls
			// back to position 0 before swapping.
			if (m_SelectedPreview.pet == null)
			{
				m_SelectedPreview.SetGlowActive(false);
				m_SelectedPreview = GetPreviewAtIndex(0);
			}

			SwapActivePetPreview(preview);
			m_HeroMenu.UpdatePower();
		}

		m_HeroMenu.OpenPetInfoMenu(m_SelectedPreview.pet);
		m_HeroMenu.SetMenuState((int)menu_HeroCollections.MenuState.PROFILE);
		m_HeroMenu.DeselectSelectedPet();
	}

	private void OpenPetPreviews(Action onComplete)
	{
		if (!m_SecondaryPreviewsVisible)
		{
			m_OnPetPreviewsOpenCallback = onComplete;
			m_OpenPreviewsAnimator.enabled = true;
			m_OpenPreviewsAnimator.SetFloat("Direction", 1f);
			m_OpenPreviewsAnimator.Play("MultiPetOpen", -1, GetNormalizedAnimationTime());
			m_SecondaryPreviewsVisible = true;
			CancelInvoke();
			Invoke("OnPetPreviewsOpened", GetAnimationLength("MultiPetOpen"));
		}
	}

	private void OnPetPreviewsOpened()
	{
		DisableAnimator();

		if (m_OnPetPreviewsOpenCallback != null)
		{
			m_OnPetPreviewsOpenCallback();
			m_OnPetPreviewsOpenCallback = null;
		}
	}

	private void DisableAnimator()
	{
		m_OpenPreviewsAnimator.enabled = false;
	}

	private void SwapActivePetPreview(submenu_PetPreview preview)
	{
		ClearCachedPet(m_SelectedPreview.pet);

		// A preview holding a pet swaps positions with the selected one, which is then
		// deactivated. An empty preview only moves the glow and leaves positions unchanged.
		if (preview.pet != null)
		{
			SwapPreviewPositions(m_SelectedPreview, preview);
			DeactivatePreview(m_SelectedPreview);
		}
		else
		{
			m_SelectedPreview.SetGlowActive(false);
			preview.SetGlowActive(true);
		}

		m_SelectedPreview = preview;

		// Selecting an empty slot returns the menu to the profile state instead of activating a
		// pet.
		if (m_SelectedPreview.pet == null)
		{
			m_HeroMenu.SetMenuState((int)menu_HeroCollections.MenuState.PROFILE);
		}
		else
		{
			ActivatePet(m_SelectedPreview.pet);
			m_SelectedPreview.UpdateActiveGlow();
		}
	}

	private void SwapPreviewPositions(submenu_PetPreview a, submenu_PetPreview b)
	{
		int aIndex = m_PositionIndices[a];
		int bIndex = m_PositionIndices[b];

		// For example, if a is at 0 and b at 2, they exchange indices, so a tweens to position 2
		// at secondary scale and b to position 0 at scale 1.
		m_PositionIndices[a] = bIndex;
		m_PositionIndices[b] = aIndex;

		Vector2 posA = m_AnchoredPositions[bIndex];
		Vector2 posB = m_AnchoredPositions[aIndex];

		float scaleA = bIndex == 0 ? 1f : m_SecondaryPreviewsScale;
		float scaleB = aIndex == 0 ? 1f : m_SecondaryPreviewsScale;

		a.TweenTo(posA, Vector3.one * scaleA, m_PreviewTweenDuration);
		b.TweenTo(posB, Vector3.one * scaleB, m_PreviewTweenDuration);
	}

	private void DeactivatePreview(submenu_PetPreview preview)
	{
		if (preview != null)
		{
			if (preview.pet != null)
			{
				PetManager.DeactivatePet(preview.pet, "DeactivatePetHeroCollection");
			}

			preview.UpdateActiveGlow();
		}
	}

	private void ActivatePet(Pet pet)
	{
		// Already active pets are skipped. Otherwise the pet is activated locally first, then sent
		// to the server, and a failed response is only logged.
		if (!pet.active)
		{
			PetManager.ActivatePet(pet, "ActivatePetHeroCollection");

			ServerManager.Instance.SendMSG_villageActivatePet(pet.petID, pet.unitID, (response) =>
			{
				if (!response.success)
				{
					Debug.LogErrorFormat("response: {0}, json: {1}", response.success, response.rawJson);
				}
			});
		}
	}

	private void ClearCachedPet(Pet pet)
	{
		// Clears the cache on the shown hero and on whichever hero the pet is equipped to.
		m_Character.ClearCachedPet();

		if (pet != null)
		{
			Character equippedTo = pet.equippedTo;
			if (equippedTo != null)
			{
				equippedTo.ClearCachedPet();
			}
		}
	}

	private void RebuildAndSnapPreviews()
	{
		// Reads pets in displayed order, then reassigns them to previews in array order and snaps
		// each one, so array index and position index match again.
		Pet[] pets = new Pet[m_PetPreviews.Length];
		for (int i = 0; i < m_PetPreviews.Length; i++)
		{
			submenu_PetPreview preview = GetPreviewAtIndex(i);
			pets[i] = preview.pet;
		}

		for (int i = 0; i < m_PetPreviews.Length; i++)
		{
			submenu_PetPreview preview = m_PetPreviews[i];
			float scale = i == 0 ? 1f : m_SecondaryPreviewsScale;
			preview.Setup(pets[i], OnPetPreviewClicked);
			preview.SnapTo(m_AnchoredPositions[i], Vector3.one * scale);
			m_PositionIndices[preview] = i;
		}

		m_SelectedPreview = m_PetPreviews[0];
	}

	private submenu_PetPreview GetPreviewAtIndex(int index)
	{
		foreach (KeyValuePair<submenu_PetPreview, int> pair in m_PositionIndices)
		{
			if (pair.Value == index)
			{
				return pair.Key;
			}
		}

		return null;
	}

	private submenu_PetPreview GetEmptyPreview()
	{
		if (m_SelectedPreview.pet == null)
		{
			return m_SelectedPreview;
		}
		else
		{
			return GetFirstEmptyPreview();
		}
	}

	private submenu_PetPreview GetFirstEmptyPreview()
	{
		for (int i = 0; i < m_PetPreviews.Length; i++)
		{
			submenu_PetPreview preview = GetPreviewAtIndex(i);
			if (preview.pet == null)
			{
				return preview;
			}
		}

		return null;
	}

	private submenu_PetPreview GetPreviewForPetID(int id)
	{
		for (int i = 0; i < m_PetPreviews.Length; i++)
		{
			submenu_PetPreview preview = m_PetPreviews[i];
			if (preview.pet != null && preview.pet.petID == id)
			{
				return preview;
			}
		}

		return null;
	}

	private float GetAnimationLength(string animName)
	{
		foreach (AnimationClip clip in m_OpenPreviewsAnimator.runtimeAnimatorController.animationClips)
		{
			if (clip.name == animName)
			{
				return clip.length;
			}
		}

		return 0f;
	}

	private float GetNormalizedAnimationTime()
	{
		AnimatorStateInfo stateInfo = m_OpenPreviewsAnimator.GetCurrentAnimatorStateInfo(0);
		float normalizedTime = 0f;

		// Only a running MultiPetOpen state contributes its progress. Its normalized time can
		// exceed 1, so it is clamped to 0..1.
		if (stateInfo.IsName("MultiPetOpen"))
		{
			normalizedTime = stateInfo.normalizedTime;
		}

		return Mathf.Clamp01(normalizedTime);
	}

	public void ChangeTopConfig()
	{
		if (VillageManager.Instance != null)
		{
		}
	}
}
