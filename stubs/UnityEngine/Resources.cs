// Stands in for Unity's engine (UnityEngine): Resources and TextAsset — text assets read from folders (Roots), prefabs registered by the host.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        string m_Text;
        byte[] m_Bytes;
        public TextAsset() : this("") { }
        public TextAsset(string text) { m_Text = text ?? ""; }
        internal TextAsset(string name, byte[] bytes) { this.name = name; m_Bytes = bytes; }
        public string text => m_Text ?? (m_Text = new StreamReader(new MemoryStream(m_Bytes), Encoding.UTF8, true).ReadToEnd());
        public override string ToString() => text;
    }

    public static class Resources
    {
        static readonly string[] s_TextExtensions = { ".json", ".txt", ".bytes", ".csv", ".xml", "" };
        static readonly Dictionary<string, Object> s_Registered = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<string, GameObject> s_Placeholders = new Dictionary<string, GameObject>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Stand-in own: folders searched for text assets (default: 001_UI/Resources and 002_CyletixUnityNxSignal/Resources above the working or program folder).</summary>
        public static List<string> Roots { get; } = DefaultRoots();

        static List<string> DefaultRoots()
        {
            var source = typeof(Resources).Assembly.GetCustomAttributes(typeof(System.Reflection.AssemblyMetadataAttribute), false)
                .Cast<System.Reflection.AssemblyMetadataAttribute>().FirstOrDefault(a => a.Key == "SourceRoot")?.Value;
            foreach (var start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory, source ?? "/" })
                for (var d = new DirectoryInfo(start); d != null; d = d.Parent)
                    if (Directory.Exists(Path.Combine(d.FullName, "001_UI")))
                        return new List<string> { Path.Combine(d.FullName, "001_UI", "Resources"), Path.Combine(d.FullName, "002_CyletixUnityNxSignal", "Resources") };
            return new List<string>();
        }

        static string Norm(string path) => path.Replace('\\', '/').Trim('/');

        /// <summary>Stand-in own: makes an asset (a prefab GameObject, a ScriptableObject...) loadable by path; a GameObject becomes an asset (not in the scene).</summary>
        public static void Register(string path, Object asset)
        {
            s_Registered[Norm(path)] = asset;
            if (asset is GameObject go && !go.m_IsAsset) { go.m_IsAsset = true; go.RefreshActive(); }
        }
        internal static Object Registered(string path) => s_Registered.TryGetValue(Norm(path), out var a) && a ? a : null;

        internal static GameObject Placeholder(string path)
        {
            path = Norm(path);
            if (s_Placeholders.TryGetValue(path, out var go) && go) return go;
            go = GameObject.CreatePlaceholder(path.Substring(path.LastIndexOf('/') + 1));
            go.m_IsAsset = true;
            return s_Placeholders[path] = go;
        }

        /// <summary>An asset of the wanted type: the registered one, else a text asset from Roots, else a placeholder GameObject (or a component of it).</summary>
        internal static Object Find(string path, Type type, Func<string, TextAsset> text)
        {
            var a = Registered(path);
            if (a != null)
            {
                if (type.IsInstanceOfType(a)) return a;
                if (a is GameObject g && typeof(Component).IsAssignableFrom(type)) return g.GetComponent(type);
            }
            if (type.IsAssignableFrom(typeof(TextAsset)) && text?.Invoke(path) is TextAsset t) return t;
            // Unity gives null for a path that has no asset. Here a request for a GameObject or
            // Object instead gets a placeholder, and the same placeholder is returned for the same
            // path.
            if (type == typeof(GameObject) || type == typeof(Object)) return Placeholder(path);
            if (typeof(Component).IsAssignableFrom(type)) return Placeholder(path).GetComponent(type);
            return null;
        }

        static TextAsset LoadText(string path)
        {
            path = Norm(path);
            foreach (var root in Roots)
                foreach (var ext in s_TextExtensions)
                {
                    var file = Path.Combine(root, path + ext);
                    if (File.Exists(file)) return new TextAsset(Path.GetFileName(path), File.ReadAllBytes(file));
                }
            return null;
        }

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
        public static Object Load(string path, Type systemTypeInstance) => Find(path, systemTypeInstance, LoadText);

        /// <summary>Every registered asset under the folder, then the text assets of that folder and its subfolders.</summary>
        public static Object[] LoadAll(string path) => LoadAll(path, typeof(Object));
        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            var folder = Norm(path);
            var prefix = folder.Length == 0 ? "" : folder + "/";
            var found = s_Registered.Where(p => p.Key.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) && p.Value && systemTypeInstance.IsInstanceOfType(p.Value))
                .Select(p => p.Value).ToList();
            if (systemTypeInstance.IsAssignableFrom(typeof(TextAsset)))
                foreach (var root in Roots)
                {
                    var dir = Path.Combine(root, folder);
                    if (!Directory.Exists(dir)) continue;
                    foreach (var file in Directory.GetFiles(dir, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
                        if (s_TextExtensions.Contains(Path.GetExtension(file).ToLowerInvariant()))
                            found.Add(new TextAsset(Path.GetFileNameWithoutExtension(file), File.ReadAllBytes(file)));
                }
            return found.ToArray();
        }

        /// <summary>
        /// Nothing is unloaded, and the operation is already finished when it is returned, whereas
        /// Unity completes it over later frames.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { var op = new AsyncOperation(); op.Finish(); return op; }

        internal static void Reset() { s_Registered.Clear(); s_Placeholders.Clear(); }
    }
}
