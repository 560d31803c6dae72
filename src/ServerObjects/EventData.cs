/*
 * An empty class with no fields or members to hold data.
 */
namespace ServerObjects
{
	public class EventData
	{
	}
}
