/*
 * A unit tile for hero lists. The static Instantiate clones the prefab and resets the friend icon
 * and border effect. It first applies the class image through Setup(GSCharacter); an owned
 * Character then also goes through Setup(Character), and any other unit is greyed and made
 * non-interactive by SetUnowned. Setup(Character) writes the level text, colours the rank icons by
 * awakened level and fills the rank bar from the user's token count. Two tiles count as Equal when
 * both hold units with the same unitID.
 */
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;

public class listItem_Unit : MonoBehaviour
{
	public Text m_UnitInfoText;
	public Image m_UnitIconImage;
	public SpriteSwapper m_icon;
	public Image m_iconFriend;
    public GameObject m_FXborder;

	/// <summary>
	/// Every Setup(GSCharacter) call applies index 0 and SetUnowned applies index 1, so the array
	/// needs at least two entries.
	/// </summary>
	public Material[] m_GreyscaleMats;

	Character m_UnitInfo;
	[SerializeField] private GameObject m_SelectedImage = null;
	public int m_Index = 0;
    [SerializeField] private ProgressBarBehaviour m_RankProgressBar = null;
    
    /// <summary>
    /// With this empty default, any rank above 0 makes Setup(Character) log an error and stop
    /// early.
    /// </summary>
    public Image[] m_RankIconImages = new Image[0];
    public Color m_ActualRankColor = Color.yellow;
    public Color m_MaxRankColor = Color.grey;

    public static listItem_Unit Instantiate(GSCharacter unitInfo, bool vaultItem = false, bool hideSubparts = false, int index = 0)
    {
        listItem_Unit subItem = Instantiate( Resources.Load<listItem_Unit>(ResourcePaths.LISTITEM_UNIT_RESOURCES_PATH));
        subItem.m_iconFriend.gameObject.SetActive(false);
        subItem.m_Index = index;
        subItem.ShowBorderFX(false);
        if (hideSubparts)
        {
            subItem.m_RankProgressBar.gameObject.SetActive(false);
        }
        // The base overload runs for every unit because the parameter's static type is
        // GSCharacter; a Character is then set up a second time through its own overload.
        subItem.Setup(unitInfo, vaultItem);
        
		if(unitInfo is Character)
		{
			Character c = (Character)unitInfo;
            subItem.Setup(c, vaultItem);
        }
        else
            subItem.SetUnowned();
        return subItem;
    }
    
    public void Setup(GSCharacter unitInfo, bool vaultUnit)
    {
        m_icon.GetComponent<Image>().material = m_GreyscaleMats[0];
        // The image comes from the class record looked up by classID, not from the instance passed
        // in.
        var actualUnitInfo = GSCharacter.ByClassID(unitInfo.classID);
        if (!string.IsNullOrEmpty(actualUnitInfo.image))
        {
            m_icon.SetSprite(actualUnitInfo.image);
        }
    }

