/// <summary>
/// Pairs a reset timestamp with an array of bIDs values.
/// </summary>
public class DailyHeroPiece {

	public int resetTS;
	public int[] bIDs;
}
