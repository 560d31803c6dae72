using UnityEngine;

/// <summary>
/// One entry of a guild picker (flag, language): keeps its ID and shows a highlight when chosen.
/// </summary>
public class GuildSelectItem : MonoBehaviour
{
	public int ID;
	public GameObject highlight;

	public virtual void Initialize(int id)
	{
		ID = id;
	}

	public virtual void Click()
	{
		SetHighlight(true);
	}

	public void SetHighlight(bool on)
	{
		if (highlight != null)
			highlight.SetActive(on);
	}
}
