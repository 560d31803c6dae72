/// <summary>
/// Crafting row whose ID parses the string id and throws if it is not numeric.
/// </summary>
[System.Serializable]
public class GSCrafting : GSStaticData<GSCrafting>
{	
	public string name;
	public int 	craftingType;
	
	public int ID { get { return int.Parse(id); } }
}
