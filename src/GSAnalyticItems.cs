/*
 * Static-data record carrying a single analyticKey string per entry.
 */
using UnityEngine;
using Core;

[System.Serializable]
public class GSAnalyticItems : GSStaticData<GSAnalyticItems>
{
	public string analyticKey;
}
