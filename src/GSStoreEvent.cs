using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

#if UNITY_EDITOR
using UnityEditor;
#endif

[System.Serializable]
public class GSStoreEvent : GSEvent<GSStoreEvent>
{
	#region properties & fields
    #region static serialized
	[JsonConverter(typeof(StringEnumConverter))]
	public menu_Shop.StoreCategory storeCategory;
	public int storeItemID;
	public string shopButtonOverride; //the button to display on menu_Shop for the daily store

	public int daily;
    #endregion

	#region static not serialized
	[System.NonSerialized] 	private List<GSStoreEventItem> _items;
	#endregion
	#endregion

	#region static methods
	public static List<StoreEvent> GetSchedulablesForCurrentDate()
	{
		return GSSchedule.GetSchedulablesForCurrentDate<StoreEvent>();
	}

	public static List<StoreEvent> GetDailyStoreEvents()
	{
		return GetSchedulablesForCurrentDate().Where(x => x.daily > 0).ToList();
	}
    #endregion

    #region overrides
    protected override void OnClearStaticCache()
	{
		if (_items != null)
		{
			_items.Clear();
			_items = null;
		}
	}
    #endregion

    #region properties
	public List<GSStoreEventItem> items
	{
		get
		{
			if (_items == null)
			{
				_items = GSStaticData<GSStoreEventItem>.data.Values.Where(x => x.storeEventID == id).ToList();
			}

			return _items;
		}
	}
    #endregion
}