	public void Setup(Character unitInfo, bool vaultUnit)
	{
		NotificationHandler.SetAssociatedID(gameObject, unitInfo.unitID);
		m_UnitInfo = unitInfo;

		// An unsupported rank returns here, after the notification ID and m_UnitInfo have already
		// been set. The text, the rank colours and the progress bar are left as they were.
		if (unitInfo.rank > m_RankIconImages.Length)
		{
			Debug.LogError(GetType().Name+".Setup: Rank "
					+unitInfo.rank+" is not supported, max rank is "+m_RankIconImages.Length+".");
			return;
		}

        m_UnitInfoText.gameObject.SetActive(true);
        if (vaultUnit)
        {
            // Random.Range with ints excludes the upper bound, so this shows a value from 1 to 30
            // over 30 or 40.
            m_UnitInfoText.text = Random.Range(1, 31).ToString() + " / " + (Random.Range(3, 5) * 10).ToString();
        }
        else
        {
            m_UnitInfoText.text = I2.Loc.ScriptLocalization.TXT_UI_Generic_Level.ToUpper() + " " + unitInfo.level.ToString();
        }

            int awakenedLevel = unitInfo.awakenedLevel;

        // Only awakened levels 1 to 3 change the colour. Any other level keeps whatever
        // m_ActualRankColor already holds, whether from the inspector or from an earlier Setup on
        // this tile.
        if (awakenedLevel == 1)
        {
            m_ActualRankColor = DB.AwakenDB.s_AwakenColor1;
        }

        if (awakenedLevel == 2)
        {
            m_ActualRankColor = DB.AwakenDB.s_AwakenColor2;
        }

        if (awakenedLevel == 3)
        {
            m_ActualRankColor = DB.AwakenDB.s_AwakenColor3;
        }

        // Example: rank 2 with five icons colours icons 0 and 1 with the rank colour and icons 2
        // to 4 with m_MaxRankColor.
        for (int i = 0; i < m_RankIconImages.Length; i++)
        {
            m_RankIconImages[i].gameObject.SetActive(i < unitInfo.rank);
            if (i < unitInfo.rank)
                m_RankIconImages[i].color = m_ActualRankColor;
            else
                m_RankIconImages[i].color = m_MaxRankColor;
        }

		// This second pass activates every icon, so the icons past the rank stay visible in
		// m_MaxRankColor.
		for (int i = 0; i < m_RankIconImages.Length; i++)
		{
			m_RankIconImages[i].gameObject.SetActive(true);
		}

		GSCharacterRankUp rankupInfo = GSCharacterRankUp.GetRankUpCosts(unitInfo);
		m_RankProgressBar.SetCurrentFill(0f);
		// Fill is tokens owned over tokens needed, clamped to 0..1. For example, 30 of 50 gives
		// 0.6 and 80 of 50 gives 1. With no tokens owned, the fill stays at 0.
		if(rankupInfo != null && BlitzHelper.currentUser.items.ContainsKey(unitInfo.tokenItemID))
		{
			float value = (float)BlitzHelper.currentUser.items[unitInfo.tokenItemID];
			float max = (float)rankupInfo.tokenQuantity;
			float fillPercent = Mathf.Clamp(value / max, 0, 1);
			m_RankProgressBar.SetCurrentFill(fillPercent);
		}
		else if(rankupInfo == null)
		{
			m_RankProgressBar.gameObject.SetActive(false);
		}
		// The bar ends up active on every path that gets this far, including after the line above
		// hides it and after the factory's hideSubparts.
		m_RankProgressBar.gameObject.SetActive(true);
	}

	public void SetUnowned()
	{
		gameObject.GetComponent<Core.UI.ButtonBehaviour>().interactable = false;
		m_icon.GetComponent<Image>().material = m_GreyscaleMats[1];
	}

	public void ShowFriendIcon(bool b, int friendLvl)
	{
		m_iconFriend.gameObject.SetActive(b);
		// Overwrites the info text with the friend level whatever b is.
		m_UnitInfoText.text = I2.Loc.ScriptLocalization.TXT_SCRIPTS_Generic_LV+" " + friendLvl;
	}

	public Character GetUnitInfo() 
	{
		return m_UnitInfo;
	}
	public void SetSelected(bool b)
	{
		m_SelectedImage.SetActive(b);
	}
	/// <summary>
	/// Uses activeInHierarchy, so it reports false whenever the tile or a parent is inactive.
	/// </summary>
	public bool IsSeleced()
	{
		return m_SelectedImage.activeInHierarchy;
	}
	public override int GetHashCode ()
	{
		return base.GetHashCode ();
	}
    public void ShowBorderFX(bool b)
    {
        m_FXborder.SetActive(b);
    }
	public override bool Equals (object o)
	{
		// The argument is cast directly, so it must be a listItem_Unit or null.
		listItem_Unit other = (listItem_Unit)o;
		if(other == null || other.m_UnitInfo == null || m_UnitInfo == null)
			return false;
		return m_UnitInfo.unitID == other.m_UnitInfo.unitID;
	}
}
