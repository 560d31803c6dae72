/*
 * Tracks quick-loot stamina, the resource UserHasResources checks for kitsune, as a stored amount
 * plus the DB timestamp it was set at. The current value is derived by linear regeneration at the
 * configured per-second rate, capped at the account level's maximum. UpdateQuickLootStamina
 * replaces both values and raises OnQuickLootStaminaUpdate, and the timing helpers build on
 * GetQuickLootStamina.
 */
using UnityEngine;
using System.Linq;

public class QuickLootStaminaManager : Singleton<QuickLootStaminaManager>
{
    public delegate void quickLootStaminaUpdated(float before, float after, string source);

    private float quickLootStamina;
    private long quickLootStaminaTimestamp;
    private bool errorShown = false;

    /// <summary>
    /// The event is skipped while the stored timestamp is still 0, as on the first update. The
    /// "before" value is the regenerated amount just before replacement.
    /// </summary>
    public void UpdateQuickLootStamina(float quickLootStamina, long quickLootStaminaTimestamp, string source)
    {
        if (this.quickLootStaminaTimestamp != 0 && OnQuickLootStaminaUpdate != null)
        {
            OnQuickLootStaminaUpdate.Invoke(GetQuickLootStamina(), quickLootStamina, source);
        }

        this.quickLootStamina = quickLootStamina;
        this.quickLootStaminaTimestamp = quickLootStaminaTimestamp;
    }

    public float GetQuickLootStamina()
    {
        // An amount already above the maximum is returned as stored and does not regenerate.
        if (quickLootStamina > GetQuickLootStaminaMax())
        {
            return quickLootStamina;
        }

        long timeSinceLastUpdate = DBTimeHelper.GetCurrentDBTimestamp() - quickLootStaminaTimestamp;
        // Time before the stored timestamp counts as no elapsed time. The error is logged once per
        // instance, and only when the gap exceeds 10 seconds.
        if (timeSinceLastUpdate < 0)
        {
            if (timeSinceLastUpdate < -10 && !errorShown)
            {
                Debug.LogError("Current DB timestamp thinks it's before the latest quickLootStamina timestamp.  This should not be able to happen." +
                    "\nCurrent DB timestamp: " + DBTimeHelper.GetCurrentDBTimestamp() + "  quickLootStamina timestamp: " + quickLootStaminaTimestamp + "\nignoring negative seconds.");
                errorShown = true;
            }
            timeSinceLastUpdate = 0;
        }
        // Example: a stored 5 with 120 seconds elapsed at 0.05 per second gives 11, which a
        // maximum of 10 caps to 10.
        float amount = quickLootStamina + timeSinceLastUpdate * GSProperties.ByIdAsFloat("quick loot stamina regeneration per second");
        return Mathf.Min(amount, GetQuickLootStaminaMax());
    }

    public int GetQuickLootStaminaMax()
    {
        // Uses account level 1 when there is no current user.
        int accountLevel = BlitzHelper.currentUser != null ? BlitzHelper.currentUser.GetLevel() : 1;
        return DB.AccountLevelDB.GetAccountLevelData(accountLevel).maxStamQuickLoot;
    }

    public float GetSecondsUntilFullQuickLootStam()
    {
        float diffStamina = GetQuickLootStaminaMax() - GetQuickLootStamina();
        return diffStamina / GSProperties.ByIdAsFloat("quick loot stamina regeneration per second");
    }

    public float GetSecondsUntilQuickLootStamIncrease()
    {
        float rate = GSProperties.ByIdAsFloat("quick loot stamina regeneration per second");
        // A zero rate gives float.MaxValue seconds per unit instead of dividing by zero.
        float timePerStam = rate == 0 ? float.MaxValue : 1f / rate;
        float quickLootStamina = GetQuickLootStamina();
        // Example: at 0.01 per second a unit takes 100 seconds; with 4.3 stamina, 0.3 of the unit
        // is done, leaving 70 seconds.
        float staminaThisUnit = quickLootStamina - Mathf.Floor(quickLootStamina);
        return timePerStam - timePerStam * staminaThisUnit;
    }

    public static event QuickLootStaminaManager.quickLootStaminaUpdated OnQuickLootStaminaUpdate;
}
