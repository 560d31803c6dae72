using Newtonsoft.Json;
using UnityEngine;

namespace Core
{
	/// <summary>
	/// Reads the data tables shipped as text assets in bundles (bindata): plain JSON.
	/// </summary>
	public static class AssetBundleUtil
	{
		/// <summary>
		/// The asset's JSON as T; default(T) (logged) when it can't be read.
		/// </summary>
		public static T Deserialize<T>(TextAsset textAsset)
		{
			try
			{
				return JsonConvert.DeserializeObject<T>(textAsset.text);
			}
			catch (JsonException e)
			{
				Debug.LogError("AssetBundleUtil.Deserialize " + textAsset.name + ": " + e.Message);
				return default(T);
			}
		}
	}
}
