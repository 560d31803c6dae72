// Stand-in for the DOTween tweening library: the DO* shortcuts on engine objects and the chained tween settings.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        static Tweener Make(object target, float duration, Action startup, Action<float> apply)
        {
            Tweener t = new Tweener(startup, apply);
            t.target = target;
            t.duration = Mathf.Max(0f, duration);
            return DOTween.Add(t);
        }

        static Vector3 Lerp(Vector3 a, Vector3 b, float t) { return a + (b - a) * t; }

        static Tweener V3(object target, Func<Vector3> get, Action<Vector3> set, Vector3 end, float duration)
        {
            Vector3 start = Vector3.zero;
            return Make(target, duration, () => start = get(), t => set(Lerp(start, end, t)));
        }

        /// <summary>
        /// The snapping argument is ignored here and in the next two shortcuts, unlike DOTween,
        /// which rounds the tweened values to whole numbers; only DOAnchorPos honors it.
        /// </summary>
        public static Tweener DOMove(this Transform tr, Vector3 endValue, float duration, bool snapping = false)
        { return V3(tr, () => tr.position, v => tr.position = v, endValue, duration); }

        public static Tweener DOLocalMove(this Transform tr, Vector3 endValue, float duration, bool snapping = false)
        { return V3(tr, () => tr.localPosition, v => tr.localPosition = v, endValue, duration); }

        public static Tweener DOLocalMoveX(this Transform tr, float endValue, float duration, bool snapping = false)
        {
            float start = 0f;
            return Make(tr, duration, () => start = tr.localPosition.x, t =>
            {
                Vector3 p = tr.localPosition;
                tr.localPosition = new Vector3(start + (endValue - start) * t, p.y, p.z);
            });
        }

        public static Tweener DOScale(this Transform tr, Vector3 endValue, float duration)
        { return V3(tr, () => tr.localScale, v => tr.localScale = v, endValue, duration); }

        public static Tweener DOScale(this Transform tr, float endValue, float duration)
        { return DOScale(tr, new Vector3(endValue, endValue, endValue), duration); }

        public static Tweener DORotate(this Transform tr, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            Vector3 start = Vector3.zero, delta = Vector3.zero;
            return Make(tr, duration, () =>
            {
                start = tr.eulerAngles;
                delta = new Vector3(Turn(start.x, endValue.x), Turn(start.y, endValue.y), Turn(start.z, endValue.z));
            }, t => tr.eulerAngles = start + delta * t);
        }

        static float Turn(float from, float to) { float d = (to - from) % 360f; if (d > 180f) d -= 360f; if (d < -180f) d += 360f; return d; }

        // Swings the scale by punch, alternating sides `vibrato` times with the back swings scaled by elasticity, fading back to the start.
        public static Tweener DOPunchScale(this Transform tr, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            Vector3 start = Vector3.zero;
            Tweener tw = Make(tr, duration, () => start = tr.localScale, t =>
            {
                float wave = (float)Math.Sin(t * Math.Max(1, vibrato) * Math.PI);
                if (wave < 0) wave *= Mathf.Clamp01(elasticity);
                tr.localScale = start + punch * (wave * (1f - t));
            });
            tw.ease = Ease.Linear;
            return tw;
        }

        public static Tweener DOAnchorPos(this RectTransform rt, Vector2 endValue, float duration, bool snapping = false)
        {
            Vector2 start = Vector2.zero;
            return Make(rt, duration, () => start = rt.anchoredPosition, t =>
            {
                Vector2 v = start + (endValue - start) * t;
                rt.anchoredPosition = snapping ? new Vector2(Mathf.Round(v.x), Mathf.Round(v.y)) : v;
            });
        }

        public static Tweener DOColor(this Graphic g, Color endValue, float duration)
        {
            Color start = Color.white;
            return Make(g, duration, () => start = g.color, t => g.color = new Color(
                start.r + (endValue.r - start.r) * t, start.g + (endValue.g - start.g) * t,
                start.b + (endValue.b - start.b) * t, start.a + (endValue.a - start.a) * t));
        }

        public static Tweener DOFade(this CanvasGroup cg, float endValue, float duration)
        {
            float start = 0f;
            return Make(cg, duration, () => start = cg.alpha, t => cg.alpha = start + (endValue - start) * t);
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { t.onUpdate = action; return t; }
        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween { t.onKill = action; return t; }
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease == Ease.Unset ? Ease.OutQuad : ease; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
        public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween
        { t.loops = loops == 0 ? 1 : loops; t.loopType = loopType; return t; }
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween { t.unscaled = isIndependentUpdate; return t; }
        public static T SetId<T>(this T t, object id) where T : Tween { t.id = id; return t; }
    }
}
