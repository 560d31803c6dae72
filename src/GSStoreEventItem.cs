/*
 * Holds per-item display data for one store event. It builds localized bonus text only when both a
 * text key and a non-negative bonus percent are set.
 */
using UnityEngine;
using I2.Loc;

[System.Serializable]
public class GSStoreEventItem : GSStaticData<GSStoreEventItem>
{
	public string storeEventID;
	public int storeItemID;
	public int visibleOverride;
	public string bonusText;
	public string bonusBgColor;
    public string timerBgColor;

    /// <summary>
    /// -1 marks these values as unset.
    /// </summary>
    public int quantitySlashed = -1;
	public int bonusPercent = -1;

    public string localizedBonusText
    {
        get
        {
            if (bonusText == null || bonusPercent < 0) return null;

            return LocUtil.Localize(bonusText,bonusPercent);
        }
    }
}
