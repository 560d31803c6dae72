using System.Collections.Generic;
using System.Linq;

/// <summary>
/// A note an invasion leaves after a battle; several rows may share a noteID (one is picked).
/// </summary>
[System.Serializable]
public class GSInvasionEventNotes : GSStaticData<GSInvasionEventNotes>
{
	public string noteID;
	public string title;
	public string text;
	public string image;

	public static List<GSInvasionEventNotes> ByNoteId(string noteID)
	{
		return data.Values.Where(x => x.noteID == noteID).ToList();
	}
}
