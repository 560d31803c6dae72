/*
 * Loads a map prefab from an asset bundle file under the project's data folder when the scene
 * starts, then spawns a copy at this object's position and rotation. A missing file logs an error
 * and nothing is spawned.
 */
using UnityEngine;
using System;
using System.IO;

// AssetBundle.LoadAsset(パス名)で参照出来る様になる

public class LoadMapFromBundle : MonoBehaviour
{
	public string m_MapBundlePath = string.Empty;
	public string m_MapPrefabName = string.Empty;

	private GameObject LoadPrefab(string bundlePath, string prefabName)
	{
        String dataPath = Application.dataPath + "/" + bundlePath;
        if ( !File.Exists(dataPath) )
        {
            Debug.LogError(GetType().Name + ".Start: Could not find asset bundle at path " + dataPath + ".");
            return null;
        }

        var bundle = new WWW("file://" + dataPath);
		var assetBundle = bundle.assetBundle;
		return assetBundle.LoadAsset<GameObject>(prefabName);
	}

	private void Start()
	{
		GameObject mapGO = LoadPrefab(m_MapBundlePath, m_MapPrefabName);
		if (mapGO == null)
		{
			return;
		}

		// Disabling RailManager on the loaded prefab itself means the spawned copy starts with it
		// disabled too.
		mapGO.gameObject.GetComponent<RailManager>().enabled = false;
		// The map is placed at this object's own position and rotation.
		Instantiate(mapGO, transform.position, transform.rotation);
	}
}
