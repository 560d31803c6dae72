// Stand-in for the DOTween tweening library: tweens, sequences, eases and settings, run on the engine's frame loop.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public enum Ease { Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic, InBack, OutBack, InOutBack }
    public enum LoopType { Restart, Yoyo }
    public enum RotateMode { Fast }

    public abstract class Tween
    {
        internal float duration, delay, elapsed;
        internal int loops = 1;
        internal LoopType loopType;
        internal Ease ease = Ease.OutQuad;
        internal bool unscaled, active = true, playing = true, started, completed;
        internal object id, target;
        internal Sequence parent;
        internal TweenCallback onComplete, onUpdate, onKill;

        internal float FullDuration { get { return loops < 0 ? float.PositiveInfinity : duration * loops; } }
        internal abstract void Startup();
        internal abstract void Apply(float t);

        // Moves the tween to `to` seconds past its delay, applying its value and firing the callbacks it crosses.
        internal void Goto(float to)
        {
            if (!started) { started = true; Startup(); }
            float full = FullDuration;
            elapsed = Mathf.Min(to, full);
            bool end = elapsed >= full;
            int loop = end ? loops - 1 : (duration > 0 ? (int)(elapsed / duration) : 0);
            float inLoop = end ? 1f : (duration > 0 ? (elapsed - loop * duration) / duration : 1f);
            if (loopType == LoopType.Yoyo && loop % 2 == 1) inLoop = 1f - inLoop;
            Apply(Eased(ease, inLoop));
            if (onUpdate != null) onUpdate();
            if (end && !completed)
            {
                completed = true;
                if (onComplete != null) onComplete();
                if (parent == null) Kill();
            }
        }

        /// <summary>
        /// Frame time is applied as given; DOTween's per-tween timeScale has no counterpart here.
        /// </summary>
        internal void Advance(float dt)
        {
            if (!playing || completed) return;
            if (delay > 0) { delay -= dt; if (delay > 0) return; dt = -delay; delay = 0; }
            Goto(elapsed + dt);
        }

        internal bool TargetGone { get { UnityEngine.Object o = target as UnityEngine.Object; return !ReferenceEquals(o, null) && o == null; } }

        public bool IsActive() { return active; }
        public bool IsPlaying() { return active && playing && !completed; }
        public void Play() { playing = true; }
        public void Pause() { playing = false; }
        public void Complete() { if (active && !completed && loops >= 0) Goto(FullDuration); }
        public void Kill(bool complete = false)
        {
            if (!active) return;
            if (complete) Complete();
            if (!active) return;
            active = false;
            DOTween.tweens.Remove(this);
            if (this is Sequence) ((Sequence)this).KillItems();
            if (onKill != null) onKill();
        }

        internal static float Eased(Ease e, float t)
        {
            const float s = 1.70158f;
            switch (e)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return 1f - (float)Math.Cos(t * Math.PI / 2);
                case Ease.OutSine: return (float)Math.Sin(t * Math.PI / 2);
                case Ease.InOutSine: return -0.5f * ((float)Math.Cos(Math.PI * t) - 1f);
                case Ease.InQuad: return t * t;
                case Ease.InOutQuad: return t < 0.5f ? 2f * t * t : 1f - 2f * (1f - t) * (1f - t);
                case Ease.InCubic: return t * t * t;
                case Ease.OutCubic: return 1f - (1f - t) * (1f - t) * (1f - t);
                case Ease.InOutCubic: return t < 0.5f ? 4f * t * t * t : 1f - 4f * (1f - t) * (1f - t) * (1f - t);
                case Ease.InBack: return t * t * ((s + 1f) * t - s);
                case Ease.OutBack: t -= 1f; return t * t * ((s + 1f) * t + s) + 1f;
                case Ease.InOutBack: return t < 0.5f ? 0.5f * Eased(Ease.InBack, 2f * t) : 0.5f + 0.5f * Eased(Ease.OutBack, 2f * t - 1f);
                default: return 1f - (1f - t) * (1f - t);
            }
        }
    }

    public class Tweener : Tween
    {
        readonly Action startup;
        readonly Action<float> apply;
        internal Tweener(Action startup, Action<float> apply) { this.startup = startup; this.apply = apply; }
        internal override void Startup() { startup(); }
        internal override void Apply(float t) { apply(t); }
    }

    public sealed class Sequence : Tween
    {
        readonly List<KeyValuePair<float, Tween>> items = new List<KeyValuePair<float, Tween>>();
        float lastStart;
        float lastPos;

        internal Sequence() { ease = Ease.Linear; }
        internal override void Startup() { }
        internal override void Apply(float t)
        {
            float pos = t * duration;
            foreach (KeyValuePair<float, Tween> i in items)
            {
                if (pos < lastPos) { i.Value.elapsed = 0; i.Value.completed = false; }
                if (pos >= i.Key && !i.Value.completed) i.Value.Goto(pos - i.Key);
            }
            lastPos = pos;
        }
        internal void KillItems() { foreach (KeyValuePair<float, Tween> i in items) i.Value.active = false; }

        public Sequence Insert(float atPosition, Tween t)
        {
            DOTween.tweens.Remove(t);
            t.parent = this;
            t.elapsed = 0;
            atPosition += t.delay;
            t.delay = 0;
            items.Add(new KeyValuePair<float, Tween>(atPosition, t));
            lastStart = atPosition;
            duration = Mathf.Max(duration, atPosition + t.FullDuration);
            return this;
        }
        public Sequence Append(Tween t) { return Insert(duration, t); }
        public Sequence Join(Tween t) { return Insert(lastStart, t); }
        public Sequence AppendInterval(float interval) { duration += interval; return this; }
        public Sequence InsertCallback(float atPosition, TweenCallback callback) { float ls = lastStart; Insert(atPosition, new Tweener(() => { }, x => { }).OnComplete(callback)); lastStart = ls; return this; }
        public Sequence AppendCallback(TweenCallback callback) { return InsertCallback(duration, callback); }
    }
}
