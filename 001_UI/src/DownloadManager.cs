    /*
     * Downloads images through UnityWebRequest and turns them into centred, full-size sprites,
     * either handed to a callback or assigned to a UI Image. One instance is found or created on
     * first access to Instance, and the downloads run as coroutines on it. Relative ids are joined
     * to a fixed base URL unless fullPath is set. Only the callback path uses the texture cache,
     * which is keyed by file name.
     */
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine.Networking;
    using UnityEngine;
    using UnityEngine.UI;
    using System;
    using System.IO;

    public class DownloadManager : MonoBehaviour
    {
        // Singleton object of DownloadManager
    private static DownloadManager _instance;
    /// <summary>
    /// Reuses a scene object named DownloadManager if one exists, and that object must then carry
    /// this component; otherwise it creates one that is not saved in the editor.
    /// </summary>
    public static DownloadManager Instance
    {
        get
        {
            if (_instance == null)
            {
                GameObject go = GameObject.Find("DownloadManager");

                if (go == null)
                {
                    go = new GameObject("DownloadManager");
                    go.hideFlags = HideFlags.DontSaveInEditor;
                    _instance = go.AddComponent<DownloadManager>();
                }
                else
                {
                    _instance = go.GetComponent<DownloadManager>();
                }
            }

            return _instance;
        }
    }

        #region Request Download Sprite
        // Download an image and assign the resulting sprite.
        public void DownloadTextureToSprite(string imageId, Action<Sprite> onSpriteDownloaded, bool fullPath=false, bool useCache=true)
        {
            // onSpriteDownloaded gets null on any download failure, so callers must handle a null
            // sprite.
            StartCoroutine(TextureToImageRoutine(imageId, onSpriteDownloaded, fullPath, useCache));
        }

        IEnumerator TextureToImageRoutine(string imageId, Action<Sprite> onSpriteDownloaded, bool fullPath, bool useCache)
        {
            string url = imageId;
            if (!fullPath)
            {
                url = OZ_URL + imageId;               
            }

            // The cache key is only the file name, so "a/icon.png" and "b/icon.png" share one
            // entry. useCache controls only reading, since a fresh download is always saved.
            Texture2D tex = useCache ? CacheManager.Instance.LoadTexture(Path.GetFileName(imageId)) : null;
            // www stays null on a cache hit, which is why it is checked before the final Dispose.
            UnityWebRequest www = null; 

            if (tex == null)
            {
                Debug.LogError("DownloadManager: Downloading texture: " + imageId);

                www = UnityWebRequestTexture.GetTexture(url);
                // Wait

                yield return www.Send();        

                // Debug any download errors
                if (www.isNetworkError || www.isHttpError)
                {        

	                // Network and HTTP errors are caught here; only successful responses go on to
	                // GetContent.
	                Debug.LogError("Error in www for image: " + www.error + ", " + imageId);
                    if (onSpriteDownloaded != null)
                        onSpriteDownloaded(null);

                    // The request is disposed on every exit path, including both early breaks.
                    www.Dispose();
                    
                    yield break;
                }

                tex = DownloadHandlerTexture.GetContent(www);

                if (tex == null)
                {
                    Debug.LogError("Texture is null: " + imageId);

                    if (onSpriteDownloaded != null)
                        onSpriteDownloaded(null);

                    www.Dispose();

                    yield break;
                }
                    
                // Clamp stops the texture from repeating past its edges.
                tex.wrapMode = TextureWrapMode.Clamp;
                CacheManager.Instance.SaveTextureToCache(tex, Path.GetFileName(imageId));
            }

            // Get the texture
            
            Rect rect = new Rect(0, 0, tex.width, tex.height);
            // The sprite covers the whole texture, with its pivot at the centre.
            Vector2 pivot = new Vector2(0.5f, 0.5f);
            Sprite sp = Sprite.Create(tex, rect, pivot);

            // Display it
            if (onSpriteDownloaded != null)
                onSpriteDownloaded(sp);

            if (www != null)
                www.Dispose();
        }

        static string OZ_URL = "https://gamedata.example/news/";
        #endregion

        #region Request Image  Download
        // Download an image and assign the resulting sprite.
        public void DownloadTextureToImage(string imageId, Image image, bool fullPath=false)
        {
            // Unlike the sprite path, this never reads or writes the cache and reports no failure
            // to the caller; on error the Image is left unchanged.
            StartCoroutine(TextureToImageRoutine(imageId, image, fullPath));
        }

        /// <summary>
        /// Overload of the sprite routine, told apart by its Image parameter.
        /// </summary>
        IEnumerator TextureToImageRoutine(string imageId, Image image, bool fullPath)
        {
            // Start a download of the given URL
            string url = imageId;
            if (!fullPath)
            {
                url = OZ_URL + imageId;
            }

            UnityWebRequest www = UnityWebRequestTexture.GetTexture(url);
            // Wait

            yield return www.Send();        

            // Debug any download errors
            if (www.isNetworkError || www.isHttpError)
            {        

	            Debug.LogError("Error in www for image: " + www.error + ", " + imageId);

                www.Dispose();
                    
                yield break;
            }

            Texture2D tex = DownloadHandlerTexture.GetContent(www);

            if (tex == null)
            {
                Debug.LogError("Texture is null: " + imageId);

                www.Dispose();

                yield break;
            }
                    
            tex.wrapMode = TextureWrapMode.Clamp;
            
            if (image == null)
            {
                www.Dispose();

                // Yield break on empty image. This is very rare case when Image is
                // destroyed while texture being loaded
                yield break;
            }    

            Rect rect = new Rect(0, 0, tex.width, tex.height);
            Vector2 pivot = new Vector2(0.5f, 0.5f);
            Sprite sp = Sprite.Create(tex, rect, pivot);
            image.sprite = sp;

            www.Dispose();
        }
        #endregion
    }
