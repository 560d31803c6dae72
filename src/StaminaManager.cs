/*
 * Tracks PVE stamina as a stored amount plus the DB timestamp it was set at, regenerated linearly
 * at the "stamina regeneration per second" property. The value is capped at the account level's
 * maxStamPVE. UpdateStamina raises OnStaminaUpdate and replaces both values, and the other methods
 * derive from GetStamina.
 */
using UnityEngine;
using System.Linq;

public class StaminaManager : Singleton<StaminaManager>
{
    public delegate void staminaUpdated(float before, float after, string source);

    private float stamina;
    private long staminaTimestamp;
    private bool errorShown = false;

    public void UpdateStamina(float stamina, long staminaTimestamp, string source)
    {
        // The regenerated value is read before the stored fields change. The event is skipped
        // while the timestamp is still 0, as on the first update.
        float beforeStam = GetStamina();
        if (this.staminaTimestamp != 0 && OnStaminaUpdate != null)
        {
            OnStaminaUpdate.Invoke(beforeStam, stamina, source);
        }
        
        this.stamina = stamina;
        this.staminaTimestamp = staminaTimestamp;
    }

    public float GetStamina()
    {
        // Stamina above the maximum is returned unchanged, without regeneration.
        if (stamina > GetStaminaMax())
        {
            return stamina;
        }

        long timeSinceLastUpdate = DBTimeHelper.GetCurrentDBTimestamp() - staminaTimestamp;
        // Negative elapsed time is clamped to 0. The error logs once per instance, and only for
        // gaps over 10 seconds.
        if (timeSinceLastUpdate < 0)
        {
            if (timeSinceLastUpdate < -10 && !errorShown)
            {
                Debug.LogError("Current DB timestamp thinks it's before the latest stamina timestamp.  This should not be able to happen." +
                    "\nCurrent DB timestamp: " + DBTimeHelper.GetCurrentDBTimestamp() + "  stamina timestamp: " + staminaTimestamp + "\nignoring negative seconds.");
                errorShown = true;
            }
            timeSinceLastUpdate = 0;
        }

        float amount = stamina + timeSinceLastUpdate * GSProperties.ByIdAsFloat("stamina regeneration per second");
        return Mathf.Min(amount, GetStaminaMax());
    }

    public int GetStaminaMax()
    {
        int accountLevel = BlitzHelper.currentUser != null ? BlitzHelper.currentUser.GetLevel() : 1;
        return DB.AccountLevelDB.GetAccountLevelData(accountLevel).maxStamPVE;
    }

    public float GetSecondsUntilFullStam()
    {
        // When stamina is above the maximum this difference is negative, and so is the result.
        float diffStamina = GetStaminaMax() - GetStamina();
        return diffStamina / GSProperties.ByIdAsFloat("stamina regeneration per second");
    }

    public float GetSecondsUntilStamIncrease()
    {
        // Example: at 0.5 per second a unit takes 2 seconds; with 7.25 stamina, 0.25 of the unit
        // is done, leaving 1.5 seconds.
        float timePerStam = 1f / GSProperties.ByIdAsFloat("stamina regeneration per second");
        float stamina = GetStamina();
        float staminaThisUnit = stamina - Mathf.Floor(stamina);
        return timePerStam - timePerStam * staminaThisUnit;
    }

    public static event StaminaManager.staminaUpdated OnStaminaUpdate;
}
