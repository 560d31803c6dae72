/// <summary>
/// Plain data holder for one guild chat message and its timestamp.
/// </summary>
public class GuildChatMessage
{
	public GuildChatMessage()
	{}
	
	public int msgNum;
	public int userID;
	public string username;
	public string msg;
	public long ts;
}
