using System.Collections.Generic;

namespace ServerObjects
{
	/// <summary>
	/// Another player's profile, built from a user.getProfile reply. The pets of the last profile
	/// loaded stay reachable through GetPets, so their heroes can show them.
	/// </summary>
	public class PlayerProfile
	{
		private static List<Pet> s_Pets = new List<Pet>();

		public readonly int userID;
		public readonly ServerObj_Response data;

		public PlayerProfile(ServerObj_Response response, int playerID)
		{
			userID = playerID;
			data = response;
			s_Pets = response.pets != null ? response.pets : new List<Pet>();
		}

		public bool IsFound()
		{
			return !string.IsNullOrEmpty(data.username);
		}

		public static List<Pet> GetPets()
		{
			return s_Pets;
		}
	}
}
