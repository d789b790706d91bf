// Stands in for Unity's engine (UnityEngine): Random — seeded, thread-safe.
namespace UnityEngine
{
    public static class Random
    {
        static readonly object s_Lock = new object();
        static int s_Seed = System.Environment.TickCount;
        static System.Random s_Rng = new System.Random(s_Seed);

        public static void InitState(int seed) { lock (s_Lock) { s_Seed = seed; s_Rng = new System.Random(seed); } }
        static float Next() { lock (s_Lock) return (float)s_Rng.NextDouble(); }

        /// <summary>A float in [0, 1] (both ends included, as in Unity).</summary>
        public static float value { get { lock (s_Lock) return s_Rng.Next(0, 16777217) / 16777216f; } }
        /// <summary>min inclusive, max inclusive.</summary>
        public static float Range(float min, float max) => min + (max - min) * value;
        /// <summary>min inclusive, max exclusive (min when max &lt;= min).</summary>
        public static int Range(int min, int max) { if (max <= min) return min; lock (s_Lock) return s_Rng.Next(min, max); }
        public static Vector3 insideUnitSphere { get { Vector3 v; do v = new Vector3(Next() * 2f - 1f, Next() * 2f - 1f, Next() * 2f - 1f); while (v.sqrMagnitude > 1f); return v; } }
    }
}
