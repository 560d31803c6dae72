using System.Globalization;
using UnityEngine;

namespace Core
{
	/// <summary>
	/// Math, transform and canvas helpers shared by the battle and menu code.
	/// </summary>
	public static class Util
	{
		public const float EPSILON = 0.0001f;
		public const float LOW_PRECISION_EPSILON = 0.001f;
		public const float SUPER_LOW_PRECISION_EPSILON = 0.01f;
		public const float LOWEST_PRECISION_EPSILON = 0.05f;
		public const float ASPECT_16_9 = 16f / 9f;

		public static bool Approximately(float a, float b)
		{
			return Mathf.Abs(a - b) < EPSILON;
		}

		public static bool ApproximatelyLowPrecision(float a, float b)
		{
			return Mathf.Abs(a - b) < LOW_PRECISION_EPSILON;
		}

		public static string FormatNumber(long number)
		{
			return number.ToString("#,0", CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Modulo that is never negative, for wrapping an index: (-1).Mod(5) is 4.
		/// </summary>
		public static int Mod(this int value, int modulus)
		{
			int result = value % modulus;
			return result < 0 ? result + modulus : result;
		}

		public static float Tan(float degrees)
		{
			return Mathf.Tan(degrees * Mathf.Deg2Rad);
		}

		public static float SqrDistance(Vector3 a, Vector3 b)
		{
			return (a - b).sqrMagnitude;
		}

		public static Vector2 Vector2Mul(Vector2 a, Vector2 b)
		{
			return new Vector2(a.x * b.x, a.y * b.y);
		}

		/// <summary>
		/// Lifts a ground-plane vector (x, z) into 3D with the given height.
		/// </summary>
		public static Vector3 Vector2To3(Vector2 v, float y)
		{
			return new Vector3(v.x, y, v.y);
		}

		public static Color NewColor(Color color, float alpha)
		{
			return new Color(color.r, color.g, color.b, alpha);
		}

		/// <summary>
		/// A quadratic arc from a to b whose control point lies at apex along the line (1 is b,
		/// beyond 1 is past b), lifted by height along normal. Swapping a and b with 1 - apex gives
		/// the same arc.
		/// </summary>
		public static Vector3 LerpArc3(Vector3 a, Vector3 b, Vector3 normal, float height, float apex, float t)
		{
			Vector3 control = Vector3.LerpUnclamped(a, b, apex) + normal * height;
			float u = 1f - t;
			return u * u * a + 2f * u * t * control + t * t * b;
		}

		public static void SetLayer(GameObject go, string layerName, bool recursive = false)
		{
			SetLayer(go, LayerMask.NameToLayer(layerName), recursive);
		}

		public static void SetLayer(GameObject go, int layer, bool recursive = false)
		{
			go.layer = layer;
			if (recursive)
			{
				foreach (Transform child in go.transform)
				{
					SetLayer(child.gameObject, layer, true);
				}
			}
		}

		/// <summary>
		/// Depth-first search of the children (not the root) for the first transform with the name.
		/// </summary>
		public static Transform FindInTransformChildren(Transform root, string name)
		{
			foreach (Transform child in root)
			{
				if (child.name == name)
				{
					return child;
				}
				Transform found = FindInTransformChildren(child, name);
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}

		/// <summary>
		/// The T nearest the root among the transform and its parents.
		/// </summary>
		public static T GetComponentInHighestParent<T>(Transform transform) where T : Component
		{
			T highest = null;
			for (Transform t = transform; t != null; t = t.parent)
			{
				T component = t.GetComponent<T>();
				if (component != null)
				{
					highest = component;
				}
			}
			return highest;
		}

		/// <summary>
		/// Screen pixels per canvas unit for the canvas holding the transform.
		/// </summary>
		public static float GetCanvasScale(this RectTransform rectTransform)
		{
			Canvas canvas = GetComponentInHighestParent<Canvas>(rectTransform);
			return canvas != null ? canvas.scaleFactor : 1f;
		}

		public static Rect ScreenRectForRectTransform(this RectTransform rectTransform, Canvas canvas = null)
		{
			Vector3[] corners = new Vector3[4];
			rectTransform.GetWorldCorners(corners);
			Camera camera = canvas != null ? canvas.GetWorldCamera() : null;
			Vector2 min = RectTransformUtility.WorldToScreenPoint(camera, corners[0]);
			Vector2 max = RectTransformUtility.WorldToScreenPoint(camera, corners[2]);
			return new Rect(min, max - min);
		}

		/// <summary>
		/// The world position on the canvas that covers the world point as Camera.main sees it,
		/// pushed depthOffset toward the canvas camera.
		/// </summary>
		public static Vector3 ProjectOntoCanvas(Vector3 worldPoint, Canvas canvas, float depthOffset = 0f)
		{
			Vector3 screenPoint = Camera.main.WorldToScreenPoint(worldPoint);
			Camera camera = canvas != null ? canvas.GetWorldCamera() : null;
			if (camera == null)
			{
				return new Vector3(screenPoint.x, screenPoint.y, 0f);
			}
			return camera.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, canvas.planeDistance - depthOffset));
		}

		/// <summary>
		/// Sizes a world-space canvas to fill the camera's view at its distance: by width, by
		/// height, or both (stretching).
		/// </summary>
		public static void ScaleWorldCanvasToViewport(Canvas canvas, Camera camera, bool matchWidth, bool matchHeight)
		{
			RectTransform rect = canvas.transform as RectTransform;
			float distance = Vector3.Dot(rect.position - camera.transform.position, camera.transform.forward);
			float height = 2f * Tan(0.5f * camera.fieldOfView) * distance;
			float scaleX = height * camera.aspect / rect.rect.width;
			float scaleY = height / rect.rect.height;
			if (!matchHeight)
			{
				scaleY = scaleX;
			}
			else if (!matchWidth)
			{
				scaleX = scaleY;
			}
			rect.localScale = new Vector3(scaleX, scaleY, 1f);
		}
	}
}
