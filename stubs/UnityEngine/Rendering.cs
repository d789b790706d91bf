// Stand-in for Unity's rendering API: Shader, Material, Texture/Texture2D/RenderTexture/Cubemap, Sprite, Mesh, MeshFilter, Renderers,
// Graphics, GL, QualitySettings and UnityEngine.Rendering enums. Nothing is drawn; values set are kept and read back.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
    public enum ReflectionProbeUsage { Off, BlendProbes, BlendProbesAndSkybox, Simple }
}

namespace UnityEngine
{
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Default = 7 }
    public enum CubemapFace { Unknown = -1, PositiveX, NegativeX, PositiveY, NegativeY, PositiveZ, NegativeZ }

    /// <summary>Named property bags, shared by Shader globals and Material.</summary>
    internal class PropertyBag
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();
        internal readonly HashSet<string> Keywords = new HashSet<string>();
        internal T Get<T>(string name) => Values.TryGetValue(name, out var v) && v is T t ? t : default;
    }

    public class Shader : Object
    {
        private static readonly PropertyBag Globals = new PropertyBag();
        /// <summary>Shaders are engine assets that are not here: every name finds a blank shader of that name.</summary>
        public static Shader Find(string name) => new Shader { name = name };
        public static void EnableKeyword(string keyword) { lock (Globals) Globals.Keywords.Add(keyword); }
        public static void DisableKeyword(string keyword) { lock (Globals) Globals.Keywords.Remove(keyword); }
        public static bool IsKeywordEnabled(string keyword) { lock (Globals) return Globals.Keywords.Contains(keyword); }
        public static void SetGlobalColor(string name, Color value) => SetGlobal(name, value);
        public static void SetGlobalVector(string name, Vector4 value) => SetGlobal(name, value);
        public static void SetGlobalFloat(string name, float value) => SetGlobal(name, value);
        public static void SetGlobalMatrix(string name, Matrix4x4 value) => SetGlobal(name, value);
        public static void SetGlobalTexture(string name, Texture value) => SetGlobal(name, value);
        private static void SetGlobal(string name, object value) { lock (Globals) Globals.Values[name] = value; }
    }

    public class Material : Object
    {
        private readonly PropertyBag _props = new PropertyBag();
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source) { shader = source.shader; name = source.name; _props.Values.AddRange(source._props.Values); _props.Keywords.UnionWith(source._props.Keywords); }
        private Material() { }

        public Shader shader { get; set; }

        /// <summary>A property exists once it has been set (the shader's own property list is not here).</summary>
        public bool HasProperty(string name) => _props.Values.ContainsKey(name);
        public void EnableKeyword(string keyword) => _props.Keywords.Add(keyword);
        public void DisableKeyword(string keyword) => _props.Keywords.Remove(keyword);
        public bool IsKeywordEnabled(string keyword) => _props.Keywords.Contains(keyword);
        public void SetFloat(string name, float value) => _props.Values[name] = value;
        public float GetFloat(string name) => _props.Get<float>(name);
        public void SetColor(string name, Color value) => _props.Values[name] = value;
        public Color GetColor(string name) => _props.Get<Color>(name);
        public void SetVector(string name, Vector4 value) => _props.Values[name] = value;
        public void SetTexture(string name, Texture value) => _props.Values[name] = value;
    }

    internal static class DictionaryExtensions
    {
        internal static void AddRange<K, V>(this Dictionary<K, V> d, Dictionary<K, V> from) { foreach (var kv in from) d[kv.Key] = kv.Value; }
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
    }

    /// <summary>Keeps its pixels (SetPixels) or the encoded image it was loaded from; LoadImage reads the size from PNG/JPEG headers.</summary>
    public class Texture2D : Texture
    {
        private Color[] _pixels;
        private byte[] _encoded;

        public Texture2D(int width, int height) { this.width = width; this.height = height; }

        public void SetPixels(Color[] colors) { _pixels = (Color[])colors.Clone(); _encoded = null; }
        private Color[] GetPixels() => _pixels != null ? (Color[])_pixels.Clone() : new Color[width * height];
        /// <summary>
        /// Apply does nothing here. In Unity it uploads pixel changes to the GPU, but here
        /// SetPixels has already stored them.
        /// </summary>
        public void Apply() { }

        public bool LoadImage(byte[] data)
        {
            if (data == null || !TryReadSize(data, out int w, out int h)) return false;
            // Only the header is read and no pixels are decoded. EncodeToPNG then returns these
            // same bytes, whereas Unity would encode the decoded image again.
            width = w; height = h; _encoded = (byte[])data.Clone(); _pixels = null;
            return true;
        }

        /// <summary>The image it was loaded from, or its pixels written as a PNG (RGBA, no filter).</summary>
        public byte[] EncodeToPNG()
        {
            if (_encoded != null) return (byte[])_encoded.Clone();
            var px = GetPixels();
            var raw = new MemoryStream();
            for (int y = height - 1; y >= 0; y--)
            {
                raw.WriteByte(0);
                for (int x = 0; x < width; x++) { Color32 c = px[y * width + x]; raw.WriteByte(c.r); raw.WriteByte(c.g); raw.WriteByte(c.b); raw.WriteByte(c.a); }
            }
            var z = new MemoryStream();
            using (var zs = new ZLibStream(z, CompressionLevel.Optimal, true)) raw.WriteTo(zs);
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            var ihdr = new byte[13];
            BigEndian(ihdr, 0, width); BigEndian(ihdr, 4, height); ihdr[8] = 8; ihdr[9] = 6;
            Chunk(png, "IHDR", ihdr); Chunk(png, "IDAT", z.ToArray()); Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        private static void BigEndian(byte[] b, int at, int v) { b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v; }

        private static void Chunk(Stream s, string type, byte[] data)
        {
            var head = new byte[8]; BigEndian(head, 0, data.Length);
            for (int i = 0; i < 4; i++) head[4 + i] = (byte)type[i];
            uint crc = 0xFFFFFFFF;
            foreach (var b in new ArraySegment<byte>(head, 4, 4)) crc = Crc(crc, b);
            foreach (var b in data) crc = Crc(crc, b);
            var tail = new byte[4]; BigEndian(tail, 0, (int)~crc);
            s.Write(head); s.Write(data); s.Write(tail);
        }

        private static uint Crc(uint crc, byte b)
        {
            crc ^= b;
            for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
            return crc;
        }

        private static bool TryReadSize(byte[] d, out int w, out int h)
        {
            w = h = 0;
            if (d.Length >= 24 && d[0] == 137 && d[1] == 80 && d[2] == 78 && d[3] == 71)
            {
                w = d[16] << 24 | d[17] << 16 | d[18] << 8 | d[19]; h = d[20] << 24 | d[21] << 16 | d[22] << 8 | d[23];
                return true;
            }
            if (d.Length >= 4 && d[0] == 0xFF && d[1] == 0xD8)
            {
                for (int i = 2; i + 9 < d.Length;)
                {
                    if (d[i] != 0xFF) { i++; continue; }
                    byte m = d[i + 1];
                    if (m == 0xD8 || m == 0x01 || (m >= 0xD0 && m <= 0xD7) || m == 0xFF) { i += m == 0xFF ? 1 : 2; continue; }
                    if (m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC)
                    {
                        h = d[i + 5] << 8 | d[i + 6]; w = d[i + 7] << 8 | d[i + 8];
                        return true;
                    }
                    i += 2 + (d[i + 2] << 8 | d[i + 3]);
                }
            }
            return false;
        }
    }

    public class RenderTexture : Texture
    {
        private bool _created;
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) { this.width = width; this.height = height; this.format = format; }
        public RenderTextureFormat format { get; set; }
        public int antiAliasing { get; set; } = 1;
        public bool useMipMap { get; set; }
        /// <summary>
        /// Each call makes a new texture, whereas Unity hands out textures from a pool and may
        /// reuse one of the same size and format.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format) => new RenderTexture(width, height, depthBuffer, format);
        public static void ReleaseTemporary(RenderTexture temp) { if (temp != null) temp.Release(); }
        public bool Create() => _created = true;
        public bool IsCreated() => _created;
        public void Release() => _created = false;
    }

    public class Cubemap : Texture
    {
        public Cubemap(int width, TextureFormat format, bool mipChain) { this.width = height = width; }
        /// <summary>
        /// The colour is dropped, whereas Unity stores it in the face, where it waits for Apply.
        /// </summary>
        public void SetPixel(CubemapFace face, int x, int y, Color color) { }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect, pivot = pivot, name = texture != null ? texture.name : "" };
    }

    public class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Vector3[] normals { get; set; } = new Vector3[0];
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    /// <summary>Keeps its materials; <c>material</c>/<c>materials</c> give per-renderer copies as in Unity (a blank material when none is set).</summary>
    public class Renderer : Component
    {
        private Material[] _shared = new Material[0];
        private bool _instanced;

        public bool enabled { get; set; } = true;
        public bool receiveShadows { get; set; } = true;
        public Rendering.ShadowCastingMode shadowCastingMode { get; set; } = Rendering.ShadowCastingMode.On;
        public Rendering.ReflectionProbeUsage reflectionProbeUsage { get; set; } = Rendering.ReflectionProbeUsage.BlendProbes;
        public int lightmapIndex { get; set; } = -1;
        public Vector4 lightmapScaleOffset { get; set; } = new Vector4(1, 1, 0, 0);
        /// <summary>
        /// This is always the identity matrix, whereas Unity gives the inverse of the renderer's
        /// transform matrix.
        /// </summary>
        public Matrix4x4 worldToLocalMatrix => Matrix4x4.identity;

        public Material[] sharedMaterials { get => (Material[])_shared.Clone(); set { _shared = value != null ? (Material[])value.Clone() : new Material[0]; _instanced = false; } }

        public Material material
        {
            get { var m = materials; return m.Length > 0 ? m[0] : null; }
            set { sharedMaterials = new[] { value }; _instanced = true; }
        }

        public Material[] materials
        {
            get
            {
                if (_shared.Length == 0) _shared = new[] { new Material((Shader)null) };
                if (!_instanced) { for (int i = 0; i < _shared.Length; i++) if (_shared[i] != null) _shared[i] = new Material(_shared[i]); _instanced = true; }
                return (Material[])_shared.Clone();
            }
            set { sharedMaterials = value; _instanced = true; }
        }
    }

    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer
    {
    }
    public class ParticleSystemRenderer : Renderer
    {
        public float lengthScale { get; set; } = 2f;
    }
    public class ParticleRenderer : Renderer { }

    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass = -1) { }
    }

    public static class GL
    {
        /// <summary>
        /// The matrix is returned unchanged, whereas Unity adjusts it to the graphics API's
        /// conventions for depth range and, when rendering into a texture, vertical flip.
        /// </summary>
        public static Matrix4x4 GetGPUProjectionMatrix(Matrix4x4 proj, bool renderIntoTexture) => proj;
    }

    public static class QualitySettings
    {
        /// <summary>
        /// These six names are fixed here, whereas Unity reads the level names from the project's
        /// quality settings.
        /// </summary>
        public static string[] names => new[] { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
        public static int antiAliasing { get; set; }
        private static int _level = 3;
        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) => _level = Mathf.Clamp(index, 0, names.Length - 1);
    }
}
