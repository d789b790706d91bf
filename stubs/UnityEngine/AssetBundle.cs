// Stands in for Unity's engine (UnityEngine): AssetBundle — no bundles here: an asset is the one registered (Resources.Register) under its name, else a blank placeholder.
using System;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class AssetBundleRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
        public Object[] allAssets { get; internal set; }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle { get; internal set; }
    }

    public class AssetBundle : Object
    {
        internal AssetBundle(string name) { this.name = name; }

        static T Done<T>(T op) where T : AsyncOperation { op.Finish(); return op; }
        public static AssetBundle LoadFromFile(string path) => new AssetBundle(Path.GetFileName(path));
        public static AssetBundle LoadFromFile(string path, uint crc) => LoadFromFile(path);
        public static AssetBundle LoadFromFile(string path, uint crc, ulong offset) => LoadFromFile(path);
        public static AssetBundleCreateRequest LoadFromFileAsync(string path) => Done(new AssetBundleCreateRequest { assetBundle = LoadFromFile(path) });
        public static AssetBundleCreateRequest LoadFromFileAsync(string path, uint crc) => LoadFromFileAsync(path);
        public static AssetBundleCreateRequest LoadFromFileAsync(string path, uint crc, ulong offset) => LoadFromFileAsync(path);
        public static AssetBundle LoadFromMemory(byte[] binary) => new AssetBundle("memory");
        public static AssetBundleCreateRequest LoadFromMemoryAsync(byte[] binary) => Done(new AssetBundleCreateRequest { assetBundle = LoadFromMemory(binary) });

        /// <summary>A bundle that is not here holds every asset asked for (as a placeholder unless registered).</summary>
        public bool Contains(string name) => true;
        public Object LoadAsset(string name) => LoadAsset(name, typeof(Object));
        public T LoadAsset<T>(string name) where T : Object => LoadAsset(name, typeof(T)) as T;
        public Object LoadAsset(string name, Type type)
        {
            var key = Resources.Registered(name) != null ? name : Path.GetFileNameWithoutExtension(name);
            return Resources.Find(key, type, null);
        }
        public AssetBundleRequest LoadAssetAsync(string name) => LoadAssetAsync(name, typeof(Object));
        public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object => LoadAssetAsync(name, typeof(T));
        public AssetBundleRequest LoadAssetAsync(string name, Type type)
        {
            var a = LoadAsset(name, type);
            return Done(new AssetBundleRequest { asset = a, allAssets = a != null ? new[] { a } : new Object[0] });
        }
        public Object[] LoadAllAssets() => new Object[0];
        public T[] LoadAllAssets<T>() where T : Object => new T[0];
        public string[] GetAllAssetNames() => new string[0];
        public string[] GetAllScenePaths() => new string[0];
        public void Unload(bool unloadAllLoadedObjects) => m_Destroyed = true;
        public static void UnloadAllAssetBundles(bool unloadAllObjects) { }
    }
}
