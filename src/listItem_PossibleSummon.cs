/*
 * A portrait of a character class with its rarity shown as lit rank icons and an optional locked,
 * desaturated look for classes the user doesn't own. Clicking it builds a character from the
 * stored class ID with zero for the next two arguments and opens hero info for it.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class listItem_PossibleSummon : MonoBehaviour
{
	[SerializeField]
	private SimpleCharacterPortrait imgAvatar;

	public GameObject m_LockedLabel;

	public int m_OwningCondition;

	private int m_ClassID;

	private Button m_Button;

	public Image[] m_RankIconImages = new Image[0];

	private Color m_ActualRankColor = Color.yellow;

	private Color m_MaxRankColor = Color.grey;

	private void Awake()
	{
		this.m_Button = base.GetComponent<Button>();
		if (this.m_Button != null)
		{
			this.m_Button.onClick.AddListener(new UnityAction(this.OnButtonClicked));
		}
	}

	public void Setup(int classID)
	{
		this.m_ClassID = classID;
		GSCharacter gSCharacter = GSCharacter.ByClassID(classID);
		this.imgAvatar.InitializeStaticCharacter(gSCharacter, string.Empty);
		int rarity = gSCharacter.rarity;
		// With rarity 3 and five icons, icons 0 to 2 are shown in the actual rank color and 3 and
		// 4 are hidden; the grey branch only colors hidden icons.
		for (int i = 0; i < this.m_RankIconImages.Length; i++)
		{
			this.m_RankIconImages[i].gameObject.SetActive(i < rarity);
			if (i < rarity)
			{
				this.m_RankIconImages[i].color = this.m_ActualRankColor;
			}
			else
			{
				this.m_RankIconImages[i].color = this.m_MaxRankColor;
			}
		}
	}

	private void OnButtonClicked()
	{
		GSCharacter gsc = GSCharacter.ByClassID(this.m_ClassID);
		Character character = Character.FromCharacter(gsc, 0, 0, -1, null, -1f, BattleInitChar.BossType.NotBoss, 0);
		VillageManager.Instance.OpenMenu<Menu_HeroInfo>(VillageManager.MenuType.Menu_HeroInfo, delegate(Menu_HeroInfo menu)
		{
			menu.Setup(character, false);
		});
	}

	public void SetOwningCondition(int condition)
	{
		// Owned classes are left untouched; for unowned ones condition 1 locks and desaturates, 0
		// unlocks, and any other value changes only the stored condition.
		if (!BlitzHelper.currentUser.UserHasClassID(this.m_ClassID))
		{
			if (condition == 1)
			{
				if (this.m_LockedLabel != null)
				{
					this.m_LockedLabel.SetActive(true);
				}
				UIDesaturater.SetDesaturated(this.imgAvatar.gameObject, true);
			}
			else if (condition == 0)
			{
				if (this.m_LockedLabel != null)
				{
					this.m_LockedLabel.SetActive(false);
				}
				UIDesaturater.SetDesaturated(this.imgAvatar.gameObject, false);
			}
			this.m_OwningCondition = condition;
		}
	}
}
