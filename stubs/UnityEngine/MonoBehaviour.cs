// Stands in for Unity's engine (UnityEngine): MonoBehaviour, ScriptableObject and the by-name message dispatch (Awake, Update, SendMessage...).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool m_Awoken, m_Started, m_OnEnableCalled, m_DestroySent;

        /// <summary>Calls Awake/OnEnable/OnDisable as the object's active and enabled state asks.</summary>
        internal void RefreshState()
        {
            if (m_Destroyed || m_DestroySent || m_GameObject == null) return;
            bool active = m_GameObject.activeInHierarchy;
            if (active && !m_Awoken)
            {
                m_Awoken = true;
                Messages.Call(this, "Awake");
                if (m_Destroyed || m_DestroySent) return;
                active = m_GameObject.activeInHierarchy;
            }
            bool on = active && m_Enabled;
            if (on && !m_OnEnableCalled) { m_OnEnableCalled = true; Messages.Call(this, "OnEnable"); }
            else if (!on && m_OnEnableCalled) { m_OnEnableCalled = false; Messages.Call(this, "OnDisable"); }
            if (!active) Scheduler.StopAll(this);
        }

        internal void SendDisable()
        {
            Scheduler.StopAll(this);
            if (m_OnEnableCalled) { m_OnEnableCalled = false; Messages.Call(this, "OnDisable"); }
        }

        internal void SendDestroy()
        {
            if (m_DestroySent) return;
            m_DestroySent = true;
            Scheduler.StopAll(this);
            Scheduler.CancelInvokes(this, null);
            Player.s_Behaviours.Remove(this);
            if (m_Awoken) Messages.Call(this, "OnDestroy");
        }

        // ---- coroutines ----
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!IsAlive(this) || m_GameObject == null || !m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            return Scheduler.Start(this, routine);
        }
        public void StopCoroutine(IEnumerator routine) => Scheduler.Stop(this, c => c.m_Routine == routine);
        public void StopCoroutine(Coroutine routine) => Scheduler.Stop(this, c => c == routine);
        public void StopAllCoroutines() => Scheduler.StopAll(this);

        // ---- invoke ----
        public void Invoke(string methodName, float time) => Scheduler.AddInvoke(this, methodName, time, -1f);
        public void InvokeRepeating(string methodName, float time, float repeatRate) => Scheduler.AddInvoke(this, methodName, time, repeatRate);
        public void CancelInvoke(string methodName) => Scheduler.CancelInvokes(this, methodName);
    }

    public class ScriptableObject : Object
    {
        public ScriptableObject() { }
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            Messages.CallAny(so, "Awake"); Messages.CallAny(so, "OnEnable");
            return so;
        }
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
    }

    /// <summary>Finds and calls the engine's messages by name (private methods too), logging what they throw.</summary>
    static class Messages
    {
        static readonly Dictionary<(Type, string), MethodInfo[]> s_Cache = new Dictionary<(Type, string), MethodInfo[]>();

        internal static MethodInfo[] Find(Type type, string name)
        {
            lock (s_Cache)
            {
                if (s_Cache.TryGetValue((type, name), out var found)) return found;
                var list = new List<MethodInfo>();
                for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
                    foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (m.Name == name && !m.ContainsGenericParameters && !list.Any(x => x.GetBaseDefinition() == m.GetBaseDefinition() && x.GetParameters().Length == m.GetParameters().Length))
                            list.Add(m);
                return s_Cache[(type, name)] = list.ToArray();
            }
        }

        internal static bool Call(MonoBehaviour mb, string name, params object[] args)
        {
            var m = Find(mb.GetType(), name).FirstOrDefault(x => x.GetParameters().Length == args.Length);
            if (m == null) return false;
            Invoke(mb, m, args.Length == 0 ? null : args);
            return true;
        }

        internal static void CallAny(object target, string name)
        {
            var m = Find(target.GetType(), name).FirstOrDefault(x => x.GetParameters().Length == 0);
            if (m != null) Invoke(target, m, null);
        }

        /// <summary>SendMessage: every MonoBehaviour of the given active objects with a method of that name (no argument or one).</summary>
        internal static bool Send(IEnumerable<GameObject> objects, string name, object value)
        {
            bool any = false;
            foreach (var go in objects)
            {
                if (!Object.IsAlive(go) || !go.activeInHierarchy) continue;
                foreach (var mb in go.m_Components.OfType<MonoBehaviour>().ToList())
                {
                    if (!Object.IsAlive(mb)) continue;
                    var methods = Find(mb.GetType(), name);
                    var m = methods.FirstOrDefault(x => x.GetParameters().Length == 1 && (value == null ? !x.GetParameters()[0].ParameterType.IsValueType : x.GetParameters()[0].ParameterType.IsInstanceOfType(value)))
                            ?? methods.FirstOrDefault(x => x.GetParameters().Length == 0);
                    if (m == null) continue;
                    any = true;
                    Invoke(mb, m, m.GetParameters().Length == 1 ? new[] { value } : null);
                }
            }
            return any;
        }

        internal static void Invoke(object target, MethodInfo m, object[] args)
        {
            try
            {
                var r = m.Invoke(target, args);
                // Any message whose method returns an IEnumerator is run as a coroutine here,
                // Awake included, whereas Unity does not run Awake as a coroutine.
                if (r is IEnumerator e && target is MonoBehaviour mb && Object.IsAlive(mb) && mb.gameObject.activeInHierarchy) mb.StartCoroutine(e);
            }
            catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex, target as Object); }
        }
    }
}
