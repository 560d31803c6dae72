/*
 * Shows one PvP opponent row and sends the player on to hero selection when Fight is pressed.
 * Instantiate clones the prefab, stores the owning menu and the opponent data, then calls Setup.
 * Setup fills in the league icon from the trophy tier, the level, the name, the trophy count and
 * the opponent's unit tiles, along with their summed power.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;
using DB;

public class listItem_PvpOpponent : MonoBehaviour
{
	[SerializeField]
	private Text playerNameText, guildNameText;
	[SerializeField]
	private Image guildImage;
	[SerializeField]
	private Text trophiesText;
	[SerializeField]
	private Text powerText;
	[SerializeField]
	private HorizontalLayoutGroup unitsParent;
	[SerializeField]
	private Button fightButton;
	[SerializeField]
	private SpriteSwapper imgAccountLevel;
    [SerializeField]
    private Text accountLevel;

	private int maxUnits = 4;
	private menu_PvpMatchFound matchFoundMenu;

	private List<Character> units;

	private ServerObjects.pvpOppData opponent;

	/// <summary>
	/// matchFoundMenu and opponent are assigned before Setup runs, since both Setup and Fight read
	/// them.
	/// </summary>
	public static listItem_PvpOpponent Instantiate(ServerObjects.pvpOppData opponent, menu_PvpMatchFound matchFoundMenu, int index=0)
	{
		listItem_PvpOpponent prefab = Resources.Load<listItem_PvpOpponent>(ResourcePaths.LISTITEM_PVPOPPONENT_RESOURCES_PATH);
		listItem_PvpOpponent newPiece = GameObject.Instantiate(prefab);
		newPiece.matchFoundMenu = matchFoundMenu;
		newPiece.opponent = opponent;
		// Update the UI
		newPiece.Setup();
		return newPiece;
	}

	private void Setup()
	{
		fightButton.onClick.AddListener(Fight);
		// The trophy count selects a PvP tier, and that tier's ID selects the account icon.
		imgAccountLevel.SetSprite(DB.PvpDB.GetLeagueAccountIcon(DB.PvpDB.GetPVPTierByTrophyCount(opponent.numTrophies).ID), true);
		accountLevel.text = opponent.level.ToString ();
		// Destryo all the artwork that might exist in the HorizontalLayout
		for(int i = 0; i < unitsParent.transform.childCount; ++i)
		{
			// Unity's Destroy is deferred to the end of the frame, so childCount does not shrink
			// during the loop and every existing child is visited.
			Destroy(unitsParent.transform.GetChild(i).gameObject);
		}

		units = menu_PvpMatchFound.GetOpponentTeam(opponent);
		foreach (var unit in units)
		{
			var character = listItem_UnitPvp.Instantiate(unit, unit.displayPower);
			character.GetComponent<RectTransform>().SetParent(unitsParent.transform, false);
		}
		playerNameText.text = GameUtil.DecodeNonAsciiString(opponent.username);
		guildNameText.text = "No Guild";
		trophiesText.text = string.Format("{0}", opponent.numTrophies);
		// Sums the float powers and then rounds, so 1200.4 plus 980.3 shows as "2181".
		powerText.text = string.Format("{0}", Mathf.RoundToInt(units.Sum(u => u.displayPower)));
	}

	public Button GetFightButton()
	{
		return fightButton;
	}

	/// <summary>
	/// Plays the generic button sound, then hands this row's opponent to the owning menu.
	/// </summary>
	public void Fight()
	{
		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);

		matchFoundMenu.ShowHeroSelect(opponent);
	}
}
