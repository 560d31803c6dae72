/*
 * Shows a battle tester character's stats and lets four text fields edit its power override,
 * level, rank and awakening level. Setup binds a character, fills the fields and registers one
 * listener per field. Each listener parses the text, colours it white or red by range, writes
 * accepted values to the character, tells the hero selector the character changed, and redraws
 * every stat through Refresh. With a null character, the fields are blank and the listeners only
 * colour the input.
 */
using UnityEngine;
using System.Collections.Generic;

using UnityEngine.UI;
using I2.Loc;

public class submenu_BattleTesterHeroInfo : MonoBehaviour {

	public listItem_BattleTesterHeroStat rarity = null;
	public listItem_BattleTesterHeroStat race = null;
	public listItem_BattleTesterHeroStat affinity = null;
	public listItem_BattleTesterHeroStat powerOverride = null;
	public listItem_BattleTesterHeroStat level = null;
	public listItem_BattleTesterHeroStat rank = null;
	public listItem_BattleTesterHeroStat skillLevel = null;
	public listItem_BattleTesterHeroStat power = null;
	public listItem_BattleTesterHeroStat hp = null;
	public listItem_BattleTesterHeroStat attack = null;
	public listItem_BattleTesterHeroStat defense = null;
	public listItem_BattleTesterHeroStat critChance = null;
	public listItem_BattleTesterHeroStat critDamage = null;
	public listItem_BattleTesterHeroStat speed = null;
	public listItem_BattleTesterHeroStat skill1 = null;
	public listItem_BattleTesterHeroStat skill2 = null;
	public listItem_BattleTesterHeroStat skill3 = null;
	public listItem_BattleTesterHeroStat skill4 = null;
	public listItem_BattleTesterHeroStat skill5 = null;
	public listItem_BattleTesterHeroStat skill6 = null;
	public listItem_BattleTesterHeroStat friendship = null;

	public Text title = null;
	public Text maxSkill = null;

	Character character = null;
	listItem_BattleTesterHeroSelect heroSelect = null;

	public void Setup(Character c, listItem_BattleTesterHeroSelect heroSelect)
	{
		character = c;
		this.heroSelect = heroSelect;

		// Listeners are cleared before the text is assigned, so setting it here does not run the
		// previous handlers against the new character.
		powerOverride.input.onValueChanged.RemoveAllListeners();
		level.input.onValueChanged.RemoveAllListeners();
		rank.input.onValueChanged.RemoveAllListeners();
		skillLevel.input.onValueChanged.RemoveAllListeners();
		powerOverride.input.text = character == null ? null : character.powerOverride.ToString();
		level.input.text = character == null ? null : character.level.ToString();
		rank.input.text = character == null ? null : character.rank.ToString();
		skillLevel.input.text = character == null ? null : character.awakenedLevel.ToString();

		Refresh();

		powerOverride.input.onValueChanged.RemoveAllListeners();
		// Any non-negative whole number is accepted. Otherwise the text turns red and the
		// character keeps its old override.
		powerOverride.input.onValueChanged.AddListener(val => {
			int result = 0;
			bool success = int.TryParse(val, out result);
			if (success && result >= 0)
			{
				powerOverride.input.textComponent.color = Color.white;
				if (character != null)
				{
					character.powerOverride = result;
					heroSelect.CharacterUpdated();
				}
			} else {
				powerOverride.input.textComponent.color = Color.red;
			}
			Refresh();
		});
		powerOverride.input.onValidateInput = validateAsNumber;

		level.input.onValueChanged.RemoveAllListeners();
		level.input.onValueChanged.AddListener(val => {
			int result = 0;
			bool success = int.TryParse(val, out result);
			// Levels 1 to 60 are accepted and stored as the total experience for that level at the
			// character's rarity, not as a level number.
			if (success && result > 0 && result <= 60)
			{
				level.input.textComponent.color = Color.white;
				if (character != null)
				{
					character.SetExperience(GSLevelExperience.total(result, character.rarity));
					heroSelect.CharacterUpdated();
				}
			} else {
				level.input.textComponent.color = Color.red;
			}
			Refresh();
		});
		level.input.onValidateInput = validateAsNumber;

		rank.input.onValueChanged.RemoveAllListeners();
		rank.input.onValueChanged.AddListener(val => {
			int result = 0;
			bool success = int.TryParse(val, out result);
			// Unlike the other fields, a rejected value is still applied by falling back to rank
			// 1, so typing 9 turns the text red and sets rank 1.
			int rankNum = 1;
			if (success && result > 0 && result <= 6)
			{
				rank.input.textComponent.color = Color.white;
				rankNum = result;
			} else {
				rank.input.textComponent.color = Color.red;
			}
			if (character != null)
			{
				character.rank = rankNum;
				heroSelect.CharacterUpdated();
			}
			Refresh();
		});
		rank.input.onValidateInput = validateAsNumber;

		skillLevel.input.onValueChanged.RemoveAllListeners();
		skillLevel.input.onValueChanged.AddListener(val => {
			int result = 0;
			bool success = int.TryParse(val, out result);
			// The colour only flags whether the value lies between 0 and the character's max
			// awakening level. The keys below are rebuilt from the parsed value either way, and
			// unparseable text gives 0 and an empty key set.
			if (success && result >= 0 && result <= (character == null ? 0 : character.maxAwakeningLevel))
			{
				skillLevel.input.textComponent.color = Color.white;
			} else {
				skillLevel.input.textComponent.color = Color.red;
			}
			if (character != null)
			{
				Dictionary<int,int> newKeys = new Dictionary<int, int>();
				// Each awakening level from 1 up to the value that has an entry in the awaken key
				// table adds its key with count 1, so 3 gives up to three keys. The character's
				// previous keys are replaced, not merged.
				for (int d = 1; d <= result; ++d)
				{
					if (DB.AwakenDB.s_AwakenKeys.ContainsKey(d))
					{
						newKeys[DB.AwakenDB.s_AwakenKeys[d]] = 1;
					}
				}
				character.unitKeys = newKeys;
				heroSelect.CharacterUpdated();
			}
			Refresh();
		});
		skillLevel.input.onValidateInput = validateAsNumber;
	}

