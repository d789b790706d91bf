/*
 * Caches textures as PNG files in a CachedImages folder under the temporary cache path. Awake sets
 * the static instance and prepares the folder. If the folder cannot be created, the cache is
 * disabled; if it already exists, it is trimmed to the newest files. Saves and loads then go
 * through that folder by file name, doing nothing or returning null while the cache is disabled.
 */
using UnityEngine;
using System.IO;
using System.Linq;

/// <summary>
/// Handles caching textures on disk.  On startup only the newest files, up to the cache size,
/// are kept; older cached files are purged.
/// </summary>
public class CacheManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so Instance is null until then and refers to the most recently awakened
    /// component.
    /// </summary>
    private static CacheManager _instance;
    
    string directoryPath = string.Empty;
    bool cacheEnabled = true;    
    /// <summary>
    /// Number of newest files PurgeCache keeps.
    /// </summary>
    int cacheSize = 10;    

    void Awake()
    {
        _instance = this;

        directoryPath = Path.Combine(Application.temporaryCachePath, "CachedImages");

        if (!Directory.Exists(directoryPath))
        {
            try
            {
                Directory.CreateDirectory(directoryPath);
            }
            catch (System.Exception)
            {
                cacheEnabled = false;
                Debug.LogError("CacheManager: Unable to access CachedImages folder, cache disabled");
            }
        }
        else
        {
            // Purging only happens at startup for an existing folder, since a newly created one is
            // empty.
            PurgeCache();
        }
    }


    /// <summary>
    /// Singleton accessor
    /// </summary>
    public static CacheManager Instance
    {
        get { return _instance; }
    }


    /// <summary>
    /// Saves the texture to cache.
    /// </summary>
    /// <param name="tex">Tex.</param>
    /// <param name="filename">Filename.</param>
    public void SaveTextureToCache(Texture2D tex, string filename)
    {
        if(!cacheEnabled)
            return;

        string filePath = null;

        try
        {
            filePath = Path.Combine(directoryPath, filename);
            Debug.LogError("CacheManager: Saving texture: " + filePath);
            // An existing file with the same name is overwritten.
            File.WriteAllBytes(filePath, tex.EncodeToPNG());
        }
        catch (System.Exception e)
        {
            Debug.LogError("CacheManager: Unable to write texture to cache " + e.Message);
        }
    }


    public void PurgeCache()
    {
        DirectoryInfo info = new DirectoryInfo(directoryPath);
        FileInfo[] allFiles = info.GetFiles();

        // Files are sorted newest first, and everything past the first cacheSize is deleted: with
        // 13 files and a size of 10, the 3 oldest by write time go.
        var oldestAllFiles = allFiles.OrderByDescending(x => x.LastWriteTime).Skip(cacheSize);

        foreach (FileInfo file in oldestAllFiles)
        {
            Debug.LogError("CacheManager: Purging: " + file.Name);
            file.Delete();
        }
    }


    public Texture2D LoadTexture(string filename)
    {
        if(!cacheEnabled)
            return null;

        var filePath = Path.Combine(directoryPath, filename);
        Texture2D tex;

        if(File.Exists(filePath))
        {
            try
            {
                Debug.LogError("CacheManager: LOADING TEXTURE FROM CACHE " + filename);
                var fileData = File.ReadAllBytes(filePath);
                // LoadImage replaces the 1x1 size with the decoded image's dimensions.
                tex = new Texture2D(1, 1);
                tex.LoadImage(fileData);
                return tex;
            }
            catch(System.Exception)
            {
                Debug.LogError("CacheManager: Could not load texture! ");
                return null;
            }
        }
        else
        {
            // A missing file returns null, the same as a disabled cache or a failed read.
            return null;
        }
    }

    public void GetCachedTextures()
    {
        string[] files = Directory.GetFiles(directoryPath);
       
        for(int i = 0;  i < files.Length; ++i)
            Debug.LogError("File on device = " + files[i]);
    }
}
