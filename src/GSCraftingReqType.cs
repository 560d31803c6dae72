/// <summary>
/// Crafting requirement type row whose ID parses the string id and throws if it is not numeric.
/// </summary>
[System.Serializable]
public class GSCraftingReqType : GSStaticData<GSCraftingReqType> 
{	
	public string name;
	
	public int ID { get { return int.Parse(id); } }
}
