/*
 * Fills one side of a PvP battle stats screen, the local player or the opponent, from a battle
 * log. Setup must run SetupStats before SetupUnits, because SetupStats copies the log's player or
 * opponent record into user, which SetupUnits reads. SetupStats fills name, avatar, guild, winner
 * header and trophies; SetupUnits rebuilds the unit tiles with health bars and totals power,
 * damage and the best hero.
 */
using System;
using System.Linq;
using DB;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class listItem_PvpBattleStatPlayer : MonoBehaviour
{
	[SerializeField]
	private Text playerName;

	[SerializeField]
	private PlayerAvatar playerIcon;

	[SerializeField]
	private Text playerGuildName;

	[SerializeField]
	private SpriteSwapper playerGuildIcon;

	[SerializeField]
	private Text playerTrophies;

	[SerializeField]
	private Text playerPower;

	[SerializeField]
	private Text playerHeader;

	[SerializeField]
	private Text playerTrophyChange;

	[SerializeField]
	private GameObject unitsParent;

	[SerializeField]
	private Text totalDamageDealt;

	[SerializeField]
	private Text bestHero;

	[SerializeField]
	private float heroScaleFactor = 1f;

	private PvpDB.BattleLog log;

	private PvpDB.BattleLogUser user;

	private bool m_isPlayer;

	private Color winnerColor = new Color(0.15f, 0.87f, 0.7f);

	private Color loserColor = new Color(0.94f, 0.2f, 0.27f);

	public void Setup(PvpDB.BattleLog log, bool isPlayer)
	{
		this.m_isPlayer = isPlayer;
		this.SetupStats(log);
		this.SetupUnits();
	}

	private void SetupStats(PvpDB.BattleLog log)
	{
		// The player side reads log.player and the opponent side log.opponent; the local user's
		// name and guild come from the current user instead of the log.
		this.user = ((!this.m_isPlayer) ? log.opponent : log.player);
		if (this.m_isPlayer)
		{
			this.playerName.text = BlitzHelper.currentUser.GetUsername();
			this.playerIcon.SetupForLocalUser(true, delegate
			{
				this.ShowPlayerProfile(log.oppID);
			});
			if (BlitzHelper.currentUser.guild != null && BlitzHelper.currentUser.guild.guildInfo != null)
			{
				this.playerGuildIcon.SetSprite(VillageManager.Instance.GetGuildFlag(BlitzHelper.currentUser.guild.guildInfo.flag), false);
				this.playerGuildName.text = ((!(BlitzHelper.currentUser.guild.guildInfo.name != Core.Str.EMPTY)) ? ScriptLocalization.TXT_SCRIPTS_Generic_NoGuild : BlitzHelper.currentUser.guild.guildInfo.name);
			}
			else
			{
				this.playerGuildName.text = ScriptLocalization.TXT_SCRIPTS_Generic_NoGuild;
			}
		}
		else
		{
			this.playerName.text = ((!Core.Str.IsEmpty(log.username)) ? GameUtil.DecodeNonAsciiString(log.username) : ScriptLocalization.TXT_SCRIPTS_Generic_UnknownUser);
			this.playerIcon.SetupForRemoteUser(log.avatarId, new int?(log.userlevel), 86, delegate
			{
				this.ShowPlayerProfile(log.oppID);
			});
			if (this.user.enemyGuildFlag >= 0)
			{
				this.playerGuildIcon.SetSprite(VillageManager.Instance.GetGuildFlag(this.user.enemyGuildFlag), false);
			}
			// Shows the no-guild text when the name equals Core.Str.EMPTY or is null, otherwise
			// the opponent's guild name.
			this.playerGuildName.text = ((!(this.user.enemyGuildName != Core.Str.EMPTY) || this.user.enemyGuildName == null) ? ScriptLocalization.TXT_SCRIPTS_Generic_NoGuild : this.user.enemyGuildName);
		}
		// Status 1 counts as a win for the player side and 0 as a win for the opponent side, so
		// one log marks exactly one side winner for status 0 or 1 and neither side otherwise.
		bool flag = (this.m_isPlayer && log.status == 1) || (!this.m_isPlayer && log.status == 0);
		this.playerHeader.color = ((!flag) ? this.loserColor : this.winnerColor);
		// The header is visible only for the winner, though its color and text are still set for
		// the loser, and the trophy change reuses that color.
		this.playerHeader.gameObject.SetActive(flag);
		this.playerHeader.text = ((!flag) ? ScriptLocalization.TXT_UI_Battle_Defeated.ToUpper() : ScriptLocalization.TXT_UI_Generic_WINNER.ToUpper());
		this.playerTrophyChange.color = this.playerHeader.color;
		// Zero and positive changes get a plus, so 0 shows +0 and 15 shows +15; negatives keep
		// their minus.
		this.playerTrophyChange.text = ((this.user.trophyChange < 0) ? string.Empty : "+") + this.user.trophyChange.ToString();
		if (this.m_isPlayer)
		{
			this.playerTrophies.text = this.user.trophies.ToString();
			this.playerTrophies.color = this.playerHeader.color;
		}
		else
		{
			this.playerTrophies.text = this.user.trophies.ToString();
		}
	}

	private void SetupUnits()
	{
		// Existing tiles are destroyed first so running Setup again doesn't stack units; Unity
		// applies Destroy at the end of the frame.
		foreach (Transform transform in this.unitsParent.transform)
		{
			UnityEngine.Object.Destroy(transform.gameObject);
		}
		// num sums power, num2 tracks the highest power, num3 sums damage and num4 the highest
		// damage; text holds the best hero's name.
		int num = 0;
		int num2 = 0;
		float num3 = 0f;
		float num4 = 0f;
		string text = Core.Str.EMPTY;
		if (this.user.units != null)
		{
			foreach (PvpDB.BattleLogUnit current in this.user.units)
			{
				GSCharacter gSCharacter = GSCharacter.ByClassID(current.classID);
				Character character = Character.FromCharacter(gSCharacter, GSLevelExperience.total(current.lvl, gSCharacter.rarity), current.rank, -1, null, -1f, BattleInitChar.BossType.NotBoss, 0);
				Pet pet = new Pet();
				PvpDB.savedPet pvpPet = null;
				if (this.user.pets != null)
				{
					pvpPet = this.user.pets.FirstOrDefault((PvpDB.savedPet x) => x.attachedUnit == current.unitNumber);
				}
				if (pvpPet != null)
				{
					GSPet pet2 = GSPet.ByItemID(pvpPet.itemID);
					pet = Pet.FromStatic(pet2, pvpPet.itemID, pvpPet.unitID, (PetStatType)pvpPet.primaryStat, (PetStatType)pvpPet.secondaryStat, (PetStatType)pvpPet.tertiaryStat, pvpPet.level, 0, false);
					character.SetFakePet(pet);
				}
				listItem_UnitPvp listItem_UnitPvp = listItem_UnitPvp.Instantiate(character, current.power);
				listItem_UnitPvp.SetPreferredHeight(100f);
				listItem_UnitPvp.ShowHealthbar(true);
				listItem_UnitPvp.SetHealth(current.hpPct);
				listItem_UnitPvp.GetComponent<RectTransform>().SetParent(this.unitsParent.transform, false);
				listItem_UnitPvp.transform.localScale = Vector3.one * this.heroScaleFactor;
				num += current.power;
				num3 += current.damageDealt;
				// Best hero is the unit with the most damage; while num4 is still zero, the
				// strongest unit so far stands in. With A (power 500, damage 0) then B (800, 0), B
				// is named; a later C (300, 40) replaces B.
				if (current.damageDealt > num4)
				{
					num4 = current.damageDealt;
					text = character.localizedDisplayName + " " + character.localizedName;
				}
				if (current.power > num2)
				{
					num2 = current.power;
					if (num4 == 0f)
					{
						text = character.localizedDisplayName + " " + character.localizedName;
					}
				}
				if (character.fakePet != null)
				{
					listItem_UnitPvp.SetDisplayValues(current.awakenedLevel, current.power, pet);
				}
				else
				{
					listItem_UnitPvp.SetDisplayValues(current.awakenedLevel, current.power, null);
				}
			}
		}
		this.playerPower.text = num.ToString();
		// Total damage is truncated to an int for display, so 1234.9 shows 1234.
		this.totalDamageDealt.text = ((int)num3).ToString();
		this.bestHero.text = text;
	}

	private void ShowPlayerProfile(int id)
	{
		VillageManager.Instance.OpenPlayerProfile(id);
	}
}
