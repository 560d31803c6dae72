using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using I2.Loc;
using System.Security.Cryptography;
using LitJson;
using AOT;

#if UNITY_EDITOR
using UnityEditor;
#endif

[Serializable]
public class GSStoreItems : GSStaticData<GSStoreItems>
{
    #region static
    #region static fields
    static Dictionary<int, GSStoreItems> byIAPId = new Dictionary<int, GSStoreItems>();
    static Dictionary<int, List<GSStoreItems>> byTabId = new Dictionary<int, List<GSStoreItems>>();
    #endregion
    #region static methods
    protected override void OnClearStaticCache()
    {
        byIAPId.Clear();
        byTabId.Clear();
    }

    public static GSStoreItems ByIAPId(int IAPId)
    {
        if (data != null)
        {
            if (byIAPId.Count <= 0)
            {
                foreach (GSStoreItems item in data.Values)
                {
                    if (!byIAPId.ContainsKey(item.IAPID))
                    {
                        byIAPId.Add(item.IAPID, item);
                    }
                }
            }

            if (byIAPId.ContainsKey(IAPId))
            {
                return byIAPId[IAPId];
            }
            else
            {
                Debug.LogError("store Item IAP id " + IAPId + " was not found!");
            }
        }

        return null;
    }

	public static List<GSStoreItems> ByTabId(int tabId)
	{
		if (data != null)
		{
			if (byTabId.Count <= 0)
			{
				foreach (GSStoreItems item in data.Values)
				{
					if (byTabId.ContainsKey(item.tabID))
					{
						byTabId[item.tabID].Add(item);
					}
					else
					{
						byTabId.Add(item.tabID, new List<GSStoreItems>());
						byTabId[item.tabID].Add(item);
					}
				}
			}

			if (byTabId.ContainsKey(tabId))
			{
				return byTabId[tabId];
			}
		}

		return null;
	}
    #endregion
    #endregion

    #region fields
    public string name;
	public string displayName;
	public int craftingID;
    public int tabID;
    public int order;

    public string image;
    public string frontImage;
    public string desc;
    public int descQuantity;
    public string bgColor = Core.Str.EMPTY;
    public string previewBGColor = Core.Str.EMPTY;

    public int reqKey; //this key is required to visit the shop item
    public int hideKey;
    public int limit;
    public string bannerTxt;
    public int visible;
	public int IAPID;

	public int hideStoreItemID;
    public bool useTextDescriptionPopup;
    public bool villagePopupAllowed;
    public int villagePopupReqKey;

	#region store event logic
	[System.NonSerialized] 	private bool _isStoreEventItem;
	[System.NonSerialized] 	private bool _isStoreEventItemInitialized;
	[System.NonSerialized] 	private StoreEvent _storeEvent;
	[System.NonSerialized] 	private GSStoreEventItem _storeEventItem;
	#endregion
	#endregion

    #region properties
    public int ID
	{
		get { return int.Parse(id); }
	}

    public string localizedDisplayName
    {
        get { return LocUtil.Localize(displayName); }
    }

    public string localizedBannerText
    {
        get{ return LocUtil.Localize(bannerTxt); }
    }

    public string localizedDescription
    {
        get{ return LocUtil.Localize(desc); }
    }

	public bool isStoreEventItem
	{
		get
		{
			if (!_isStoreEventItemInitialized)
			{
				_isStoreEventItemInitialized = true;

				var events = GSSchedule.GetSchedulablesForCurrentDate<StoreEvent>().Where(x => x.schedule.state == ScheduleState.MainPhase);
				if (events == null) return false;

				foreach (var currentEvent in events)
				{
					if (currentEvent.items == null)
					{
						continue;
					}

					foreach (var item in currentEvent.items)
					{
						if (item.storeItemID == ID)
						{
							_isStoreEventItem = true;
							_storeEvent = currentEvent;
							_storeEventItem = item;
							break;
						}
					}
				}
			}


			return _isStoreEventItem;
		}
	}

	[Newtonsoft.Json.JsonIgnore]
	public StoreEvent storeEvent
	{
		get { return isStoreEventItem ? _storeEvent : null; }
	}

	[Newtonsoft.Json.JsonIgnore]
	public GSStoreEventItem storeEventItem
	{
		get { return isStoreEventItem ? _storeEventItem : null; }
	}

	public bool isVisible
	{
		get
		{
			if (isStoreEventItem)
			{
				if (storeEvent.daily > 0)
				{
					return BlitzHelper.currentUser.IsStoreEventItemAvailable(_storeEvent, _storeEventItem);
				}
				else
				{
					return _storeEventItem.visibleOverride > 0;
				}
			}

			return visible != 0;
		}
	}
    #endregion

    public float GetTimeLeft()
    {
		if (storeEvent != null)
		{
			return (float)storeEvent.schedule.timeRemaining.TotalSeconds;
		}

        return -1;
    }

	public void GetIAPData(out GSIAPDataIOS iosIAP, out GSIAPDataAndroid droidIAP)
    {
		iosIAP = null;
		droidIAP = null;

		if (IAPID == 0)
		{
			return;
		}

		if (Application.platform == RuntimePlatform.Android)
		{
			droidIAP = DB.StoreDB.GetAndroidIAP(IAPID);
			Debug.Assert(droidIAP != null, Core.Str.Build("GSStoreItems.GetIAPData() ", name, " could not find Android IAP ", IAPID.ToString()));

			if (droidIAP != null && Core.Str.IsEmpty(droidIAP.productID))
			{
				Debug.LogError(Core.Str.Build("GSStoreItems.GetIAPData() ", name, " Android IAP ", IAPID.ToString(), " has not product ID"));
				droidIAP = null;
			}
		}
		else
		{
			iosIAP = DB.StoreDB.GetIOSIAP(IAPID);
			Debug.Assert(iosIAP != null, Core.Str.Build("GSStoreItems.GetIAPData() ", name, " could not find iOS IAP ", IAPID.ToString()));

			if (iosIAP != null && Core.Str.IsEmpty(iosIAP.productID))
			{
				Debug.LogError(Core.Str.Build("GSStoreItems.GetIAPData() ", name, " iOS IAP ", IAPID.ToString(), " has not product ID"));
				iosIAP = null;
			}
		}
	}

	private void CacheBust()
	{
		_isStoreEventItemInitialized = false;
		_isStoreEventItem = false;
		_storeEvent = null;
		_storeEventItem = null;
	}

	#region event handlers
	[RuntimeInitializeOnLoadMethod]
	private static void InitializeOnLoad()
	{
		ScheduleManager.Instance.OnEventsStarted += OnEventsStarted;
		ScheduleManager.Instance.OnEventsEnded += OnEventsEnded;
	}

	private static void OnEventsStarted(ISchedulable[] schedulables)
	{
		OnEventsUpdated();
	}

	private static void OnEventsEnded(ISchedulable[] schedulables)
	{
		OnEventsUpdated();
	}

	private static void OnEventsUpdated()
	{
		if (data == null)
		{
			return;
		}
		
		foreach (var item in data)
		{
			item.Value.CacheBust();
		}
	}
	#endregion
}
