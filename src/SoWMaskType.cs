/// <summary>
/// The Shard of Whispers' combat masks, named after the affinity each one gives; None (no mask)
/// is last, so the mask root list can leave it out.
/// </summary>
public enum SoWMaskType
{
	Dark,
	Gaea,
	Mirror,
	Elemental,
	Wyld,
	None,
}
