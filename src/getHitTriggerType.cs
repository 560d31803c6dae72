/// <summary>
/// What an action's hits do to their targets' animators: nothing, or the get-hit reaction.
/// </summary>
public enum getHitTriggerType
{
	none,
	getHit,
}
