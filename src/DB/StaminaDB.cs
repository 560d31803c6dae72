/// <summary>
/// Stamina: the caps come from the player's level (AccountLevelDB); nothing is kept here to reset.
/// </summary>
namespace DB {
    public class StaminaDB {
        public static void Reset() {
        }
    }
}
