using UnityEngine;


/// <summary>
/// Handles calculating the quality level for the device.
/// </summary>
[System.Serializable]
public class GSQuality : GSStaticData<GSQuality>
{
	/// <summary>
	/// Serialized values for the quality table.
	/// </summary>
	public string gpuName = string.Empty;
	public string modelName = string.Empty;
	public string quality = string.Empty;

	static readonly string HIGH_QUALITY = "High";
	/// <summary>
	/// Value used for device quality if/when set.
	/// </summary>
	public static int s_ForcedQuality = -1;

	// Functions
	public static int GetDeviceQuality(out string log)
	{
		// A forced level of 0 or higher overrides the table lookup; -1 means no override.
		if (s_ForcedQuality >= 0)
		{
			log = "Quality level forced.";
			return s_ForcedQuality;
		}

		string deviceModel	= SystemInfo.deviceModel;
		string gpuModel		= SystemInfo.graphicsDeviceName;

		foreach (GSQuality item in GSStaticData<GSQuality>.data.Values)
		{
			// Entries with empty names are ignored. The first entry whose model or GPU matches
			// wins, so the table's iteration order decides when several entries match.
			bool paramMatch =
				(!Core.Str.IsEmpty(item.modelName) && Core.Str.Equals(item.modelName, deviceModel)) ||
				(!Core.Str.IsEmpty(item.gpuName) && Core.Str.Equals(item.gpuName, gpuModel));

			if (paramMatch)
			{
				log = "Quality level found (ID: \"" + item.id + "\" GPU: \"" + item.gpuName + "\" Model: \"" + item.modelName + "\" + Quality: \"" + item.quality + "\").";
				// Only a quality of High maps to 1; any other matched value gives 0, the same as
				// the default.
				return Core.Str.Equals(item.quality, HIGH_QUALITY) ? 1 : 0;
			}
		}

		log = "Quality level set to default.";
		return 0;
	}
}
