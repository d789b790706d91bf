// Stands in for Unity's engine (UnityEngine): GameObject — components, activation, messages, Find, placeholders for missing art.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> s_All = new List<GameObject>();
        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_ActiveSelf = true, m_IsPlaceholder, m_IsAsset;
        internal SceneData m_Scene;
        Transform m_Transform;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false, true) { }
        public GameObject(string name, params Type[] components) : this(name, components.Contains(typeof(RectTransform)), true)
        {
            foreach (var t in components) if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }
        internal GameObject(string name, bool rect, bool inScene)
        {
            this.name = name;
            m_Transform = rect ? new RectTransform() : new Transform();
            AttachComponent(m_Transform);
            m_Scene = SceneManager.ActiveSceneData;
            s_All.Add(this);
        }

        /// <summary>Stand-in own: a blank GameObject standing for engine art that is not here (see GUIDE.md).</summary>
        public static GameObject CreatePlaceholder(string name) => new GameObject(name, true, true) { m_IsPlaceholder = true };

        public Transform transform => m_Transform;
        public GameObject gameObject => this;
        /// <summary>
        /// Any integer is stored here, whereas Unity accepts only layers 0 to 31 and logs an error
        /// for any other value.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is accepted as a tag here, whereas Unity raises an error when a tag is set
        /// that is not defined in the project's tag settings.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public bool CompareTag(string tag) => this.tag == tag;
        public bool activeSelf => m_ActiveSelf;
        /// <summary>False below a registered asset (a prefab is not in the scene), as in Unity.</summary>
        public bool activeInHierarchy => ActiveChain && !m_Transform.root.gameObject.m_IsAsset;
        internal bool ActiveChain => m_ActiveSelf && !m_Destroyed && (m_Transform.parent == null || m_Transform.parent.gameObject.ActiveChain);

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value || m_Destroyed) return;
            m_ActiveSelf = value;
            RefreshActive();
        }

        /// <summary>Brings every MonoBehaviour below this object in line with its active state (Awake, OnEnable, OnDisable).</summary>
        internal void RefreshActive()
        {
            foreach (var go in Subtree().ToList())
                foreach (var mb in go.m_Components.OfType<MonoBehaviour>().ToList()) mb.RefreshState();
        }

        internal IEnumerable<GameObject> Subtree()
        {
            yield return this;
            foreach (var child in m_Transform.m_Children.ToList())
                foreach (var go in child.gameObject.Subtree()) yield return go;
        }

        /// <summary>Live objects of the loaded scenes (registered assets are left out).</summary>
        internal static IEnumerable<GameObject> SceneObjects() => s_All.ToList().Where(g => IsAlive(g) && !g.transform.root.gameObject.m_IsAsset);

        // ---- components ----
        internal void AttachComponent(Component c)
        {
            c.m_GameObject = this;
            m_Components.Add(c);
            if (c is MonoBehaviour mb) Player.s_Behaviours.Add(mb);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (m_Destroyed) return null;
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == typeof(RectTransform) && !(m_Transform is RectTransform)) ReplaceTransform(new RectTransform());
                return m_Transform;
            }
            if (type.IsAbstract || !typeof(Component).IsAssignableFrom(type)) { Debug.LogError("AddComponent: cannot add " + type); return null; }
            if (type.IsDefined(typeof(DisallowMultipleComponent), true) && GetComponent(type, false) != null) return null;
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (req.m_Type0 != null && GetComponent(req.m_Type0, false) == null) AddComponent(req.m_Type0);
            var c = (Component)Activator.CreateInstance(type, true);
            AttachComponent(c);
            Placeholders.Defaults(c);
            if (m_IsPlaceholder) Placeholders.Fill(c);
            if (c is MonoBehaviour mb) mb.RefreshState();
            return c;
        }

        void ReplaceTransform(Transform t)
        {
            var old = m_Transform;
            t.CopyLocalFrom(old);
            t.m_Parent = old.m_Parent; t.m_Children.AddRange(old.m_Children);
            foreach (var ch in t.m_Children) ch.m_Parent = t;
            if (old.m_Parent != null) old.m_Parent.m_Children[old.m_Parent.m_Children.IndexOf(old)] = t;
            t.m_GameObject = this;
            m_Components[m_Components.IndexOf(old)] = t;
            old.m_Destroyed = true;
            m_Transform = t;
        }

        internal void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb) { mb.SendDisable(); mb.SendDestroy(); }
            m_Components.Remove(c);
        }

        internal void DestroyTree()
        {
            var all = Subtree().ToList();
            foreach (var go in all) foreach (var mb in go.m_Components.OfType<MonoBehaviour>().ToList()) mb.SendDisable();
            foreach (var go in all) foreach (var mb in go.m_Components.OfType<MonoBehaviour>().ToList()) mb.SendDestroy();
            m_Transform.m_Parent?.m_Children.Remove(m_Transform);
            m_Transform.m_Parent = null;
            foreach (var go in all)
            {
                go.m_Destroyed = true;
                foreach (var c in go.m_Components) c.m_Destroyed = true;
                s_All.Remove(go);
            }
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => GetComponent(type, true);
        internal Component GetComponent(Type type, bool placeholderAdds)
        {
            foreach (var c in m_Components) if (type.IsInstanceOfType(c) && IsAlive(c)) return c;
            // On a placeholder object, looking up a missing concrete component adds one and
            // returns it, whereas Unity's GetComponent returns null when no such component is
            // attached.
            if (placeholderAdds && m_IsPlaceholder && typeof(Component).IsAssignableFrom(type) && !typeof(Transform).IsAssignableFrom(type) && !type.IsAbstract && !type.ContainsGenericParameters) return AddComponent(type);
            return null;
        }
        public T[] GetComponents<T>() => GetComponents(typeof(T)).Cast<T>().ToArray();
        public Component[] GetComponents(Type type) => m_Components.Where(c => type.IsInstanceOfType(c) && IsAlive(c)).ToArray();

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        public Component GetComponentInChildren(Type type, bool includeInactive) =>
            Subtree().Where(g => includeInactive || g.ActiveChain).Select(g => g.GetComponent(type, false)).FirstOrDefault(c => c != null) ?? PlaceholderAdd(type);
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray();
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) =>
            Subtree().Where(g => includeInactive || g.ActiveChain).SelectMany(g => g.GetComponents(type)).ToArray();

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive) => (T)(object)GetComponentInParent(typeof(T), includeInactive);
        public Component GetComponentInParent(Type type, bool includeInactive) =>
            Ancestry().Where(g => includeInactive || g.ActiveChain).Select(g => g.GetComponent(type, false)).FirstOrDefault(c => c != null) ?? PlaceholderAdd(type);
        IEnumerable<GameObject> Ancestry() { for (var t = m_Transform; t != null; t = t.parent) yield return t.gameObject; }
        Component PlaceholderAdd(Type type) => m_IsPlaceholder ? GetComponent(type, true) : null;

        // ---- messages ----
        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            if (!Messages.Send(new[] { this }, methodName, value) && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        // ---- find ----
        /// <summary>Finds an active object by name, or by a path of names separated by '/' (a leading '/' means a root).</summary>
        public static GameObject Find(string name)
        {
            var parts = name.Split('/');
            bool rooted = name.StartsWith("/");
            var segs = parts.Where(p => p.Length > 0).ToArray();
            if (segs.Length == 0) return null;
            foreach (var go in SceneObjects())
            {
                if (go.name != segs[segs.Length - 1] || !go.activeInHierarchy) continue;
                var t = go.transform; int i = segs.Length - 1;
                while (i > 0 && t.parent != null && t.parent.name == segs[i - 1]) { t = t.parent; i--; }
                if (i == 0 && (!rooted || t.parent == null)) return go;
            }
            return null;
        }
    }

    /// <summary>The placeholder rules of GUIDE.md: engine-typed serialized fields of a component added to a placeholder get blank placeholder children.</summary>
    static class Placeholders
    {
        static readonly List<Type> s_Filling = new List<Type>();

        /// <summary>As Unity's serializer does for a new component: serialized arrays and lists start empty, strings "",
        /// serializable classes as new instances.</summary>
        internal static void Defaults(Component c)
        {
            foreach (var f in Object.SerializedFields(c.GetType(), false))
            {
                if (f.DeclaringType.Assembly == typeof(Object).Assembly || f.GetValue(c) != null) continue;
                var ft = f.FieldType;
                if (ft.IsArray && ft.GetArrayRank() == 1) f.SetValue(c, Array.CreateInstance(ft.GetElementType(), 0));
                else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(c, Activator.CreateInstance(ft));
                else if (ft == typeof(string)) f.SetValue(c, "");
                else if (ft.IsClass && !ft.IsAbstract && !typeof(Object).IsAssignableFrom(ft) && ft.IsDefined(typeof(SerializableAttribute), false)
                         && ft.GetConstructor(Type.EmptyTypes) != null) f.SetValue(c, Activator.CreateInstance(ft));
            }
        }

        internal static void Fill(Component c)
        {
            var type = c.GetType();
            if (s_Filling.Count >= 4 || s_Filling.Contains(type)) return;
            s_Filling.Add(type);
            try
            {
                foreach (var f in Object.SerializedFields(type, false))
                {
                    if (f.DeclaringType.Assembly == typeof(Object).Assembly || f.GetValue(c) is Object o && o) continue;
                    var ft = f.FieldType;
                    bool isGo = ft == typeof(GameObject);
                    if (!isGo && (!typeof(Component).IsAssignableFrom(ft) || ft.IsAbstract || ft.ContainsGenericParameters)) continue;
                    var child = GameObject.CreatePlaceholder(f.Name);
                    child.transform.SetParentNoNotify(c.transform, false);
                    f.SetValue(c, isGo ? child : (object)child.AddComponent(ft));
                }
            }
            finally { s_Filling.Remove(type); }
        }
    }
}
