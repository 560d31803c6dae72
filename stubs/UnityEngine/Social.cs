// Stand-in for the Unity engine (Social): there is no game platform account here, so sign-in fails and reports are refused.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
    public static class Social
    {
        class LocalUser : ILocalUser
        {
            public string userName { get { return ""; } }
            public string id { get { return ""; } }
            public bool isFriend { get { return false; } }
            public bool authenticated { get { return false; } }
            /// <summary>
            /// Unlike Unity, which hands sign-in to the active social platform, the callback here
            /// always gets false at once.
            /// </summary>
            public void Authenticate(Action<bool> callback) { callback(false); }
        }

        static readonly LocalUser user = new LocalUser();
        public static ILocalUser localUser { get { return user; } }
        public static void LoadAchievements(Action<IAchievement[]> callback) { callback(new IAchievement[0]); }
        public static void ReportProgress(string achievementID, double progress, Action<bool> callback) { callback(false); }
        public static void ReportScore(long score, string board, Action<bool> callback) { callback(false); }
        public static void ShowAchievementsUI() { }
    }
}
