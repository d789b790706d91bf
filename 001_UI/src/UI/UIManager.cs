/*
 * Static helpers that load UI prefabs and sprites through the asset manager. Relative paths get a
 * "ui_bundle/" prefix and every path gets ".prefab" appended, so "Shop/Item" becomes
 * "ui_bundle/Shop/Item.prefab". The prefab loaders return either the loaded asset or an
 * instantiated clone. The sprite loaders expect the prefab to carry an Image component and return
 * its sprite. PrefabExists checks the UI bundle or the file system, depending on whether bundles
 * are in use.
 */
using UnityEngine;
using System;

using System.Collections.Generic;
using static BELNEZA.AssetManager;
using BELNEZA;

using BundleTable = System.Collections.Generic.Dictionary<string, UnityEngine.AssetBundle>;

namespace UI
{
    public class UIManager
    {
        #region UIManager-API

        /// <summary>
        /// Same as LoadPrefab, but uses fullPath as given without the "ui_bundle/" prefix, so it
        /// can reach prefabs outside the UI bundle.
        /// </summary>
        public static GameObject LoadPrefabAbsolute(string fullPath, bool instantiate = true, bool log = true, AssetStorage storage = AssetStorage.TEMPORARY)
        {
            GameObject prefab = AssetManager.Instance.LoadAsset(fullPath + ".prefab", storage) as GameObject;
            if (prefab == null)
            {
                if (log)
                {
                    BELNEZA.Debug.LogError(string.Format("'{0}' Prefab not found.", fullPath));
                }
                return null;
            }
            
            // With instantiate false the caller gets the loaded asset itself, not a scene copy.
            if (instantiate)
            {
                GameObject clone = (GameObject)GameObject.Instantiate(prefab);
                return clone;
            }

            return prefab;
        }
        /// <summary>
        /// Get the prefab from disk
        /// </summary>
        /// <param name="fullPath"> The path to the prefab</param>
        /// <param name="instantiate">do you wish for Instantiate call be made?</param>
        /// <param name="log">should errors be logged while we loading.</param>
        /// <returns> A prefab </returns>
        public static GameObject LoadPrefab(string fullPath, bool instantiate = true, bool log = true, AssetStorage storage = AssetStorage.TEMPORARY)
        {
            GameObject prefab = AssetManager.Instance.LoadAsset("ui_bundle/" + fullPath + ".prefab", storage) as GameObject;
            if (prefab == null) 
            {
                 if (log)
                {
                   BELNEZA.Debug.LogError(string.Format("'{0}' Prefab not found.", fullPath));
                }
                 return null;
            }
            
            if (instantiate)
            {
                GameObject clone = (GameObject)GameObject.Instantiate(prefab);
                return clone;
            }

            return prefab;
        }

        /// <summary>
        /// The callback receives null when the load fails, and the callback itself may be null. The
        /// "Prefab not found" log follows the log flag, as in LoadPrefab.
        /// </summary>
        public static void LoadPrefabAsync(string fullPath, Action<GameObject> callback, bool instantiate = true, bool log = true, AssetStorage storage = AssetStorage.TEMPORARY)
        {
            AssetManager.Instance.LoadAsset("ui_bundle/" + fullPath + ".prefab", (loadedObj) => 
            {
                if (loadedObj == null)
                {
                    if (log)
                    {
                        BELNEZA.Debug.LogError(string.Format("'{0}' Prefab not found.", fullPath));
                    }
                    if (callback != null)
                    {
                        callback(null);
                    }
                    return;
                }

                if (instantiate)
                {
                    GameObject go = UnityEngine.Object.Instantiate(loadedObj) as GameObject;
                    if (callback != null)
                    {
                        callback(go);
                    }
                }
                else
                {
                    if (callback != null)
                    {
                        callback(loadedObj as GameObject);
                    }
                }
            }, storage);
        }

        /// <summary>
        /// Sprites are stored as prefabs with an Image component. A missing prefab or Image gives
        /// null with no log. Passing absolute true skips the "ui_bundle/" prefix.
        /// </summary>
        public static Sprite LoadSprite(string fullPath, bool absolute = false, AssetStorage storage = AssetStorage.TEMPORARY)
        {
            string path = (absolute) ? string.Empty : "ui_bundle/";
            GameObject prefab = AssetManager.Instance.LoadAsset(path + fullPath + ".prefab", storage) as GameObject;
            if (prefab == null)
            {
                return null;
            }

            var image = prefab.GetComponent<UnityEngine.UI.Image>();
            if (image == null)
            {
                return null;
            }

            return image.sprite;
        }

        /// <summary>
        /// Unlike LoadPrefabAsync, this calls the callback without a null check, so callers must
        /// pass one. No storage argument is forwarded to the asset manager.
        /// </summary>
        public static void LoadSpriteAsync(string fullPath, Action<Sprite> callback, bool absolute = false)
        {
            string path = (absolute) ? string.Empty : "ui_bundle/";
            AssetManager.Instance.LoadAsset(path + fullPath + ".prefab", (loadedObj) =>
                                            {
                if (loadedObj == null)
                {
                    callback(null);
                    return;
                }

                var prefab = loadedObj as GameObject;

                var image = prefab.GetComponent<UnityEngine.UI.Image>();
                if (image == null)
                {
                    callback(null);
                    return;
                }

                callback(image.sprite);
            });
        }
		
		/// <summary>
		/// Reports whether a UI prefab exists without loading it.
		/// </summary>
		public static bool PrefabExists(string fullPath)
		{
			if (AssetManager.useBundles)
            {
                AssetBundle bundle = null;
                AssetManager.Instance.GetBundle("ui_bundle", out bundle);
                // Bundle asset names are checked in lower case under "assets/bundles/ui_bundle/",
                // so "Shop/Item" is looked up as "assets/bundles/ui_bundle/shop/item.prefab". A
                // missing bundle gives false.
                var tempPath = "assets/bundles/ui_bundle/" + fullPath.ToLower() + ".prefab";
                if (bundle != null && bundle.Contains(tempPath))
                {
                    return true;
                }
                return false;
			}
			// Without bundles, the path keeps its original case and is checked on disk under the
			// asset manager's bundle path.
			return System.IO.File.Exists(AssetManager.Instance.GetBundlePath() + "ui_bundle/" + fullPath + ".prefab");
		}

        #endregion
    }
}
