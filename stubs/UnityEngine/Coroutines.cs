// Stand-in for Unity's coroutines: the yield instructions and the scheduler that resumes them in
// Unity's order (after Update; WaitForEndOfFrame at the end of the frame), plus Invoke by name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Hosting;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float until;
        public WaitForSecondsRealtime(float time) { until = Time.realtimeSinceStartup + time; }
        public override bool keepWaiting { get { return Time.realtimeSinceStartup < until; } }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting { get { return !predicate(); } }
    }

    /// <summary>An operation that finishes on a later frame (scene loads, web requests, bundle loads).</summary>
    public class AsyncOperation : YieldInstruction
    {
        internal bool done;
        internal float progressValue;

        public bool isDone { get { return done; } }
        public virtual float progress { get { return done ? 1f : progressValue; } }

        /// <summary>
        /// A handler added after Complete has run is never called here, whereas Unity calls a
        /// handler registered on an operation that has already finished at once.
        /// </summary>
        public event Action<AsyncOperation> completed;

        internal void Complete()
        {
            if (done) return;
            done = true;
            progressValue = 1f;
            if (completed != null) completed(this);
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal readonly List<Coroutine> waiters = new List<Coroutine>();
        internal bool finished;
        internal int waitKind;          // 0 next frame, 1 scaled time, 2 end of frame, 3 coroutine, 4 async operation
        internal int waitFrame;
        internal float waitUntil;
        internal AsyncOperation waitOp;
    }
}

namespace UnityEngine.Hosting
{
    internal static class Scheduler
    {
        static readonly List<Coroutine> running = new List<Coroutine>();
        static readonly List<Invocation> invokes = new List<Invocation>();
        static bool inEndOfFrame;

        sealed class Invocation
        {
            internal MonoBehaviour owner;
            internal string method;
            internal float time;
        }

        internal static void Clear()
        {
            running.Clear();
            invokes.Clear();
            inEndOfFrame = false;
        }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner };
            co.stack.Push(routine);
            running.Add(co);
            Resume(co);
            return co;
        }

        internal static void Stop(Coroutine co)
        {
            if (co == null) return;
            co.finished = true;
            running.Remove(co);
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine co in running.Where(c => ReferenceEquals(c.owner, owner)).ToArray()) Stop(co);
        }

        static void Finish(Coroutine co)
        {
            co.finished = true;
            running.Remove(co);
            foreach (Coroutine w in co.waiters.ToArray())
                if (!w.finished) Resume(w);
            co.waiters.Clear();
        }

        /// <summary>Runs a coroutine until its next yield and records what it waits for.</summary>
        static void Resume(Coroutine co)
        {
            while (true)
            {
                if (co.finished) return;
                if (co.owner == null || !co.owner.gameObject.activeInHierarchy) { Stop(co); return; }
                IEnumerator top = co.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Stop(co);
                    return;
                }
                if (!moved)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0) { Finish(co); return; }
                    continue;
                }
                object y = top.Current;
                co.waitFrame = Time.frameCount;
                if (y is WaitForSeconds)
                {
                    co.waitKind = 1;
                    co.waitUntil = Time.time + ((WaitForSeconds)y).seconds;
                    return;
                }
                if (y is WaitForEndOfFrame)
                {
                    co.waitKind = 2;
                    if (inEndOfFrame) co.waitFrame = Time.frameCount; else co.waitFrame = Time.frameCount - 1;
                    return;
                }
                var other = y as Coroutine;
                if (other != null)
                {
                    if (other.finished) continue;
                    co.waitKind = 3;
                    other.waiters.Add(co);
                    return;
                }
                var op = y as AsyncOperation;
                if (op != null)
                {
                    co.waitKind = 4;
                    co.waitOp = op;
                    return;
                }
                var nested = y as IEnumerator;
                if (nested != null)
                {
                    co.stack.Push(nested);
                    continue;
                }
                co.waitKind = 0;
                return;
            }
        }

        /// <summary>Resumes what waits for a later frame, a time or an operation; then runs due Invokes.</summary>
        internal static void RunFrame()
        {
            foreach (Coroutine co in running.ToArray())
            {
                if (co.finished) continue;
                bool ready = false;
                switch (co.waitKind)
                {
                    case 0: ready = Time.frameCount > co.waitFrame; break;
                    case 1: ready = Time.frameCount > co.waitFrame && Time.time >= co.waitUntil; break;
                    case 4: ready = co.waitOp.isDone; break;
                }
                if (ready) Resume(co);
            }
            foreach (Invocation inv in invokes.ToArray())
            {
                if (inv.owner == null) { invokes.Remove(inv); continue; }
                if (Time.time < inv.time) continue;
                invokes.Remove(inv);
                Messages.Invoke(inv.owner, inv.method, null);
            }
        }

        internal static void RunEndOfFrame()
        {
            inEndOfFrame = true;
            try
            {
                foreach (Coroutine co in running.ToArray())
                    if (!co.finished && co.waitKind == 2 && co.waitFrame < Time.frameCount) Resume(co);
            }
            finally { inEndOfFrame = false; }
        }

        internal static void Invoke(MonoBehaviour owner, string method, float time)
        {
            invokes.Add(new Invocation { owner = owner, method = method, time = Time.time + time });
        }
    }
}
