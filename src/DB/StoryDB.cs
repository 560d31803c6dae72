using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The stories (cut scenes and tutorial talks) from the "StoryDB" table of bindata (keyed by id).
/// A story is seen once the player holds its hideKey; a tutorial story is found by its name.
/// </summary>
namespace DB {
    public class StoryDB {
        public enum storyType {
            battle,
            tutorial,
            villageWorldMap,
            village,
            invasion
        }

        [Serializable]
        public class StoryLine {
            public string speaker;
            public string avatar;
            public string text;
            public bool right;

            public string localizedSpeaker { get { return LocUtil.Localize(speaker); } }
            public string localizedText { get { return LocUtil.Localize(text); } }
        }

        /// <summary>
        /// A story; a battle's plays at the start (position 0) or end (1) of a wave, wave -1 being the battle start.
        /// </summary>
        [Serializable]
        public class BattleStory {
            public int ID;
            public storyType type;
            public string name;
            public int battleID;
            public int wave;
            public int position;
            public int needKey;
            public int hideKey;
            public List<StoryLine> lines = new List<StoryLine>();
        }

        private static Dictionary<int, BattleStory> s_Stories;

        public static void Reset() {
            s_Stories = null;
        }

        public static void Init() {
            TextAsset folderFile = DBFileHelper.TestLoadFromAB("StoryDB");
            s_Stories = new ObjectSerializer<Dictionary<int, BattleStory>>().GetSerializedObjectFromTextAsset(folderFile);
        }

        private static IEnumerable<BattleStory> stories {
            get {
                if (s_Stories == null) Init();
                return s_Stories.Values;
            }
        }

        public static BattleStory ByID(int id) {
            if (s_Stories == null) Init();
            BattleStory story;
            return s_Stories.TryGetValue(id, out story) ? story : null;
        }

        public static BattleStory GetStoryEntry(int battleID, int wave, int position) {
            return stories.FirstOrDefault(x => x.type == storyType.battle && x.battleID == battleID && x.wave == wave && x.position == position);
        }

        public static bool BattleWaveHasPreCutscene(int battleID, int wave, int position) {
            return GetStoryEntry(battleID, wave, position) != null;
        }

        /// <summary>
        /// An event's story (by id) for a wave.
        /// </summary>
        public static BattleStory GetEventStoryEntry(string storyID, int wave, int position) {
            int id;
            BattleStory story = int.TryParse(storyID, out id) ? ByID(id) : null;
            return story != null && (story.wave == wave || story.wave == 0) && story.position == position ? story : null;
        }

        private static bool HasKey(int key) {
            return key > 0 && BlitzHelper.currentUser != null && BlitzHelper.currentUser.HasKey(key);
        }

        private static void MarkSeen(BattleStory story) {
            if (story.hideKey > 0) ServerManager.Instance.SendMSG_addKey(story.hideKey);
        }

        /// <summary>
        /// The first unseen story of this village type that the player has unlocked, marked seen.
        /// </summary>
        public static BattleStory CheckForVillageStory(storyType type) {
            BattleStory story = stories.FirstOrDefault(x => x.type == type && !HasKey(x.hideKey) && (x.needKey <= 0 || HasKey(x.needKey)));
            if (story != null) MarkSeen(story);
            return story;
        }

        /// <summary>
        /// Plays the named tutorial story unless seen, then calls onDone (at once when not played).
        /// </summary>
        public static bool DoTutorialStoryIfNotDone(string name, Action onDone = null) {
            BattleStory story = stories.FirstOrDefault(x => x.type == storyType.tutorial && x.name == name);
            if (story == null || HasKey(story.hideKey)) {
                if (onDone != null) onDone();
                return false;
            }
            MarkSeen(story);
            PopupManager.Instance().NewStoryPopup(story, () => { if (onDone != null) onDone(); }, true);
            return true;
        }
    }
}
