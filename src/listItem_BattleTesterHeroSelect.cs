/*
 * Backs one hero slot in a battle tester: a dropdown of static characters. Setup fills the options
 * from entries and listens for changes, turning each pick into a temporary Character that is
 * reported through onSelected and saved to PlayerPrefs under a per-slot key. Setup also restores
 * the slot's saved character and selects it in the dropdown. OnDisable removes the dropdown
 * listeners.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using Newtonsoft.Json;
using DB;

public class listItem_BattleTesterHeroSelect : MonoBehaviour
{
	public Dropdown dropdown;
	[NonSerialized]
	public Character character;

	private int slot;
	private Action<Character, listItem_BattleTesterHeroSelect> onSelected;
	private List<Entry> entries;

	public class Entry
	{
		public Dropdown.OptionData option;
		public GSCharacter c;

		public Entry(Dropdown.OptionData option, GSCharacter c)
		{
			this.option = option;
			this.c = c;
		}
	}

	public void Setup(int slot, List<Entry> entries, Action<Character, listItem_BattleTesterHeroSelect> onSelected)
	{
		dropdown.ClearOptions();
		this.entries = entries;
		this.slot = slot;

		var options = new List<Dropdown.OptionData>(entries.Count);
		foreach(var e in entries)
		{
			options.Add(e.option);
		}
		dropdown.AddOptions(options);
		this.onSelected = onSelected;

		((UnityEvent<int>)dropdown.onValueChanged).AddListener((int index)=>
			{
				// Options were added in the same order as entries, so the dropdown index picks the
				// entry directly.
				GSCharacter c = this.entries[index].c;
				if (c == null)
				{
					character = null;
				}
				else if (character == null || character.id != c.id)
                {
					character = Character.FromCharacter(c, 0, 1, Character.TEMP_UNIT_ID);
                }
				this.onSelected(character, this);
				CharacterUpdated(); // Save selection to PlayerPrefs
			});

		// Register for taps on just the character name label
		EventTrigger trigger = this.dropdown.gameObject.AddComponent<EventTrigger>();
		EventTrigger.Entry entry = new EventTrigger.Entry();
		entry.eventID = EventTriggerType.PointerClick;
		entry.callback.AddListener((data) => { OnTap((PointerEventData)data); });
		trigger.triggers.Add(entry);

		// The key is per slot, e.g. slot 2 uses "BattleTesterHeroSlot2". The restored character
		// uses the slot number as its unit id.
		if (PlayerPrefs.HasKey("BattleTesterHeroSlot" + slot))
		{
			var savedChar = JsonConvert.DeserializeObject<SavedCharacter>(PlayerPrefs.GetString("BattleTesterHeroSlot" + slot));
			character = Character.FromCharacter(GSStaticData<GSCharacter>.ByID(savedChar.id), savedChar.exp, savedChar.rank, slot, savedChar.unitKeys);
			character.powerOverride = savedChar.powerOverride;
			var selectCharacter = entries.FirstOrDefault(x => x.c != null && x.c.id == character.id);
			if (selectCharacter != null)
			{
				// Setting value can raise onValueChanged. The listener then keeps this restored
				// character because its id matches, reports it, and saves it again.
				dropdown.value = entries.IndexOf(selectCharacter);
			}
		}
	}

	public void NameTapped()
	{
		this.onSelected(character, this);
	}

	void OnTap(PointerEventData e)
	{
		this.onSelected(character, this);
	}

	/// <summary>
	/// A null character deletes the slot's saved entry. Otherwise the id, exp, rank, unit keys and
	/// power override are stored as JSON.
	/// </summary>
	public void CharacterUpdated()
	{
		if(character == null)
		{
			PlayerPrefs.DeleteKey("BattleTesterHeroSlot" + slot);
			return;
		}
		SavedCharacter savedChar = new SavedCharacter(character);
		PlayerPrefs.SetString("BattleTesterHeroSlot" + slot, JsonConvert.SerializeObject(savedChar));
	}

	void OnDisable()
	{
		// This drops the Setup listener too, so Setup must run again before dropdown changes are
		// reported after re-enabling.
		if (this.dropdown != null)
			this.dropdown.onValueChanged.RemoveAllListeners();
	}

	class SavedCharacter
	{
		public string id;
		public Dictionary<int, int> unitKeys = null;
		public int exp;
		public float powerOverride;
		public int rank = 1;


		public SavedCharacter()
		{
			// For deserialization
		}

		/// <summary>
		/// exp is taken from displayExp and read back as exp when the slot is restored.
		/// </summary>
		public SavedCharacter(Character c)
		{
			id = c.id;
			exp = c.displayExp;
			unitKeys = c.unitKeys;
			rank = c.rank;
			powerOverride = c.powerOverride;
		}
	}
}
