/*
 * The start and end ids that an InvasionPhase's story field holds.
 */
namespace ServerObjects
{
	public class InvasionStoryPoint
	{
		public string startId;
		public string endId;
	}
}
