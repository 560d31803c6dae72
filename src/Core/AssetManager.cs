using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Core
{
	/// <summary>
	/// The local bundle store: a folder of bundle folders (bundleRoot, a setting the host or a test may
	/// point elsewhere), and the bundles open from it, each opened once however many managers ask.
	/// </summary>
	public static class AssetManager
	{
		public static string bundleRoot = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data");

		static readonly Dictionary<string, AssetBundle> s_Open = new Dictionary<string, AssetBundle>();

		public static bool Exists(string bundle)
		{
			return Directory.Exists(Path.Combine(bundleRoot, bundle));
		}

		public static long SizeOf(string bundle)
		{
			long size = 0;
			if (Exists(bundle))
			{
				foreach (string file in Directory.GetFiles(Path.Combine(bundleRoot, bundle), "*", SearchOption.AllDirectories))
				{
					size += new FileInfo(file).Length;
				}
			}
			return size;
		}

		/// <summary>
		/// The open bundle, opening it first; null when the store has no such bundle.
		/// </summary>
		public static AssetBundle Open(string bundle)
		{
			AssetBundle ab;
			if (!s_Open.TryGetValue(bundle, out ab) || ab == null)
			{
				ab = AssetBundle.LoadFromFile(Path.Combine(bundleRoot, bundle));
				if (ab == null)
				{
					Debug.LogWarning("AssetManager: no bundle \"" + bundle + "\" in " + bundleRoot);
					return null;
				}
				s_Open[bundle] = ab;
			}
			return ab;
		}

		public static bool IsOpen(string bundle)
		{
			return s_Open.ContainsKey(bundle);
		}

		public static void Close(string bundle)
		{
			AssetBundle ab;
			if (s_Open.TryGetValue(bundle, out ab))
			{
				s_Open.Remove(bundle);
				ab.Unload(false);
			}
		}
	}
}
