using UnityEngine;

namespace Core
{
	public static class FXUtil
	{
		/// <summary>
		/// Scales an effect or model uniformly on top of its current scale.
		/// </summary>
		public static void Scale(GameObject target, float scale)
		{
			target.transform.localScale = target.transform.localScale * scale;
		}
	}
}
