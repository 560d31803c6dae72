// Stand-in for the Unity engine (RectTransform): only the members this game calls.
namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        public enum Axis { Horizontal = 0, Vertical = 1 }

        Vector2 aMin = new Vector2(0.5f, 0.5f), aMax = new Vector2(0.5f, 0.5f), piv = new Vector2(0.5f, 0.5f), size = new Vector2(100f, 100f);

        internal void CopyRect(RectTransform o) { aMin = o.aMin; aMax = o.aMax; piv = o.piv; size = o.size; }

        Vector2 ParentSize()
        {
            RectTransform p = parentTr as RectTransform;
            if (p != null) return p.rect.size;
            return parentTr == null ? new Vector2(Screen.width, Screen.height) : Vector2.zero;
        }
        Vector2 AnchorRef()
        {
            RectTransform p = parentTr as RectTransform;
            if (p == null) return Vector2.zero;
            Rect r = p.rect;
            return new Vector2(r.x + r.width * Mathf.Lerp(aMin.x, aMax.x, piv.x), r.y + r.height * Mathf.Lerp(aMin.y, aMax.y, piv.y));
        }

        public Vector2 anchorMin { get { return aMin; } set { Vector2 ap = anchoredPosition; aMin = value; anchoredPosition = ap; } }
        public Vector2 anchorMax { get { return aMax; } set { Vector2 ap = anchoredPosition; aMax = value; anchoredPosition = ap; } }
        public Vector2 pivot { get { return piv; } set { Vector2 ap = anchoredPosition; piv = value; anchoredPosition = ap; } }
        public Vector2 sizeDelta { get { return size; } set { size = value; } }
        public Vector2 anchoredPosition
        {
            get { Vector2 r = AnchorRef(); return new Vector2(localPos.x - r.x, localPos.y - r.y); }
            set { Vector2 r = AnchorRef(); localPos = new Vector3(value.x + r.x, value.y + r.y, localPos.z); }
        }
        public Rect rect
        {
            get
            {
                Canvas canvas = parentTr == null ? GetComponent<Canvas>() : null;
                if (canvas != null && canvas.renderMode != RenderMode.WorldSpace)
                    return new Rect(-piv.x * Screen.width / canvas.scaleFactor, -piv.y * Screen.height / canvas.scaleFactor, Screen.width / canvas.scaleFactor, Screen.height / canvas.scaleFactor);
                Vector2 ps = ParentSize();
                float w = size.x + ps.x * (aMax.x - aMin.x), h = size.y + ps.y * (aMax.y - aMin.y);
                return new Rect(-piv.x * w, -piv.y * h, w, h);
            }
        }
        public Vector2 offsetMin
        {
            get { return anchoredPosition - Vector2.Scale(size, piv); }
            set
            {
                Vector2 d = value - offsetMin;
                size -= d;
                anchoredPosition += Vector2.Scale(d, Vector2.one - piv);
            }
        }
        public Vector2 offsetMax
        {
            get { return anchoredPosition + Vector2.Scale(size, Vector2.one - piv); }
            set
            {
                Vector2 d = value - offsetMax;
                size += d;
                anchoredPosition += Vector2.Scale(d, piv);
            }
        }
        public void GetLocalCorners(Vector3[] corners)
        {
            Rect r = rect;
            corners[0] = new Vector3(r.xMin, r.yMin, 0f);
            corners[1] = new Vector3(r.xMin, r.yMax, 0f);
            corners[2] = new Vector3(r.xMax, r.yMax, 0f);
            corners[3] = new Vector3(r.xMax, r.yMin, 0f);
        }
        public void GetWorldCorners(Vector3[] corners)
        {
            GetLocalCorners(corners);
            for (int i = 0; i < 4; i++) corners[i] = TransformPoint(corners[i]);
        }
        public void SetSizeWithCurrentAnchors(Axis axis, float value)
        {
            int i = (int)axis;
            Vector2 ps = ParentSize();
            Vector2 s = size;
            s[i] = value - ps[i] * (aMax[i] - aMin[i]);
            size = s;
        }
    }
}
