using UnityEngine;

/// <summary>
/// A lifetime award at a rank (the awards of one kind share a LinkingID): its art and texts.
/// </summary>
[System.Serializable]
public class GSLifetimeAward : GSStaticData<GSLifetimeAward>
{
	public string LinkingID;
	public int MinRank;
	public string IconImage;
	public string BackgroundImage;
	public string fxPrefabPath;
	public string name;
	public string shortText;
	public string description;
	public string rankTextColor;

	public GameObject FxPrefab { get { return string.IsNullOrEmpty(fxPrefabPath) ? null : Resources.Load<GameObject>(fxPrefabPath); } }
	public string LocalizedName { get { return LocUtil.Localize(name); } }
	public string LocalizedShortText { get { return LocUtil.Localize(shortText); } }
	public string LocalizedDescription { get { return LocUtil.Localize(description); } }
	public Color RankTextColor { get { return string.IsNullOrEmpty(rankTextColor) ? Color.white : ColorConstants.FromHex(rankTextColor); } }
}
