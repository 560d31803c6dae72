/*
 * Builds one row of the PvP battle log: opponent name, level, time since the battle, win or loss
 * icon, trophy change, a strip of the opponent's units with their pets, avatar and guild.
 * Instantiate sets the menu and index before calling Setup, since Setup reads the index to pick
 * the alternating row color. The stats button opens the battle stats menu for the stored log, and
 * the profile button opens the opponent's profile.
 */
using System;
using System.Linq;
using DB;
using I2.Loc;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class listItem_PvpBattleLog : MonoBehaviour
{
	[SerializeField]
	private Text opponentLevel;

	[SerializeField]
	private Text opponentUsername;

	[SerializeField]
	private Text opponentGuildName;

	[SerializeField]
	private Text trophyChange;

	[SerializeField]
	private Text timeSinceText;

	[SerializeField]
	private Button statsButton;

	[SerializeField]
	private Image rowBackground;

	[SerializeField]
	private TooltipButton attackWinIcon;

	[SerializeField]
	private TooltipButton attackLossIcon;

	[SerializeField]
	private TooltipButton defenceWinIcon;

	[SerializeField]
	private TooltipButton defenceLoseIcon;

	[SerializeField]
	private GameObject unitsParent;

	[SerializeField]
	private Color positiveTrophyColor;

	[SerializeField]
	private Color negativeTrophyColor;

	[SerializeField]
	private SpriteSwapper userPvpTierIcon;

	[SerializeField]
	private SpriteSwapper m_PlayerAvatar;

	[SerializeField]
	private SpriteSwapper m_GuildIcon;

	private menu_PvpBattleLogs battleLogsMenu;

	private int index;

	private PvpDB.BattleLog log;

	public static listItem_PvpBattleLog Instantiate(PvpDB.BattleLog log, menu_PvpBattleLogs battleLogsMenu, int index = 0)
	{
		listItem_PvpBattleLog listItem_PvpBattleLog = UnityEngine.Object.Instantiate<listItem_PvpBattleLog>(Resources.Load<listItem_PvpBattleLog>(ResourcePaths.LISTITEM_PVPBATTLELOG_RESOURCES_PATH));
		listItem_PvpBattleLog.battleLogsMenu = battleLogsMenu;
		listItem_PvpBattleLog.index = index;
		listItem_PvpBattleLog.Setup(log);
		return listItem_PvpBattleLog;
	}

	public void Setup(PvpDB.BattleLog log)
	{
		this.log = log;
		// An empty username shows the localized unknown-user text; otherwise the stored name goes
		// through GameUtil.DecodeNonAsciiString for display.
		if (Core.Str.IsEmpty(log.username))
		{
			this.opponentUsername.text = ScriptLocalization.TXT_SCRIPTS_Generic_UnknownUser;
		}
		else
		{
			this.opponentUsername.text = GameUtil.DecodeNonAsciiString(log.username);
		}
		this.opponentLevel.text = log.userlevel.ToString();
		// Elapsed seconds are the current DB timestamp minus the battle's end time, formatted with
		// day, hour, minute and second letters into the last-online text.
		LocUtil.LocalizeAndAssignText(this.timeSinceText, "TXT_SCRIPTS_GuildMemberItem_LastOnline", new object[]
		{
			TimeStringConverter.SecToString((int)DBTimeHelper.GetCurrentDBTimestamp() - log.endTime, TimeStringConverter.timeFormat.dayHourMinSec_Letters)
		});
		this.timeSinceText.color = ((log.player.trophyChange >= 0) ? this.positiveTrophyColor : this.negativeTrophyColor);
		// Status 1 shows the attack-win icon and 0 the attack-loss icon; other statuses leave all
		// four icons as they were.
		if (log.status == 1)
		{
			this.attackWinIcon.gameObject.SetActive(true);
			this.attackLossIcon.gameObject.SetActive(false);
			this.defenceWinIcon.gameObject.SetActive(false);
			this.defenceLoseIcon.gameObject.SetActive(false);
		}
		else if (log.status == 0)
		{
			this.attackWinIcon.gameObject.SetActive(false);
			this.attackLossIcon.gameObject.SetActive(true);
			this.defenceWinIcon.gameObject.SetActive(false);
			this.defenceLoseIcon.gameObject.SetActive(false);
		}
		string text = string.Empty;
		// Only positive changes get a plus sign; negatives carry their own minus, so 12 shows +12,
		// -8 shows -8 and 0 shows 0.
		if (log.player.trophyChange > 0)
		{
			text = "+";
		}
		this.trophyChange.text = string.Format("{0}{1}", text, log.player.trophyChange);
		this.trophyChange.color = ((log.player.trophyChange >= 0) ? this.positiveTrophyColor : this.negativeTrophyColor);
		// The row's own height is reused as the preferred height of each unit tile.
		float height = base.GetComponent<RectTransform>().rect.height;
		if (log.opponent.units != null)
		{
			// Each unit is rebuilt as a character from class, level-derived experience and rank; a
			// saved pet whose attachedUnit equals the unit number is attached as a fake pet and
			// passed to the tile.
			foreach (PvpDB.BattleLogUnit current in log.opponent.units)
			{
				GSCharacter gSCharacter = GSCharacter.ByClassID(current.classID);
				Character character = Character.FromCharacter(gSCharacter, GSLevelExperience.total(current.lvl, gSCharacter.rarity), current.rank, -1, null, -1f, BattleInitChar.BossType.NotBoss, 0);
				Pet pet = new Pet();
				if (log.opponent.pets != null)
				{
					PvpDB.savedPet pvpPet = log.opponent.pets.FirstOrDefault((PvpDB.savedPet x) => x.attachedUnit == current.unitNumber);
					if (pvpPet != null)
					{
						GSPet pet2 = GSPet.ByItemID(pvpPet.itemID);
						pet = Pet.FromStatic(pet2, pvpPet.itemID, pvpPet.unitID, (PetStatType)pvpPet.primaryStat, (PetStatType)pvpPet.secondaryStat, (PetStatType)pvpPet.tertiaryStat, pvpPet.level, 0, false);
						character.SetFakePet(pet);
					}
				}
				listItem_UnitPvp listItem_UnitPvp = listItem_UnitPvp.Instantiate(character, current.power);
				listItem_UnitPvp.SetPreferredHeight(height);
				listItem_UnitPvp.GetComponent<RectTransform>().SetParent(this.unitsParent.transform, false);
				listItem_UnitPvp.transform.localScale = Vector3.one * 0.9f;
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
		// Even and odd indexes get different background colors so adjacent rows stand apart.
		if (this.index % 2 == 0)
		{
			this.rowBackground.color = new Color(255f, 255f, 255f, 0.65f);
		}
		else
		{
			this.rowBackground.color = Color.white;
		}
		if (this.m_PlayerAvatar != null)
		{
			// If the logged opponent ID is the current user's, the local player's avatar is used
			// instead of the logged avatar id.
			if (this.log.oppID == BlitzHelper.currentUser.ID)
			{
				UI.Util.SetPlayerAvatarSprite(this.m_PlayerAvatar);
			}
			else
			{
				UI.Util.SetAvatarSprite(this.m_PlayerAvatar, this.log.avatarId, 86);
			}
		}
		if (this.opponentGuildName != null)
		{
			if (!string.IsNullOrEmpty(log.opponent.enemyGuildName))
			{
				this.opponentGuildName.text = log.opponent.enemyGuildName;
			}
			else
			{
				this.opponentGuildName.text = LocUtil.Localize("TXT_SCRIPTS_Generic_NoGuild");
			}
		}
		// Negative flags are skipped and the icon keeps whatever sprite it had.
		if (this.log.opponent.enemyGuildFlag >= 0 && this.m_GuildIcon != null)
		{
			this.m_GuildIcon.SetSprite(VillageManager.Instance.GetGuildFlag(this.log.opponent.enemyGuildFlag), false);
		}
		this.statsButton.onClick.AddListener(new UnityAction(this.OpenBattleStats));
	}

	/// <summary>
	/// Plays the generic button sound before opening the stats menu with this row's log.
	/// </summary>
	public void OpenBattleStats()
	{
		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
		VillageManager.Instance.OpenMenu<menu_PvpBattleStats>(VillageManager.MenuType.Menu_PvpBattleStats, delegate(menu_PvpBattleStats menu)
		{
			menu.Setup(this.log);
		});
	}

	public void ButtonShowPlayerProfile()
	{
		VillageManager.Instance.OpenPlayerProfile(this.log.oppID);
	}
}
