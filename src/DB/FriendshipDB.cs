using UnityEngine;
using System;
using Core;

namespace DB {
	/// <summary>
	/// Friendship info for classes
	/// 
	/// example usage:
	///  exp to friendship level:
	///  	bool level7 = GameDB.FriendshipDB.GetFriendshipLevel(1100) == 7;
	/// 
	/// friendship level to exp needed:
	///     FriendshipDB.GetFriendshipExpNeeded( CurrentFriendshipLvl+1 ) - BossBattler.FriendshipExp;
	///  </summary>
	public class FriendshipDB {						
		/// <summary>
		/// Loaded lazily by the first lookup and dropped again by Reset, so the next lookup reloads
		/// it.
		/// </summary>
		private static FriendshipImport s_FriendshipData = null;
				
		[Serializable]
		private class FriendshipLvl{
			/// <summary>
			/// Stored as a percentage; GetComboChance divides by 100 and clamps to 0-1, so 150
			/// reads back as 1.
			/// </summary>
			public float        comboChance; //0-100
			public int          level;
			public int          reqExp;
			public FriendshipLvl( float comboChance, int level, int reqExp ) {
				this.comboChance	= comboChance;
				this.level			= level;
				this.reqExp			= reqExp;
			}
		}
		
		[Serializable]
		private class FriendshipSkill{
			public int classID;
			public int skillID;
			public FriendshipSkill( int classID, int skillID ) {
				this.classID     = classID;
				this.skillID     = skillID;
			}
		}

		[Serializable]
		private class FriendshipImport{
			public FriendshipLvl[] fLvl;
			public FriendshipSkill[] fSkills;
		}

		public static void Reset()
		{
			s_FriendshipData = null;
		}

		public static void initFromEditor() { }

		public static void Init() {			
			TextAsset folderFile = DBFileHelper.TestLoadFromAB("FriendshipDB");
			ObjectSerializer<FriendshipImport> objectSerializer = new ObjectSerializer<FriendshipImport>();
			s_FriendshipData = objectSerializer.GetSerializedObjectFromTextAsset(folderFile);

		}

		private static void initFromJSON() {
		}
     
		 /// <summary>
         /// get the game Friendship Level from the exp amount.  Returns -1 if an error occurs
         /// </summary>
       	public static int GetFriendshipLevel( int fExp ) {
			if( s_FriendshipData == null ) {
				Init();
			}
			
			int FriendshipLevel = -1;
			// Keeps the level of the last matching row, so rows are assumed to be in ascending
			// reqExp order. With rows at 0, 500 and 1100 exp, 1100 gives the third row's level.
			foreach( FriendshipLvl FriendshipLvl in s_FriendshipData.fLvl ) {
				if( fExp >= FriendshipLvl.reqExp ) {
					FriendshipLevel = FriendshipLvl.level;
				}
			}
			// Stays -1 when the exp is below every row's reqExp or the table has no rows.
			return FriendshipLevel;
        }	
		
		public static int GetFriendshipExpNeeded( int fLvl ) {
			if( s_FriendshipData == null ) {
				Init();
			}
			
			foreach( FriendshipLvl FriendshipLvl in s_FriendshipData.fLvl ) {
				if( FriendshipLvl.level == fLvl ) {
					return FriendshipLvl.reqExp;					
				}
			}
			// An unknown level returns 0, which callers cannot tell apart from a level that needs
			// no exp.
			return 0;
	 	}
		
		/// <summary>
		/// Gets the combo chance for given friendship level
		/// </summary>
		/// <returns>The combo chance (0-1).</returns>
		/// <param name="fLvl">F level.</param>
      	public static float GetComboChance( int fLvl ) {
			if( s_FriendshipData == null ) {
				Init();
			}
			foreach( FriendshipLvl FriendshipLvl in s_FriendshipData.fLvl ) {
				if( FriendshipLvl.level == fLvl ) {
					// For example 35 becomes 0.35.
					return Mathf.Clamp( FriendshipLvl.comboChance/100, 0, 1 );					
				}
			}
			return 0f;
     	}		
	}
}
