// Stands in for Unity's engine (UnityEngine): the player loop (stand-in own class UnityEngine.StandIn.Player) — frames, messages, coroutines, animator states, deferred Destroy.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine.StandIn
{
    /// <summary>Plays Unity's player loop: the host or a test calls Frame(); game time advances a fixed 1/30 s per frame.</summary>
    public static class Player
    {
        public const float FrameTime = 1f / 30f;
        internal static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        static readonly ConcurrentQueue<Action> s_Posted = new ConcurrentQueue<Action>();
        static readonly List<KeyValuePair<Object, float>> s_PendingDestroy = new List<KeyValuePair<Object, float>>();
        static bool s_InFrame;

        /// <summary>Queues an action (from any thread) to run on the main thread at the start of the next frame.</summary>
        public static void Post(Action action) { if (action != null) s_Posted.Enqueue(action); }

        internal static void ScheduleDestroy(Object obj, float delay) { lock (s_PendingDestroy) s_PendingDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + delay)); }

        /// <summary>One frame: posted actions, scene loads, Start, FixedUpdate, Update, Invoke, coroutines, animator states, LateUpdate, end of frame, Destroy.</summary>
        public static void Frame()
        {
            if (s_InFrame) throw new InvalidOperationException("Player.Frame() called from inside a frame");
            s_InFrame = true;
            try
            {
                Time.Advance();
                for (int n = s_Posted.Count; n > 0 && s_Posted.TryDequeue(out var action); n--)
                {
                    try { action(); } catch (Exception e) { Debug.LogException(e); }
                }
                SceneManager.ProcessPending();
                ProcessDestroys();
                foreach (var mb in Live()) if (!mb.m_Started && Eligible(mb)) { mb.m_Started = true; Messages.Call(mb, "Start"); }
                while (Time.fixedTime + Time.fixedDeltaTime <= Time.time)
                {
                    Time.fixedTime += Time.fixedDeltaTime;
                    Send("FixedUpdate");
                    Scheduler.Resume(Scheduler.Phase.Fixed);
                }
                Send("Update");
                Scheduler.RunInvokes();
                Scheduler.Resume(Scheduler.Phase.Update);
                Animator.UpdateStates();
                Send("LateUpdate");
                Scheduler.Resume(Scheduler.Phase.EndOfFrame);
                ProcessDestroys();
            }
            finally { s_InFrame = false; }
        }

        public static void RunFrames(int n) { for (int i = 0; i < n; i++) Frame(); }

        /// <summary>Runs frames until cond() holds (checked before each frame) or maxFrames have run; returns cond().</summary>
        public static bool RunUntil(Func<bool> cond, int maxFrames, int sleepMsPerFrame = 0)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (cond()) return true;
                Frame();
                if (sleepMsPerFrame > 0) Thread.Sleep(sleepMsPerFrame);
            }
            return cond();
        }

        /// <summary>Destroys every object and clears the player's state (time, scenes, registered assets, queues, cached prefs, the random seed).</summary>
        public static void Reset()
        {
            // An OnDestroy may create objects (a singleton asked for again): destroy until none is left.
            for (int pass = 0; pass < 5 && GameObject.s_All.Count > 0; pass++)
                foreach (var go in GameObject.s_All.ToList())
                    if (go.transform.parent == null)
                        try { Object.DestroyImmediate(go); } catch (Exception e) { Debug.LogException(e); }
            GameObject.s_All.Clear();
            s_Behaviours.Clear();
            Scheduler.Clear();
            while (s_Posted.TryDequeue(out _)) { }
            lock (s_PendingDestroy) s_PendingDestroy.Clear();
            Time.Reset();
            SceneManager.Reset();
            Resources.Reset();
            PlayerPrefs.Reset();
            Random.InitState(0); // the same draws in every test
        }

        static IEnumerable<MonoBehaviour> Live() => s_Behaviours.ToArray();
        static bool Eligible(MonoBehaviour mb) => mb.m_OnEnableCalled && Object.IsAlive(mb) && !mb.transform.root.gameObject.m_IsAsset;
        static void Send(string message)
        {
            foreach (var mb in Live()) if (mb.m_Started && Eligible(mb)) Messages.Call(mb, message);
        }

        static void ProcessDestroys()
        {
            List<Object> due;
            lock (s_PendingDestroy)
            {
                due = s_PendingDestroy.Where(p => Time.Reached(p.Value)).Select(p => p.Key).ToList();
                s_PendingDestroy.RemoveAll(p => Time.Reached(p.Value));
            }
            foreach (var o in due) Object.DestroyNow(o);
        }
    }
}
