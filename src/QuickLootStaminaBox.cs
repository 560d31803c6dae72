using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Stamina helper for the quick loot UI.
/// </summary>
public class QuickLootStaminaBox : MonoBehaviour {

	/// <summary>
	/// Text for the full stamina capacity.
	/// </summary>
    [SerializeField] private Text txtStam;

	/// <summary>
	/// Text for the time remaining until more stamina.
	/// </summary>
    [SerializeField] private Text txtStamTimer;

    float staminaAvailable;
    float staminaCapacity;

    private float previousAvailable = 0;
    private float previousCapacity = 0;
    private float previousSeconds = 0;

    void Update() {
        // Read the current stamina while a user is logged in
        if(BlitzHelper.currentUser != null) {
            staminaAvailable = Singleton<QuickLootStaminaManager>.Instance.GetQuickLootStamina();
            staminaCapacity = Singleton<QuickLootStaminaManager>.Instance.GetQuickLootStaminaMax();
        }

        // Stamina is floored, so 4.9 of 10 shows as "4/10".
        float roundedAvailable = Mathf.Floor(staminaAvailable);
        float roundedCapacity = Mathf.Floor(staminaCapacity);
        // The text is only rebuilt when a floored value changes, to avoid allocating a string
        // every frame.
        if(previousAvailable != roundedAvailable || previousCapacity != roundedCapacity) {
            previousAvailable = roundedAvailable;
            previousCapacity = roundedCapacity;
            txtStam.text = roundedAvailable + "/" + roundedCapacity;

        }

        // While below max, show how close we are to the next point
        txtStamTimer.gameObject.SetActive(roundedAvailable < roundedCapacity);
        if(txtStamTimer.gameObject.activeSelf) {
            var remainder = Mathf.CeilToInt(Singleton<QuickLootStaminaManager>.Instance.GetSecondsUntilQuickLootStamIncrease());
            if(previousSeconds != remainder) {
                previousSeconds = remainder;
                // Hours are dropped, so 3725 seconds shows as "2:05".
                int minutes = (remainder % 3600) / 60;
                int seconds = remainder % 60;
                txtStamTimer.text = string.Format("{0:0}:{1:00}", minutes, seconds);
            }
        }
    }
}
