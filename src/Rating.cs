using UnityEngine;

/// <summary>
/// The store-rating ask: allowed until Rate records that the player was asked, then never again
/// on this device.
/// </summary>
public static class Rating
{
	private const string ASKED_KEY = "Rating_Asked";

	public static bool CanRate()
	{
		return PlayerPrefs.GetInt(ASKED_KEY, 0) == 0;
	}

	public static void Rate()
	{
		PlayerPrefs.SetInt(ASKED_KEY, 1);
	}
}
