/*
 * A PvP roster tile. Instantiate clones the prefab, shows the portrait from the unit's class
 * record, writes the level and rounded power and hooks the tile's Button, if it has one, to
 * OnButtonClick. SetDisplayValues stores the awakened level, power and pet, and a click puts them
 * on a copy of the character that is opened in the hero info menu. The health bar and pet tooltip
 * are driven separately by their own public methods.
 */
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;

public class listItem_UnitPvp : MonoBehaviour 
{
    [SerializeField] private SimpleCharacterPortrait m_CharacterPortrait = null;
    [SerializeField] private Text levelText = null;
    [SerializeField] private Text powerText = null;
    [SerializeField] private GameObject healthBar = null;
    [SerializeField] private Image progressBar = null;
	[SerializeField] private SpriteSwapper petImage = null;
	
	private Character m_Character;
	private Button m_Button;
	private Pet m_Pet = null;
	private int m_AwakenedLevel = 0;
	private int m_OverridePower = 0;

	public static listItem_UnitPvp Instantiate(Character unitInfo, float displayPower)
	{
		listItem_UnitPvp subItem = Instantiate(Resources.Load<listItem_UnitPvp>(ResourcePaths.LISTITEM_UNITPVP_RESOURCES_PATH));
		var actualUnitInfo = GSCharacter.ByClassID(unitInfo.classID);
		subItem.m_Character = unitInfo;
        subItem.m_CharacterPortrait.InitializeStaticCharacter(actualUnitInfo, string.Empty);
        // A max-rank unit swaps the portrait's rarity sprite for the class's max-rarity icon.
        if (subItem.m_Character.isMaxRank)
        {
            subItem.m_CharacterPortrait.m_RarityImage.SetSprite(actualUnitInfo.maxRarityIcon);
        }
        subItem.levelText.text = string.Format(I2.Loc.ScriptLocalization.TXT_UI_Generic_Level.ToUpper() + " {0}", unitInfo.level);
		// Power is rounded to the nearest whole number, so 1234.6 displays as 1235.
		subItem.powerText.text = Mathf.RoundToInt(displayPower).ToString();
		subItem.m_Button = subItem.GetComponent<Button>();
		if(subItem.m_Button != null)
			subItem.m_Button.onClick.AddListener(subItem.OnButtonClick);
        return subItem;
    }

	public void SetPreferredHeight(float preferredHeight)
	{
		GetComponent<LayoutElement>().preferredHeight = preferredHeight;
	}

	public void ShowHealthbar(bool shouldShowHealthbar)
	{
		healthBar.gameObject.SetActive(shouldShowHealthbar);
	}

	public void SetHealth(float health)
	{
		progressBar.fillAmount = health;
	}

	void OnButtonClick()
	{
		// Builds a separate Character from the stored one, with its experience and rank. If
		// SetDisplayValues was never called, the pet, awakened level and power override it gets
		// are null, 0 and 0.
		Character characterToView = Character.FromCharacter(m_Character, m_Character.GetExperience(),
			m_Character.rank, -1, null, -1f, BattleInitChar.BossType.NotBoss);
		characterToView.SetFakePet(m_Pet);
		characterToView.SetFakeAwakenedLevel(m_AwakenedLevel);
		characterToView.powerOverride=m_OverridePower;
		VillageManager.Instance.OpenMenu<Menu_HeroInfo>(VillageManager.MenuType.Menu_HeroInfo, (menu) => {
			menu.Setup(characterToView);
		});
	}

	public void SetDisplayValues(int awakenedLevel, int power, Pet pet = null)
	{
		m_AwakenedLevel = awakenedLevel;
		m_Pet = pet;
		m_OverridePower = power;
		// The pet slot is shown only when both a pet and a pet image exist. A later call with no
		// pet does not hide it again.
		if(m_Pet != null && petImage != null)
		{
			petImage.transform.parent.gameObject.SetActive(true);
			petImage.SetSprite(m_Pet.image);
		}
	}

	public void PetPressed()
	{
		PetTooltip.Get().OpenTooltip(m_Pet);
	}
}
