using UnityEngine;

/// <summary>
/// A test scene's setting: the map prefab to load and the asset bundle that holds it.
/// </summary>
[System.Serializable]
public class TestEnvironment
{
	public string m_MapBundlePath = string.Empty;
	public string m_MapPrefabName = string.Empty;

	/// <summary>The prefab (not an instance) from the bundle file at bundlePath; null, logged, when missing.</summary>
	public static GameObject LoadPrefab(string bundlePath, string prefabName)
	{
		AssetBundle bundle = AssetBundle.LoadFromFile(bundlePath);
		GameObject prefab = bundle != null ? bundle.LoadAsset<GameObject>(prefabName) : null;
		if (prefab == null)
		{
			Debug.LogError("TestEnvironment.LoadPrefab: No prefab \"" + prefabName + "\" in bundle \"" + bundlePath + "\".");
		}
		return prefab;
	}
}
