/// <summary>
/// Pairs a reset timestamp with a single bID value.
/// </summary>
public class DailyHeroPieceNew {

	public int resetTS;
	public int bID;
}
