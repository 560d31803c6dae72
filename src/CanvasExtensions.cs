using UnityEngine;

/// <summary>
/// The camera a canvas is drawn through: none for an overlay canvas, else its world camera.
/// </summary>
public static class CanvasExtensions
{
	public static Camera GetWorldCamera(this Canvas canvas)
	{
		return canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : canvas.worldCamera;
	}
}
