// Stands in for Unity's engine (UnityEngine): AssetBundle — no bundles here: an asset is the one registered (Resources.Register) under its name, else a blank placeholder.
using System;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle { get; internal set; }
    }

    public class AssetBundle : Object
    {
        internal AssetBundle(string name) { this.name = name; }

        static T Done<T>(T op) where T : AsyncOperation { op.Finish(); return op; }
        public static AssetBundle LoadFromFile(string path) => new AssetBundle(Path.GetFileName(path));
        public static AssetBundleCreateRequest LoadFromFileAsync(string path) => Done(new AssetBundleCreateRequest { assetBundle = LoadFromFile(path) });

        /// <summary>A bundle that is not here holds every asset asked for (as a placeholder unless registered).</summary>
        public bool Contains(string name) => true;
        public Object LoadAsset(string name) => LoadAsset(name, typeof(Object));
        public Object LoadAsset(string name, Type type)
        {
            var key = Resources.Registered(name) != null ? name : Path.GetFileNameWithoutExtension(name);
            return Resources.Find(key, type, null);
        }
        public string[] GetAllAssetNames() => new string[0];
    }
}
