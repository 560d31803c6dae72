/// <summary>
/// The kind of entry in the guild chat stack.
/// </summary>
public enum ChatType
{
	message,
	activity,
	join_request
}
