// Stands in for Unity's engine (UnityEngine): Object — identity, "fake null" of destroyed objects, Destroy, Instantiate (prefab copy), Find.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.StandIn;

namespace UnityEngine
{
    [Flags] public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

    public class Object
    {
        static int s_NextId;
        readonly int m_InstanceID = System.Threading.Interlocked.Increment(ref s_NextId);
        internal bool m_Destroyed;
        string m_Name;

        public string name
        {
            get => this is Component c && c.m_GameObject != null ? c.m_GameObject.name : m_Name ?? "";
            set { if (this is Component c && c.m_GameObject != null) c.m_GameObject.name = value; else m_Name = value; }
        }
        public HideFlags hideFlags { get; set; }
        public int GetInstanceID() => m_InstanceID;
        public override int GetHashCode() => m_InstanceID;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && m_Destroyed;
        public override string ToString() => name + " (" + GetType().FullName + ")";

        internal static bool IsAlive(Object o) => (object)o != null && !o.m_Destroyed;
        public static bool operator ==(Object x, Object y) { bool ax = IsAlive(x), ay = IsAlive(y); return ax && ay ? ReferenceEquals(x, y) : ax == ay; }
        public static bool operator !=(Object x, Object y) => !(x == y);
        public static implicit operator bool(Object o) => IsAlive(o);

        // ---- destruction ----
        public static void Destroy(Object obj) => Destroy(obj, 0f);
        /// <summary>Deferred to the end of the frame (or t seconds of game time later), as in Unity.</summary>
        public static void Destroy(Object obj, float t) { if (IsAlive(obj)) Player.ScheduleDestroy(obj, t); }
        public static void DestroyImmediate(Object obj) => DestroyNow(obj);
        /// <summary>
        /// The whole hierarchy of the object's root is moved to the don't-destroy scene here,
        /// whereas Unity warns and moves nothing when the target is not a root object or a
        /// component on one.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (IsAlive(go)) go.transform.root.gameObject.m_Scene = SceneManagement.SceneManager.DontDestroyScene;
        }

        internal static void DestroyNow(Object obj)
        {
            if (!IsAlive(obj)) return;
            switch (obj)
            {
                case GameObject go: go.DestroyTree(); break;
                case Transform _: Debug.LogError("Destroying the Transform component is not permitted. Destroy the GameObject instead."); break;
                case Component c: c.m_GameObject?.DestroyComponent(c); c.m_Destroyed = true; break;
                default: obj.m_Destroyed = true; break;
            }
        }

        // ---- find ----
        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
        public static Object FindObjectOfType(Type type) => FindObjectsOfType(type).FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType(typeof(T)).Cast<T>().ToArray();
        public static Object[] FindObjectsOfType(Type type)
        {
            var found = new List<Object>();
            foreach (var go in GameObject.SceneObjects())
            {
                if (!go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) found.Add(go);
                foreach (var c in go.m_Components) if (type.IsInstanceOfType(c) && IsAlive(c)) found.Add(c);
            }
            return found.ToArray();
        }

