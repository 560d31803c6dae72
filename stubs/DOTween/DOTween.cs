// Stand-in for the DOTween tweening library: the DOTween entry class and the hidden runner that advances tweens each frame.
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        internal static readonly List<Tween> tweens = new List<Tween>();
        static DOTweenRunner runner;

        public static void Init() { EnsureRunner(); }

        public static Sequence Sequence() { Sequence s = new Sequence(); Add(s); return s; }

        internal static T Add<T>(T t) where T : Tween
        {
            EnsureRunner();
            tweens.Add(t);
            return t;
        }

        static void EnsureRunner()
        {
            if (runner != null) return;
            GameObject go = new GameObject("[DOTween]");
            Object.DontDestroyOnLoad(go);
            runner = go.AddComponent<DOTweenRunner>();
        }

        internal static void Step()
        {
            foreach (Tween t in tweens.ToArray())
            {
                if (!t.active) continue;
                if (t.TargetGone) { t.Kill(); continue; }
                // Each step uses the engine's scaled or unscaled frame time as it is; DOTween's
                // global timeScale has no counterpart here.
                t.Advance(t.unscaled ? Time.unscaledDeltaTime : Time.deltaTime);
            }
        }

        public static int Kill(object targetOrId, bool complete = false)
        {
            int n = 0;
            if (targetOrId == null) return 0;
            foreach (Tween t in tweens.ToArray())
                if (Equals(t.id, targetOrId) || ReferenceEquals(t.target, targetOrId)) { t.Kill(complete); n++; }
            return n;
        }

        public static int KillAll(bool complete = false)
        {
            Tween[] all = tweens.ToArray();
            foreach (Tween t in all) t.Kill(complete);
            return all.Length;
        }

        public static void Clear(bool destroy = false)
        {
            foreach (Tween t in tweens) t.active = false;
            tweens.Clear();
            if (destroy && runner != null) Object.Destroy(runner.gameObject);
            if (destroy) runner = null;
        }
    }

    internal sealed class DOTweenRunner : MonoBehaviour
    {
        void Update() { DOTween.Step(); }
    }
}
