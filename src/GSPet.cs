using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// A pet, given by the item itemID: its name, rarity (a GSCharacter rarity name, e.g. "rare"),
/// image and the prefab that shows it.
/// </summary>
[System.Serializable]
public class GSPet : GSStaticData<GSPet>
{
	public int itemID;
	public string name;
	public string rarity;
	public string image;
	public string prefab;
	public float prefabYOffset;

	[JsonIgnore] public string localizedName { get { return LocUtil.Localize(name); } }
	[JsonIgnore] public int rarityNumber { get { return string.IsNullOrEmpty(rarity) ? 0 : GSCharacter.rarityNumberForName(rarity); } }
	[JsonIgnore] public string localizedRarity { get { return rarityNumber > 0 ? LocUtil.LocalizeEnum(GSCharacter.localizeRarityIDSuffix[rarityNumber]) : string.Empty; } }
	[JsonIgnore] public Color rarityColor { get { return ColorConstants.RarityColor(rarityNumber); } }

	public static GSPet ByItemID(int itemID)
	{
		return data.Values.FirstOrDefault(x => x.itemID == itemID);
	}
}
