namespace AssetBundles
{
	/// <summary>
	/// An asset load from a bundle, in flight until IsDone; Core.BundleAssetHandle is the game's kind.
	/// </summary>
	public abstract class AssetBundleLoadAssetOperation
	{
		public abstract bool IsDone();
	}
}
