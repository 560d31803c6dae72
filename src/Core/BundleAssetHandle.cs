using UnityEngine;

namespace Core
{
	/// <summary>
	/// An asset asked of a bundle that may still be loading: done once its bundle is, then the asset
	/// is read from it on first GetAsset. A handle for an asset no bundle holds is done at once, with
	/// no asset.
	/// </summary>
	public class BundleAssetHandle<T> : AssetBundles.AssetBundleLoadAssetOperation where T : Object
	{
		readonly ABM m_ABM;
		readonly string m_Bundle;
		readonly string m_AssetName;
		T m_Asset;
		bool m_Unloaded;

		public BundleAssetHandle(ABM abm, string bundle, string assetName)
		{
			m_ABM = abm;
			m_Bundle = bundle;
			m_AssetName = assetName;
		}

		public override bool IsDone()
		{
			return m_ABM == null || m_Unloaded || m_ABM.IsBundleLoadDone(m_Bundle);
		}

		public T GetAsset()
		{
			if (m_Asset == null && !m_Unloaded && m_ABM != null && IsDone())
			{
				m_Asset = m_ABM.LoadAsset<T>(m_Bundle, m_AssetName);
			}
			return m_Asset;
		}

		/// <summary>
		/// Lets the asset go; the handle gives nothing after this.
		/// </summary>
		public void Unload()
		{
			m_Unloaded = true;
			m_Asset = null;
		}
	}
}
