/// <summary>
/// Phase of a schedule at the current server time: before its pre-phase, pre, main, post, after.
/// </summary>
public enum ScheduleState
{
	Future,
	PrePhase,
	MainPhase,
	PostPhase,
	Ended
}
