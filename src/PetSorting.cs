/// <summary>
/// Sorting for the pet list in pet UI.
/// </summary>
public class PetSorting {
    public class SortingMethod
    {
        private System.Comparison<Pet> m_Comparison;
        private string m_ButtonTextLocKey;

        public System.Comparison<Pet> comparison { get { return m_Comparison; } }
        public string localizedButtonText { get { return LocUtil.Localize(m_ButtonTextLocKey); } }

        public SortingMethod(System.Comparison<Pet> comparison, string buttonTextLocKey) {
            m_Comparison = comparison;
            m_ButtonTextLocKey = buttonTextLocKey;
        }
    }

    public static int CompareByLevel(Pet x, Pet y) {
        // Sort by level descending
        var levelComparison = y.level.CompareTo(x.level);
        if(levelComparison != 0) {
            return levelComparison;
        }
        // Fallback to rarity sorting
        return CompareByRarity(x, y);
    }

    public static int CompareByRarity(Pet x, Pet y) {
        // Sort by rarity descending
        var rarityX = GSCharacter.rarityNumberForName(x.rarity);
        var rarityY = GSCharacter.rarityNumberForName(y.rarity);
        // rarityNumberForName turns rarity names into numbers so higher rarity sorts first.
        var rarityComparison = rarityY.CompareTo(rarityX);
        if(rarityX != rarityY) {
            return rarityComparison;
        }
        // Fallback to level comparison
        var levelComparison = y.level.CompareTo(x.level);
        if(levelComparison != 0) {
            return levelComparison;
        }
        // Then by race id
        var raceComparison = x.race.CompareTo(y.race);
        if(raceComparison != 0) {
            return raceComparison;
        }
        // Then by newest pet
        return CompareByNewest(x, y);
    }

    public static int CompareByRace(Pet x, Pet y) {
        // Sort by race id
        var raceComparison = x.race.CompareTo(y.race);
        if(raceComparison != 0) {
            return raceComparison;
        }
        // Fallback to rarity
        return CompareByRarity(x, y);
    }

    public static int CompareByNewest(Pet x, Pet y) {
        // Sort by newest descending
        return y.petID.CompareTo(x.petID);
    }

    public static int CompareByEquipped(Pet x, Pet y) {
        // Sort by equipped first
        var xEquipped = x.equippedTo != null;
        var yEquipped = y.equippedTo != null;
        // -1 puts x first, so equipped pets lead the list.
        if(xEquipped && !yEquipped) {
            return -1;
        } else if(!xEquipped && yEquipped) {
            return 1;
        }
        // Fallback to rarity
        return CompareByRarity(x, y);
    }

    public static int CompareByActive(Pet x, Pet y) {
        // Sort by active first
        var xActive = x.active;
        var yActive = y.active;
        if(xActive && !yActive) {
            return -1;
        } else if(!xActive && yActive) {
            return 1;
        }
        // Fallback to rarity
        return CompareByRarity(x, y);
    }
}
