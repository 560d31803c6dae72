using UnityEngine;

namespace Core
{
	/// <summary>
	/// One bundle's state in an ABM: downloaded into the store or not, required, queued, asked to load,
	/// persistent across ABMs.Clear, and the open bundle once loaded.
	/// </summary>
	public class BundleInfo
	{
		public readonly string name;
		public readonly long size;
		public bool downloaded;
		public bool missing;
		public bool required;
		public bool persistent;
		public bool loadRequested;
		public bool tracked;
		public AssetBundle bundle;

		public BundleInfo(string name)
		{
			this.name = name;
			size = AssetManager.SizeOf(name);
		}

		/// <summary>
		/// A requested load is done once the bundle is open or known to be missing.
		/// </summary>
		public bool IsLoadDone()
		{
			return bundle != null || missing;
		}
	}
}
