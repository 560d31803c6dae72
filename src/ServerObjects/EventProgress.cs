/*
 * A reply's eventProgress: separate progress lists for challenge, store and invasion events.
 */
using System.Collections.Generic;

namespace ServerObjects
{
	public class EventProgress
	{
		public List<ChallengeEventProgress> challengeEventProgress;
		public List<StoreEventProgress> storeEventProgress;
		public List<InvasionEventProgress> invasionEventProgress;
	}
}
