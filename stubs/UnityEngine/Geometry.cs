// Stand-in for Unity's Matrix4x4, Bounds, Plane, Ray and LayerMask value types (real arithmetic).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Column-major 4x4 matrix as in Unity (fields mRC).</summary>
    [Serializable]
    public struct Matrix4x4
    {
        // Unity's sixteen fields in column order: the indexer reads them by their layout, so each stays.
        public float m00, m10, m20, m30, m01, m11, m21, m31, m02, m12, m22, m32, m03, m13, m23, m33;

        public static Matrix4x4 zero => default;
        public static Matrix4x4 identity => new Matrix4x4 { m00 = 1, m11 = 1, m22 = 1, m33 = 1 };

        public unsafe float this[int index]
        {
            get { if ((uint)index > 15) throw new IndexOutOfRangeException(); fixed (float* p = &m00) return p[index]; }
            set { if ((uint)index > 15) throw new IndexOutOfRangeException(); fixed (float* p = &m00) p[index] = value; }
        }
        public float this[int row, int column] { get => this[row + column * 4]; set => this[row + column * 4] = value; }

        public void SetRow(int index, Vector4 row) { this[index, 0] = row.x; this[index, 1] = row.y; this[index, 2] = row.z; this[index, 3] = row.w; }

        public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b)
        {
            var r = new Matrix4x4();
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    r[i, j] = a[i, 0] * b[0, j] + a[i, 1] * b[1, j] + a[i, 2] * b[2, j] + a[i, 3] * b[3, j];
            return r;
        }
    }

    [Serializable]
    public struct Bounds
    {
        public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size * 0.5f; }
        public Vector3 center { get; set; }
        public Vector3 extents { get; set; }
        public Vector3 size { get => extents * 2f; set => extents = value * 0.5f; }
        public Vector3 max => center + extents;
    }

    public struct Ray
    {
        private Vector3 _direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; _direction = direction.normalized; }
        public Vector3 origin { get; set; }
        public Vector3 direction { get => _direction; set => _direction = value.normalized; }
        public Vector3 GetPoint(float distance) => origin + _direction * distance;
    }

    public struct Plane
    {
        public Plane(Vector3 inNormal, Vector3 inPoint) { normal = inNormal.normalized; distance = -Vector3.Dot(normal, inPoint); }
        public Vector3 normal { get; set; }
        public float distance { get; set; }

        public bool Raycast(Ray ray, out float enter)
        {
            float vdot = Vector3.Dot(ray.direction, normal), ndot = -Vector3.Dot(ray.origin, normal) - distance;
            if (Mathf.Approximately(vdot, 0f)) { enter = 0f; return false; }
            enter = ndot / vdot;
            return enter > 0f;
        }
    }

    /// <summary>Unity's built-in layers; any other name gets the next free user layer (8..31) the first time it is asked for.</summary>
    public struct LayerMask
    {
        private static readonly Dictionary<string, int> Layers = new Dictionary<string, int>
        { ["Default"] = 0, ["TransparentFX"] = 1, ["Ignore Raycast"] = 2, ["Water"] = 4, ["UI"] = 5 };

        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            lock (Layers)
            {
                if (Layers.TryGetValue(layerName, out int l)) return l;
                // With the five built-in entries in the table, the first unknown name gets 5 + 3 =
                // 8, the next gets 9, and so on; Unity instead returns -1 for any name not set in
                // the project's layer settings.
                int next = Layers.Count + 3;
                if (next > 31) return -1;
                return Layers[layerName] = next;
            }
        }
    }
}
