/*
 * A plain pair: a class id and whether it survived.
 */
namespace ServerObjects
{
	public class UnitSurviveObj
	{
		public int classID;
		public bool survived;
	}
}
