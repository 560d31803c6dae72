/// <summary>
/// The player's progress in an invasion event as a battle reply carries it: the current phase and
/// whether it is done, what the last battle changed (same battle or zone, moved to an easier or
/// harder difficulty) and the IDs of the notes it unlocked.
/// </summary>
public class InvasionEventProgress
{
	public string event_id;
	public string phase_id;
	public bool phase_complete;
	public bool same_battle;
	public bool same_zone;
	public bool to_easy;
	public bool to_hard;
	public string[] notes;

	public bool IsPhaseComplete()
	{
		return phase_complete;
	}
}
