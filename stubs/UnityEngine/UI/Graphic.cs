// Stand-in for Unity's UnityEngine.UI.Graphic and MaskableGraphic: colour, raycast target and cross-fades on the CanvasRenderer (nothing is drawn).
using System.Collections;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform)), RequireComponent(typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] protected Color m_Color = Color.white;
        [SerializeField] protected Material m_Material;
        [SerializeField] bool m_RaycastTarget = true;
        int m_FadeId; // a newer fade stops an older one

        public virtual Color color { get { return m_Color; } set { m_Color = value; } }
        public virtual bool raycastTarget { get { return m_RaycastTarget; } set { m_RaycastTarget = value; } }
        static Material s_DefaultUI;
        // With none set, a Graphic uses the shared default UI material, as in Unity.
        public static Material defaultGraphicMaterial { get { return s_DefaultUI != null ? s_DefaultUI : (s_DefaultUI = new Material { name = "Default UI Material" }); } }
        public virtual Material material { get { return m_Material != null ? m_Material : defaultGraphicMaterial; } set { m_Material = value; } }
        public RectTransform rectTransform { get { return transform as RectTransform; } }
        public Canvas canvas { get { return GetComponentInParent<Canvas>(); } }
        // Unity's Graphic requires a CanvasRenderer beside it.
        public CanvasRenderer canvasRenderer
        {
            get { CanvasRenderer r = GetComponent<CanvasRenderer>(); return r != null ? r : gameObject.AddComponent<CanvasRenderer>(); }
        }

        // Nothing is drawn, so there is no mesh or layout to rebuild.
        public virtual void SetAllDirty() { }
        public virtual void SetNativeSize() { }

        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha) { CrossFadeColor(targetColor, duration, ignoreTimeScale, useAlpha, true); }
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha, bool useRGB)
        {
            if (useRGB || useAlpha) StartFade(targetColor, targetColor.a, useRGB, useAlpha, duration, ignoreTimeScale);
        }
        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) { StartFade(Color.white, alpha, false, true, duration, ignoreTimeScale); }

        // Tweens the CanvasRenderer's colour and/or alpha over the duration, as Unity does.
        void StartFade(Color toColor, float toAlpha, bool rgb, bool alpha, float duration, bool ignoreTimeScale)
        {
            CanvasRenderer cr = canvasRenderer;
            Color fc = cr.GetColor(), tc = fc;
            float fa = cr.GetAlpha(), ta = alpha ? toAlpha : fa;
            if (rgb) { tc.r = toColor.r; tc.g = toColor.g; tc.b = toColor.b; }
            int id = ++m_FadeId;
            if (duration <= 0f || !isActiveAndEnabled) { cr.SetColor(tc); cr.SetAlpha(ta); return; }
            StartCoroutine(Fade(id, cr, fc, tc, fa, ta, duration, ignoreTimeScale));
        }

        IEnumerator Fade(int id, CanvasRenderer cr, Color fc, Color tc, float fa, float ta, float duration, bool ignoreTimeScale)
        {
            for (float t = 0f; t < duration; t += ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime)
            {
                if (id != m_FadeId) yield break;
                cr.SetColor(Color.Lerp(fc, tc, t / duration));
                cr.SetAlpha(Mathf.Lerp(fa, ta, t / duration));
                yield return null;
            }
            if (id == m_FadeId) { cr.SetColor(tc); cr.SetAlpha(ta); }
        }
    }

    public abstract class MaskableGraphic : Graphic { }
}
