using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace BELNEZA
{
	/// <summary>
	/// Loads and caches the game's assets by their bundle path, e.g. "ui_bundle/UI/9.0_Store/9.2_Store.prefab":
	/// the leading "..._bundle" part names the bundle. When the build ships asset bundles (a ui_bundle file in the
	/// bundle folder) assets are read from the loaded bundles; otherwise each one is loaded through Resources by its
	/// path without the extension. Cached assets are TEMPORARY (dropped when LoadScene changes the scene) or PERMANENT.
	/// </summary>
	public class AssetManager : MonoBehaviour
	{
		public enum AssetStorage
		{
			TEMPORARY,
			PERMANENT
		}

		public class AssetInfo
		{
			public Object obj;
			public AssetStorage storage;
		}

		// Bundles name their assets by the lower-cased project path.
		private const string BUNDLE_ASSET_ROOT = "assets/bundles/";
		private const string BUNDLE_SUFFIX = "_bundle";

		public static AssetManager Instance { get; private set; }

		public static bool useBundles;

		private Dictionary<string, AssetInfo> _assets = new Dictionary<string, AssetInfo>();
		private Dictionary<string, AssetBundle> _bundles = new Dictionary<string, AssetBundle>();
		private HashSet<string> _bundlesLoading = new HashSet<string>();

		void Awake()
		{
			Instance = this;
			useBundles = File.Exists(Application.streamingAssetsPath + "/Bundles/ui" + BUNDLE_SUFFIX);
		}

		/// <summary>
		/// The folder of the built bundles, or without bundles the project folder they are built from.
		/// </summary>
		public string GetBundlePath()
		{
			return useBundles ? Application.streamingAssetsPath + "/Bundles/" : "Assets/Bundles/";
		}

		public IEnumerator LoadBundleAsync(string bundleName, Action onLoaded = null)
		{
			string key = bundleName.ToLowerInvariant();

			// A second request for a bundle that is still loading waits for the first one.
			while (_bundlesLoading.Contains(key))
			{
				yield return null;
			}

			if (useBundles && !_bundles.ContainsKey(key))
			{
				_bundlesLoading.Add(key);
				AssetBundleCreateRequest request = AssetBundle.LoadFromFileAsync(GetBundlePath() + key);
				yield return request;
				_bundlesLoading.Remove(key);

				if (request.assetBundle != null)
				{
					_bundles[key] = request.assetBundle;
				}
				else
				{
					UnityEngine.Debug.LogWarning("AssetManager: bundle '" + bundleName + "' could not be loaded.");
				}
			}
			else if (!useBundles)
			{
				// Assets come straight from the project; only the frame the load takes is kept.
				yield return null;
			}

			if (onLoaded != null)
			{
				onLoaded();
			}
		}

		public bool GetBundle(string bundleName, out AssetBundle bundle)
		{
			return _bundles.TryGetValue(bundleName.ToLowerInvariant(), out bundle) && bundle != null;
		}

		/// <summary>
		/// The cached asset, else the asset loaded now and cached with the given storage (PERMANENT wins
		/// over TEMPORARY). Null when the asset is missing.
		/// </summary>
		public Object LoadAsset(string path, AssetStorage storage = AssetStorage.TEMPORARY)
		{
			string key = path.ToLowerInvariant();
			AssetInfo info;
			if (_assets.TryGetValue(key, out info) && info.obj != null)
			{
				if (storage == AssetStorage.PERMANENT)
				{
					info.storage = storage;
				}

				return info.obj;
			}

			Object obj = Load(path);
			if (obj == null)
			{
				return null;
			}

			_assets[key] = new AssetInfo { obj = obj, storage = storage };
			return obj;
		}

		/// <summary>
		/// Loads over a frame (or at once when async is false) and hands the asset (or null) to the callback.
		/// </summary>
		public void LoadAsset(string path, Action<Object> onLoaded, AssetStorage storage = AssetStorage.TEMPORARY, bool async = true)
		{
			if (async)
			{
				StartCoroutine(LoadAssetRoutine(path, onLoaded, storage, true));
			}
			else if (onLoaded != null)
			{
				onLoaded(LoadAsset(path, storage));
			}
			else
			{
				LoadAsset(path, storage);
			}
		}

		/// <summary>
		/// Streamed assets (music, ambience) are large, so they are handed over without being cached.
		/// </summary>
		public void LoadStreamingAsset(string path, Action<Object> onLoaded)
		{
			StartCoroutine(LoadAssetRoutine(path + ".prefab", onLoaded, AssetStorage.TEMPORARY, false));
		}

		private IEnumerator LoadAssetRoutine(string path, Action<Object> onLoaded, AssetStorage storage, bool cache)
		{
			yield return null;

			Object obj = cache ? LoadAsset(path, storage) : Load(path);
			if (onLoaded != null)
			{
				onLoaded(obj);
			}
		}

		public void LoadAllAssetsFromBundle(string bundleName, AssetStorage storage)
		{
			List<string> names = GetAssetNamesFromBundle(bundleName, string.Empty);
			for (int i = 0; i < names.Count; i++)
			{
				LoadAsset(names[i], storage);
			}
		}

		/// <summary>
		/// Paths (as LoadAsset takes them) of the assets in a bundle, or in a folder of it when the path
		/// goes on after the bundle name ("abilities_bundle/abc/"), that end with extFilter.
		/// </summary>
		public List<string> GetAssetNamesFromBundle(string bundlePath, string extFilter)
		{
			string bundleName, folder;
			Split(bundlePath, out bundleName, out folder);
			string prefix = (bundleName + "/" + folder).ToLowerInvariant();

			List<string> candidates = new List<string>();
			AssetBundle bundle;
			if (useBundles && GetBundle(bundleName, out bundle))
			{
				foreach (string name in bundle.GetAllAssetNames())
				{
					candidates.Add(name.StartsWith(BUNDLE_ASSET_ROOT) ? name.Substring(BUNDLE_ASSET_ROOT.Length) : name);
				}
			}
			else if (!useBundles && Directory.Exists(GetBundlePath() + bundleName))
			{
				string root = GetBundlePath() + bundleName;
				foreach (string file in Directory.GetFiles(root, "*", SearchOption.AllDirectories))
				{
					if (!file.EndsWith(".meta"))
					{
						candidates.Add(bundleName + file.Substring(root.Length).Replace('\\', '/'));
					}
				}
			}

			List<string> names = new List<string>();
			for (int i = 0; i < candidates.Count; i++)
			{
				if (candidates[i].ToLowerInvariant().StartsWith(prefix)
					&& (string.IsNullOrEmpty(extFilter) || candidates[i].EndsWith(extFilter, StringComparison.OrdinalIgnoreCase)))
				{
					names.Add(candidates[i]);
				}
			}

			return names;
		}

		public AssetInfo GetLoadedAsset(string path)
		{
			AssetInfo info;
			if (_assets.TryGetValue(path.ToLowerInvariant(), out info) && info.obj != null)
			{
				return info;
			}

			return null;
		}

		public Dictionary<string, AssetInfo> GetAssets()
		{
			return _assets;
		}

		public void UnloadAsset(string path)
		{
			_assets.Remove(path.ToLowerInvariant());
		}

		/// <summary>
		/// Loads the scene's bundle, drops the TEMPORARY assets, then loads the scene (named by the last
		/// part of the path, e.g. "MainMenu_Bundle/MainMenu") in place of the current one.
		/// </summary>
		public void LoadScene(string scenePath, Action onLoaded)
		{
			StartCoroutine(LoadSceneRoutine(scenePath, onLoaded));
		}

		private IEnumerator LoadSceneRoutine(string scenePath, Action onLoaded)
		{
			string bundleName, scene;
			Split(scenePath, out bundleName, out scene);
			if (bundleName.Length > 0)
			{
				yield return StartCoroutine(LoadBundleAsync(bundleName));
			}

			List<string> temporary = new List<string>();
			foreach (KeyValuePair<string, AssetInfo> asset in _assets)
			{
				if (asset.Value.storage == AssetStorage.TEMPORARY)
				{
					temporary.Add(asset.Key);
				}
			}
			for (int i = 0; i < temporary.Count; i++)
			{
				_assets.Remove(temporary[i]);
			}

			yield return SceneManager.LoadSceneAsync(scenePath.Substring(scenePath.LastIndexOf('/') + 1));

			if (onLoaded != null)
			{
				onLoaded();
			}
		}

		private Object Load(string path)
		{
			if (useBundles)
			{
				string bundleName, asset;
				Split(path, out bundleName, out asset);
				AssetBundle bundle;
				if (!GetBundle(bundleName, out bundle))
				{
					UnityEngine.Debug.LogWarning("AssetManager: '" + path + "' asked for before its bundle was loaded.");
					return null;
				}

				return bundle.LoadAsset(BUNDLE_ASSET_ROOT + path.ToLowerInvariant());
			}

			// "ui_bundle/UI/16.0_FTUE/16.1_TitleScreen.prefab" is the resource "ui_bundle/UI/16.0_FTUE/16.1_TitleScreen".
			return Resources.Load(Regex.Replace(path, @"\.[A-Za-z]+$", string.Empty));
		}

		/// <summary>
		/// "Localization/kr_Bundle/fonts/x.asset" gives the bundle "Localization/kr_Bundle" and "fonts/x.asset".
		/// </summary>
		private static void Split(string path, out string bundleName, out string rest)
		{
			int end = path.IndexOf(BUNDLE_SUFFIX, StringComparison.OrdinalIgnoreCase);
			if (end < 0)
			{
				bundleName = string.Empty;
				rest = path;
				return;
			}

			end += BUNDLE_SUFFIX.Length;
			bundleName = path.Substring(0, end);
			rest = path.Length > end + 1 ? path.Substring(end + 1) : string.Empty;
		}
	}
}