        // ---- instantiate ----
        public static Object Instantiate(Object original) => CloneObject(original, null, false, null, null);
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) => CloneObject(original, parent, instantiateInWorldSpace, null, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => CloneObject(original, null, true, position, rotation);
        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Instantiate((Object)original, parent, worldPositionStays);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Instantiate((Object)original, position, rotation);

        static Object CloneObject(Object original, Transform parent, bool worldSpace, Vector3? pos, Quaternion? rot)
        {
            if (!IsAlive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            var srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null)
            {   // a plain asset (ScriptableObject, Material...): copy its fields
                var copy = (Object)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, copy, new Dictionary<Object, Object>());
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            var root = CopyTree(srcGo, map);
            foreach (var pair in map.ToList())
                if (pair.Key is Component c && !(c is Transform)) CopyFields(c, pair.Value, map);
            root.name = srcGo.name + "(Clone)";
            var t = root.transform; var st = srcGo.transform;
            if ((worldSpace || parent == null) && pos == null) { t.localPosition = st.position; t.localRotation = st.rotation; t.localScale = st.lossyScale; }
            if (parent != null) t.SetParentNoNotify(parent, worldSpace);
            if (pos != null) { t.position = pos.Value; t.rotation = rot.Value; }
            root.m_Scene = SceneManagement.SceneManager.ActiveSceneData;
            root.RefreshActive();
            return map[original];
        }

        static GameObject CopyTree(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name, src.transform is RectTransform, false);
            go.m_ActiveSelf = src.m_ActiveSelf; go.layer = src.layer; go.tag = src.tag; go.m_IsPlaceholder = src.m_IsPlaceholder; go.hideFlags = src.hideFlags;
            map[src] = go; map[src.transform] = go.transform;
            go.transform.CopyLocalFrom(src.transform);
            foreach (var c in src.m_Components)
            {
                if (c is Transform || !IsAlive(c)) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                go.AttachComponent(copy);
                if (c is Behaviour b) ((Behaviour)copy).m_Enabled = b.m_Enabled;
                map[c] = copy;
            }
            foreach (Transform child in src.transform) CopyTree(child.gameObject, map).transform.SetParentNoNotify(go.transform, false);
            return go;
        }

        // Unity copies serialized fields (public or [SerializeField]); engine classes keep their state in (backing) fields of any kind.
        static readonly Assembly s_EngineAssembly = typeof(Object).Assembly;
        internal static IEnumerable<FieldInfo> SerializedFields(Type type, bool engineAll = true)
        {
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsNotSerialized || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    if ((engineAll && t.Assembly == s_EngineAssembly) || f.IsPublic || f.IsDefined(typeof(SerializeField), true)) yield return f;
                }
        }

        static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth = 0)
        {
            foreach (var f in SerializedFields(src.GetType()))
            {
                bool engine = f.DeclaringType.Assembly == s_EngineAssembly;
                if (!engine && !IsSerializableType(f.FieldType)) continue;
                f.SetValue(dst, CloneValue(f.GetValue(src), map, depth));
            }
        }

        static bool IsSerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType());
            // A list whose element is itself a list or an array passes this check, whereas Unity's
            // serializer does not serialize nested lists or arrays.
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(t.GetGenericArguments()[0]);
            // Any struct counts as serializable here, whereas Unity serializes a custom struct
            // only when it is marked [Serializable].
            if (t.IsValueType) return true;
            return t.IsSerializable && !t.IsAbstract && !t.IsInterface && !typeof(IDictionary).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t);
        }

        static object CloneValue(object v, Dictionary<Object, Object> map, int depth)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var mapped) ? mapped : o;
                case string _: return v;
                case Delegate _: return null;
                case Array a:
                    {
                        var et = a.GetType().GetElementType();
                        var copy = Array.CreateInstance(et, typeof(Delegate).IsAssignableFrom(et) ? 0 : a.Length);
                        for (int i = 0; i < copy.Length; i++) copy.SetValue(CloneValue(a.GetValue(i), map, depth + 1), i);
                        return copy;
                    }
            }
            var type = v.GetType();
            if (type.IsValueType) return v;
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                if (!typeof(Delegate).IsAssignableFrom(type.GetGenericArguments()[0]))
                    foreach (var e in (IList)v) list.Add(CloneValue(e, map, depth + 1));
                return list;
            }
            // Serializable objects are copied only while depth is below 7; deeper ones are shared
            // with the original rather than copied, whereas Unity's serializer copies nested
            // serializable classes up to its own depth limit of 10.
            if (type.IsSerializable && depth < 7 && !(v is IDictionary) && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                var copy = Activator.CreateInstance(type, true);
                CopyFields(v, copy, map, depth + 1);
                return copy;
            }
            return v;
        }
    }

    public class UnityException : Exception
    {
        public UnityException() { }
        public UnityException(string message) : base(message) { }
    }
}
