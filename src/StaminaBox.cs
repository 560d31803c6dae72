/*
 * Shows the player's stamina as whole current over maximum. While it is below maximum, it also
 * shows a minutes:seconds countdown to the next point, polled from the stamina manager every
 * frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class StaminaBox : MonoBehaviour
{

    [SerializeField]
    private Text txtStam;

    [SerializeField]
    private Text txtStamTimer;


    float staminaAvailable;
    float staminaCapacity;

    float previousAvailable = 0;
    float previousSeconds = 0;
    float previousCapacity = 0;
    void Update()
    {
        // Without a current user, the last values read are shown again.
        if (BlitzHelper.currentUser != null)
        {
            staminaAvailable = Singleton<StaminaManager>.Instance.GetStamina();
            staminaCapacity = Singleton<StaminaManager>.Instance.GetStaminaMax();

        }

        float availableFloorValue = Mathf.Floor(staminaAvailable);
        float capacityFloorValue = Mathf.Floor(staminaCapacity);


        // Texts are rewritten only when the floored values change; stamina 4.7 of 10 shows "4/10"
        // until it reaches 5.
        if (previousAvailable != availableFloorValue || previousCapacity != capacityFloorValue)
        {
            previousAvailable = availableFloorValue;
            previousCapacity = capacityFloorValue;
            txtStam.text = availableFloorValue + "/" + capacityFloorValue;
        }

        txtStamTimer.gameObject.SetActive(availableFloorValue < capacityFloorValue);
        if (txtStamTimer.gameObject.activeSelf)
        {
            int secondsToIncrease = Mathf.CeilToInt(Singleton<StaminaManager>.Instance.GetSecondsUntilStamIncrease());
            if (previousSeconds != secondsToIncrease)
            {
                previousSeconds = secondsToIncrease;
                // Hours are dropped, so 3725 seconds shows "2:05".
                int minutes = (secondsToIncrease % 3600) / 60;
                int seconds = secondsToIncrease % 60;
                txtStamTimer.text = string.Format("{0:0}:{1:00}", minutes, seconds);
            }
        }



    }
}
