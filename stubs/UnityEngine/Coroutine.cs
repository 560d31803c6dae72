// Stand-in for the Unity engine (coroutines and yield instructions): only the members this game calls.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal readonly IEnumerator root;
        internal readonly string method;
        internal object wait;
        internal int readyFrame;
        internal float until;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine, string method)
        {
            this.owner = owner; root = routine; this.method = method;
            stack.Push(routine);
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float until;
        public float waitTime { get; set; }
        /// <summary>
        /// The deadline is fixed when the object is built, so setting waitTime later changes
        /// nothing; Unity starts the wait when the instance is first checked.
        /// </summary>
        public WaitForSecondsRealtime(float time) { waitTime = time; until = Time.realtimeSinceStartup + time; }
        public override bool keepWaiting { get { return Time.realtimeSinceStartup < until; } }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting { get { return !predicate(); } }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting { get { return predicate(); } }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal Func<AsyncOperation, bool> poll;

        internal AsyncOperation(Func<AsyncOperation, bool> poll) { this.poll = poll; Engine.Track(this); }

        public bool isDone { get; private set; }
        public float progress { get; internal set; }
        /// <summary>
        /// Poll never reads this flag, so setting it false holds nothing back; in Unity it stops a
        /// scene load at progress 0.9 with isDone still false.
        /// </summary>
        public bool allowSceneActivation { get; set; } = true;

        internal void Poll()
        {
            if (isDone || (poll != null && !poll(this))) return;
            isDone = true;
            progress = 1f;
        }
    }
}
