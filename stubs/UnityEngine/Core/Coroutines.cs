// Part of the Unity engine stand-in: runs coroutines and Invoke calls on the frame loop, as Unity does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Runs each coroutine as a stack of enumerators. Advance steps the top enumerator until it
    /// yields something to wait on: a yielded enumerator is pushed, and a finished one is popped.
    /// Resume is called by the frame loop for each phase and advances the coroutines whose wait has
    /// ended. Invoker keeps delayed and repeating calls and sends each one as a message once its
    /// time comes.
    /// </summary>
    internal static class Coroutines
    {
        static readonly List<Coroutine> running = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { owner = owner, routine = routine };
            c.stack.Push(routine);
            running.Add(c);
            Advance(c);
            return c;
        }

        internal static void Stop(Coroutine c)
        {
            if (c == null) return;
            c.done = true;
            running.Remove(c);
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine c in running.Where(c => ReferenceEquals(c.owner, owner)).ToArray()) Stop(c);
        }

        internal static void Clear() => running.Clear();

        static void Advance(Coroutine c)
        {
            c.lastFrame = Time.frameCount;
            while (!c.done)
            {
                IEnumerator top = c.stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Stop(c);
                    return;
                }
                if (c.done) return;
                if (!moved)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0) Stop(c);
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested)
                {
                    c.stack.Push(nested);
                    continue;
                }
                c.waitingOn = current;
                if (current is WaitForSeconds w) c.resumeAt = Time.time + w.seconds;
                return;
            }
        }

        static bool Ready(Coroutine c)
        {
            switch (c.waitingOn)
            {
                case WaitForSeconds _: return Time.time >= c.resumeAt;
                case Coroutine other: return other.done;
                case AsyncOperation op: return op.isDone;
                case WaitForFixedUpdate _:
                case WaitForEndOfFrame _: return false;
                default: return c.lastFrame != Time.frameCount;
            }
        }

        /// <summary>Resumes the coroutines waiting on the given phase: "update" (after Update), "fixed" or "end" (end of frame).</summary>
        internal static void Resume(string phase)
        {
            foreach (Coroutine c in running.ToArray())
            {
                if (c.done) continue;
                if (c.owner == null || !c.owner.gameObject.activeInHierarchy) { Stop(c); continue; }
                bool ready = phase == "fixed" ? c.waitingOn is WaitForFixedUpdate
                    : phase == "end" ? c.waitingOn is WaitForEndOfFrame
                    : Ready(c);
                if (ready) Advance(c);
            }
        }
    }

    internal static class Invoker
    {
        sealed class Call
        {
            public MonoBehaviour owner;
            public string method;
            public float time, repeat;
        }

        static readonly List<Call> calls = new List<Call>();

        internal static void Cancel(MonoBehaviour owner, string method)
            => calls.RemoveAll(c => ReferenceEquals(c.owner, owner) && (method == null || c.method == method));

        internal static void Clear() => calls.Clear();

        internal static void Run()
        {
            foreach (Call c in calls.Where(c => c.time <= Time.time).ToArray())
            {
                if (c.owner == null) { calls.Remove(c); continue; }
                if (c.repeat > 0f) c.time += c.repeat;
                else calls.Remove(c);
                if (c.owner.gameObject.activeInHierarchy) Messages.Send(c.owner, c.method, null);
            }
        }
    }
}
