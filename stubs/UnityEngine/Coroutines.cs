// Stands in for Unity's engine (UnityEngine): coroutines, yield instructions, AsyncOperation and Invoke timers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Routine;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal readonly List<Coroutine> m_Waiters = new List<Coroutine>();
        internal object m_Wait;
        internal int m_YieldFrame;
        internal float m_ResumeAt;
        internal bool m_Done;
        internal Coroutine() { }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    /// <summary>A background operation; stand-ins complete it with Finish() (from any thread): isDone at once.</summary>
    public class AsyncOperation : YieldInstruction
    {
        volatile bool m_Done;

        public bool isDone => m_Done;
        public float progress { get => m_Done ? 1f : m_Progress; internal set => m_Progress = value; }
        float m_Progress;
        /// <summary>
        /// allowSceneActivation is only stored. Finish completes the operation even when it is
        /// false, while Unity holds a scene load at 0.9 progress with isDone false until it is set
        /// back to true.
        /// </summary>
        public bool allowSceneActivation { get; set; } = true;

        internal void Finish() => m_Done = true;
    }

    /// <summary>Runs coroutines and Invoke timers for the Player loop.</summary>
    static class Scheduler
    {
        internal enum Phase { Update, Fixed, EndOfFrame }
        sealed class InvokeEntry { internal MonoBehaviour Owner; internal string Name; internal float At, Repeat; }
        static readonly List<Coroutine> s_Running = new List<Coroutine>();
        static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { m_Owner = owner, m_Routine = routine };
            co.m_Stack.Push(routine);
            s_Running.Add(co);
            Step(co);
            return co;
        }

        static void Step(Coroutine co)
        {
            while (!co.m_Done)
            {
                if (!Object.IsAlive(co.m_Owner)) { End(co); return; }
                var top = co.m_Stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e, co.m_Owner); End(co); return; }
                if (co.m_Done) return;
                if (!moved)
                {
                    co.m_Stack.Pop();
                    if (co.m_Stack.Count == 0) { End(co); return; }
                    continue;
                }
                var y = top.Current;
                if (y is IEnumerator nested) { co.m_Stack.Push(nested); continue; }
                co.m_Wait = y;
                co.m_YieldFrame = Time.frameCount;
                if (y is WaitForSeconds w) co.m_ResumeAt = Time.time + w.m_Seconds;
                else if (y is Coroutine child)
                {
                    if (child.m_Done || child == co) co.m_Wait = null;
                    else child.m_Waiters.Add(co);
                }
                return;
            }
        }

        static void End(Coroutine co)
        {
            if (co.m_Done) return;
            co.m_Done = true;
            s_Running.Remove(co);
            foreach (var w in co.m_Waiters)
                if (!w.m_Done && w.m_Wait == co) { w.m_Wait = null; Step(w); }
        }

        internal static void Resume(Phase phase)
        {
            foreach (var co in s_Running.ToList())
            {
                if (co.m_Done) continue;
                bool due;
                switch (co.m_Wait)
                {
                    case WaitForEndOfFrame _: due = phase == Phase.EndOfFrame; break;
                    case WaitForFixedUpdate _: due = phase == Phase.Fixed; break;
                    case Coroutine _: due = false; break;
                    case WaitForSeconds _: due = phase == Phase.Update && Time.frameCount > co.m_YieldFrame && Time.Reached(co.m_ResumeAt); break;
                    case AsyncOperation op: due = phase == Phase.Update && op.isDone && Time.frameCount > co.m_YieldFrame; break;
                    default: due = phase == Phase.Update && Time.frameCount > co.m_YieldFrame; break;
                }
                if (due) { co.m_Wait = null; Step(co); }
            }
        }

        internal static void Stop(MonoBehaviour owner, Func<Coroutine, bool> which)
        {
            foreach (var co in s_Running.Where(c => ReferenceEquals(c.m_Owner, owner) && which(c)).ToList()) End(co);
        }
        internal static void StopAll(MonoBehaviour owner) => Stop(owner, c => true);

        internal static void AddInvoke(MonoBehaviour owner, string name, float time, float repeat) =>
            s_Invokes.Add(new InvokeEntry { Owner = owner, Name = name, At = Time.time + time, Repeat = repeat });
        internal static void CancelInvokes(MonoBehaviour owner, string name) =>
            s_Invokes.RemoveAll(e => ReferenceEquals(e.Owner, owner) && (name == null || e.Name == name));

        internal static void RunInvokes()
        {
            foreach (var e in s_Invokes.ToList())
            {
                if (!Object.IsAlive(e.Owner)) { s_Invokes.Remove(e); continue; }
                if (!Time.Reached(e.At) || !s_Invokes.Contains(e)) continue;
                if (e.Repeat > 0f) e.At += e.Repeat; else s_Invokes.Remove(e);
                if (!Messages.Call(e.Owner, e.Name)) Debug.LogError("Trying to Invoke method: " + e.Owner.GetType().Name + "." + e.Name + " couldn't be called.");
            }
        }

        internal static void Clear() { s_Running.Clear(); s_Invokes.Clear(); }
    }
}
