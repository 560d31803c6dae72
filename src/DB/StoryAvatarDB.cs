/// <summary>
/// Story avatars; the story screens read them through GSDialogue, so nothing is kept here to reset.
/// </summary>
namespace DB {
    public class StoryAvatarDB {
        public static void Reset() {
        }
    }
}