	public void SetLevelMaxed()
	{
		// Setting the text fires the level listener, which applies level 60 to the character. The
		// rank and skill buttons work the same way.
		level.input.text = "60";
	}
	public void SetRankMaxed()
	{
		rank.input.text = "6";
	}
	public void SetSkillLevelMaxed()
	{
		// Needs a bound character, since it reads that character's max awakening level.
		skillLevel.input.text = character.maxAwakeningLevel.ToString();
	}

	/// <summary>
	/// Returning '\0' makes the input field drop the typed character, so any keystroke that would
	/// leave text that does not parse as an int is refused. For example, typing a after 12 is
	/// refused, a leading minus is refused, and a digit that would overflow int is refused.
	/// </summary>
	private char validateAsNumber(string input, int charIndex, char addedChar)
	{
		int val = 0;
		bool success = int.TryParse(input + addedChar, out val);
		if (!success)
		{
			addedChar = '\0';
		}
		return addedChar;
	}

	public void Refresh()
	{
		// Percent stats are stored as fractions, so a defense of 0.25 shows as 25%.
		title.text = character == null ? ScriptLocalization.TXT_SCRIPTS_Heroes_HeroInfo : character.localizedDisplayName + " " + character.localizedName;

		rarity.text = character == null ? null : character.localizedRarityName.ToUpper();
		rarity.value.color = character == null ? Color.white : character.rarityColor;

		race.text = character == null ? null : character.localizedRace;

		affinity.text = character == null ? null : character.localizedAffinity;

		maxSkill.text = character == null ? null : character.maxAwakeningLevel.ToString();

		power.text = character == null ? null : GameUtil.FormatNumber(Mathf.RoundToInt(character.displayPower));
		hp.text = character == null ? null : character.maxHP.ToString();
		attack.text = character == null ? null : Mathf.RoundToInt(character.attackDamageBasic).ToString();
		defense.text = character == null ? null : Mathf.RoundToInt(character.Defense * 100f) + "%";
		critChance.text = character == null ? null : Mathf.RoundToInt(character.Crit * 100f) + "%";
		critDamage.text = character == null ? null : Mathf.RoundToInt(character.CritDamage * 100f) + "%";
		speed.text = character == null ? null : Mathf.RoundToInt(character.speed).ToString();

		skill1.text = character == null ? null : character.skillID1;
		skill2.text = character == null ? null : character.skillID2;
		skill3.text = character == null ? null : character.skillID3;
		skill4.text = character == null ? null : character.skillID4;
		skill5.text = character == null ? null : character.skillID5;
		skill6.text = character == null ? null : character.skillID6;
		friendship.text = character == null ? null : character.friendshipSkillID;
	}
}
