using System;
using System.Linq;

/// <summary>
/// A placing the player earned in a ranked event (LinkingID names the event line), kept for the
/// profile: the rank reached and when.
/// </summary>
public class LifetimeAward
{
	public string LinkingID;
	public int Rank;
	public DateTime Timestamp;

	/// <summary>
	/// The award tier of the event line that this rank earns: the narrowest one whose MinRank the
	/// rank is within (rank 3 earns "top 5" over "top 10"); null when none.
	/// </summary>
	public GSLifetimeAward GetAwardData()
	{
		return GSStaticData<GSLifetimeAward>.data.Values.Where(x => x.LinkingID == LinkingID && Rank > 0 && Rank <= x.MinRank).OrderBy(x => x.MinRank).FirstOrDefault();
	}
}
