// Stands in for Unity's engine (UnityEngine): Transform hierarchy and maths, RectTransform (data only).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum Space { World = 0, Self = 1 }

    public class Transform : Component, IEnumerable
    {
        internal Transform m_Parent;
        internal readonly List<Transform> m_Children = new List<Transform>();
        Vector3 m_LocalPosition, m_LocalScale = Vector3.one;
        Quaternion m_LocalRotation = Quaternion.identity;

        internal Transform() { }

        public Vector3 localPosition { get => m_LocalPosition; set => m_LocalPosition = value; }
        public Quaternion localRotation { get => m_LocalRotation; set => m_LocalRotation = value; }
        public Vector3 localScale { get => m_LocalScale; set => m_LocalScale = value; }
        public Vector3 localEulerAngles { get => m_LocalRotation.eulerAngles; set => m_LocalRotation = Quaternion.Euler(value); }
        public Vector3 position
        {
            get => m_Parent == null ? m_LocalPosition : m_Parent.TransformPoint(m_LocalPosition);
            set => m_LocalPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation;
            set => m_LocalRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 lossyScale => m_Parent == null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale);
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 up { get => rotation * Vector3.up; set => rotation = Quaternion.FromToRotation(Vector3.up, value); }

        public Vector3 TransformPoint(Vector3 p)
        {
            var v = m_LocalPosition + m_LocalRotation * Vector3.Scale(m_LocalScale, p);
            return m_Parent == null ? v : m_Parent.TransformPoint(v);
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var v = Quaternion.Inverse(m_LocalRotation) * ((m_Parent == null ? p : m_Parent.InverseTransformPoint(p)) - m_LocalPosition);
            return new Vector3(Div(v.x, m_LocalScale.x), Div(v.y, m_LocalScale.y), Div(v.z, m_LocalScale.z));
        }
        static float Div(float a, float b) => b == 0f ? 0f : a / b;
        public Vector3 TransformDirection(Vector3 d) => rotation * d;

        public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);
        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            var dir = worldPosition - position;
            if (dir.sqrMagnitude > 1e-10f) rotation = Quaternion.LookRotation(dir, worldUp);
        }
        public void Rotate(Vector3 eulers) => Rotate(eulers, Space.Self);
        public void Rotate(Vector3 eulers, Space relativeTo)
        {
            var q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) m_LocalRotation = m_LocalRotation * q; else rotation = q * rotation;
        }

        // ---- hierarchy ----
        public Transform parent { get => m_Parent; set => SetParent(value, true); }
        public Transform root { get { var t = this; while (t.m_Parent != null) t = t.m_Parent; return t; } }
        public int childCount => m_Children.Count;
        public void SetParent(Transform parent) => SetParent(parent, true);
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            bool was = gameObject.activeInHierarchy;
            SetParentNoNotify(parent, worldPositionStays);
            if (was != gameObject.activeInHierarchy) gameObject.RefreshActive();
        }
        internal void SetParentNoNotify(Transform parent, bool worldPositionStays)
        {
            if (parent == m_Parent) return;
            for (var t = parent; t != null; t = t.m_Parent)
                if (t == this) { Debug.LogError("SetParent: the new parent is a child of " + name); return; }
            Vector3 pos = position, scale = lossyScale; Quaternion rot = rotation;
            if (parent == null) gameObject.m_Scene = root.gameObject.m_Scene;
            m_Parent?.m_Children.Remove(this);
            m_Parent = parent;
            parent?.m_Children.Add(this);
            if (!worldPositionStays) return;
            position = pos; rotation = rot;
            var ps = parent == null ? Vector3.one : parent.lossyScale;
            m_LocalScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
        }
        public Transform GetChild(int index)
        {
            if (index < 0 || index >= m_Children.Count) throw new UnityException("Transform child out of bounds");
            return m_Children[index];
        }
        /// <summary>Finds a child by name, or by a path of names separated by '/' (inactive children too).</summary>
        public Transform Find(string path)
        {
            var t = this;
            foreach (var part in path.Split('/'))
            {
                if (part.Length == 0) continue;
                var found = t.m_Children.FirstOrDefault(c => c.name == part);
                // A name that matches no child of a placeholder object that is not an asset is
                // made into a new blank placeholder child, so the lookup succeeds and the
                // hierarchy grows. Unity's Find never creates objects: it returns null as soon as
                // no child has that name.
                if (found == null && t.gameObject.m_IsPlaceholder && !t.gameObject.m_IsAsset)
                {
                    // Blank art: a placeholder's child asked for by name is a blank placeholder too.
                    var child = GameObject.CreatePlaceholder(part);
                    child.transform.SetParent(t, false);
                    found = child.transform;
                }
                t = found;
                if (t == null) return null;
            }
            return t;
        }
        List<Transform> Siblings => m_Parent != null ? m_Parent.m_Children : null;
        public int GetSiblingIndex() => Siblings?.IndexOf(this) ?? GameObject.SceneObjects().Where(g => g.transform.m_Parent == null).ToList().IndexOf(gameObject);
        public void SetSiblingIndex(int index)
        {
            var s = Siblings;
            // A root transform keeps its place here, because only children are reordered. Unity's
            // SetSiblingIndex also moves a root object among the root objects of its scene.
            if (s == null) return;
            s.Remove(this);
            s.Insert(Mathf.Clamp(index, 0, s.Count), this);
        }
        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
        /// <summary>
        /// The children are enumerated from a copy of the list, so reparenting or destroying
        /// children inside a foreach loop here neither skips nor repeats any child. Unity's
        /// enumerator reads the live child list by index.
        /// </summary>
        public IEnumerator GetEnumerator() => m_Children.ToList().GetEnumerator();

        internal virtual void CopyLocalFrom(Transform src)
        {
            m_LocalPosition = src.m_LocalPosition; m_LocalRotation = src.m_LocalRotation; m_LocalScale = src.m_LocalScale;
        }
    }

    /// <summary>Layout data of a UI object; values are kept, no layout is computed.</summary>
    public sealed class RectTransform : Transform
    {
        internal RectTransform() { }

        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
        public Vector2 anchoredPosition { get; set; }
        public Vector3 anchoredPosition3D { get => new Vector3(anchoredPosition.x, anchoredPosition.y, localPosition.z); set { anchoredPosition = value; localPosition = new Vector3(localPosition.x, localPosition.y, value.z); } }
        /// <summary>
        /// The size is sizeDelta alone, as if both anchors sat at one point. In Unity, a stretched
        /// rect's size also adds the parent's size times (anchorMax - anchorMin).
        /// </summary>
        public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);
        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set { var d = value - offsetMin; sizeDelta -= d; anchoredPosition += Vector2.Scale(d, Vector2.one - pivot); }
        }
        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set { var d = value - offsetMax; sizeDelta += d; anchoredPosition += Vector2.Scale(d, pivot); }
        }
        public void GetLocalCorners(Vector3[] corners)
        {
            var r = rect;
            corners[0] = new Vector3(r.xMin, r.yMin); corners[1] = new Vector3(r.xMin, r.yMax);
            corners[2] = new Vector3(r.xMax, r.yMax); corners[3] = new Vector3(r.xMax, r.yMin);
        }
        public void GetWorldCorners(Vector3[] corners)
        {
            GetLocalCorners(corners);
            for (int i = 0; i < 4; i++) corners[i] = TransformPoint(corners[i]);
        }

        internal override void CopyLocalFrom(Transform src)
        {
            base.CopyLocalFrom(src);
            if (src is RectTransform r) { anchorMin = r.anchorMin; anchorMax = r.anchorMax; pivot = r.pivot; sizeDelta = r.sizeDelta; anchoredPosition = r.anchoredPosition; }
        }
    }
}
