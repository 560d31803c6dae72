// Stand-in for the Unity engine (Camera, Canvas, CanvasGroup, CanvasRenderer): state and the screen/world mapping, nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    public class Camera : Behaviour
    {
        public static Camera main
        {
            get
            {
                foreach (Object o in Engine.FindAll(typeof(Camera)))
                    if (((Camera)o).enabled && ((Camera)o).CompareTag("MainCamera")) return (Camera)o;
                return null;
            }
        }
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public RenderTexture targetTexture { get; set; }
        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
        /// <summary>
        /// This is always scaled by the screen size, even with a targetTexture set, where Unity
        /// uses the texture's size.
        /// </summary>
        public Rect pixelRect { get { Rect r = rect; return new Rect(r.x * Screen.width, r.y * Screen.height, r.width * Screen.width, r.height * Screen.height); } }
        bool customProjection;
        Matrix4x4 projection;
        public Matrix4x4 projectionMatrix
        {
            // This builds a perspective matrix even for an orthographic camera, where Unity builds
            // an orthographic one.
            get { return customProjection ? projection : Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane); }
            set { projection = value; customProjection = true; }
        }
        public float aspect { get { Rect p = pixelRect; return p.height == 0 ? 1f : p.width / p.height; } }

        Vector3 ToView(Vector3 screen)
        {
            Rect p = pixelRect;
            return new Vector3((screen.x - p.x) / p.width, (screen.y - p.y) / p.height, screen.z);
        }
        Vector3 FromView(Vector3 view)
        {
            Rect p = pixelRect;
            return new Vector3(p.x + view.x * p.width, p.y + view.y * p.height, view.z);
        }
        float HalfHeight(float distance) { return orthographic ? orthographicSize : distance * (float)System.Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); }

        public Vector3 ViewportToWorldPoint(Vector3 v)
        {
            float h = HalfHeight(v.z), w = h * aspect;
            return transform.TransformPoint(new Vector3((v.x * 2f - 1f) * w, (v.y * 2f - 1f) * h, v.z));
        }
        public Vector3 WorldToViewportPoint(Vector3 world)
        {
            Vector3 l = Quaternion.Inverse(transform.rotation) * (world - transform.position);
            float h = HalfHeight(l.z), w = h * aspect;
            return new Vector3(w == 0 ? 0.5f : (l.x / w + 1f) * 0.5f, h == 0 ? 0.5f : (l.y / h + 1f) * 0.5f, l.z);
        }
        public Vector3 ScreenToWorldPoint(Vector3 s) { return ViewportToWorldPoint(ToView(s)); }
        public Vector3 WorldToScreenPoint(Vector3 w) { return FromView(WorldToViewportPoint(w)); }
        public Ray ScreenPointToRay(Vector3 s)
        {
            Vector3 v = ToView(s);
            Vector3 near = ViewportToWorldPoint(new Vector3(v.x, v.y, nearClipPlane));
            // A perspective ray starts at the camera's position here, where Unity starts it on the
            // near clip plane.
            return orthographic ? new Ray(near, transform.forward) : new Ray(transform.position, near - transform.position);
        }
    }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
        public bool overrideSorting { get; set; }
        public int sortingOrder { get; set; }
        public float scaleFactor { get; set; } = 1f;
        public Rect pixelRect { get { return new Rect(0, 0, Screen.width, Screen.height); } }
        public float planeDistance { get; set; } = 100f;
        /// <summary>
        /// This does nothing, where Unity runs the pending layout and graphic rebuilds of every
        /// canvas.
        /// </summary>
        public static void ForceUpdateCanvases() { }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }

    public sealed class CanvasRenderer : Component
    {
        float alphaValue = 1f;
        public void SetAlpha(float alpha) { alphaValue = alpha; }
        public float GetAlpha() { return alphaValue; }
        public Color color { get; set; } = Color.white;
        public void SetColor(Color c) { color = c; }
        public Color GetColor() { return color; }
    }
}
