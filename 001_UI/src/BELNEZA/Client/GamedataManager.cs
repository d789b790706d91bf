using System;
using System.Collections;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;
using BELNEZA.Client.Gamedata;

namespace BELNEZA.Client
{
    /// <summary>
    /// Holds the game data tables. Awake loads the copy downloaded last time, or the one shipped in
    /// Resources, so the tables exist before login. Every server response names the current game
    /// data (version, hash, url); when its hash differs from ours the file is downloaded, cached
    /// and swapped in, and the subsystem reports ready to ClientManager only once the data matches.
    /// </summary>
    public class GamedataManager : ClientListener
    {
        private const string RESOURCE_PATH = "gamedata";
        private const string CACHE_FILE = "gamedata.json";
        private const string PREFS_VERSION = "gamedata_version";
        private const string PREFS_HASH = "gamedata_hash";
        private const string PREFS_URL = "gamedata_url";
        private const string BUILTIN_VERSION = "builtin";

        private static GamedataManager _instance;

        /// <summary>
        /// Latest game data named by the server; null until a response carried one.
        /// </summary>
        private ResponseGameData _serverGamedata;
        private bool _downloading;
        private Client _hookedClient;

        public static GamedataManager Instance { get { return _instance; } }

        public GamedataWrapper Gamedata { get; private set; }

        public string Version { get; private set; }

        /// <summary>
        /// The server's hash of the current data; for data not named by the server, the MD5 of its
        /// text as lowercase hex.
        /// </summary>
        public string Hash { get; private set; }

        /// <summary>
        /// Where the current data was downloaded from; empty for the shipped copy.
        /// </summary>
        public string gdUrl = string.Empty;

        public override void Awake()
        {
            _instance = this;

            if (!LoadCached())
            {
                TextAsset asset = Resources.Load(RESOURCE_PATH) as TextAsset;
                if (asset == null)
                {
                    UnityEngine.Debug.LogError("GamedataManager: no game data in Resources/" + RESOURCE_PATH);
                }
                else
                {
                    Load(asset.text, BUILTIN_VERSION, null, string.Empty);
                }
            }

            base.Awake();
        }

        /// <summary>
        /// LocalizationManager is added after this manager, so its tables are filled here rather
        /// than in Awake.
        /// </summary>
        private void Start()
        {
            HookClient();
            RefreshLocalization();
        }

        /// <summary>
        /// Parses the text into new tables and makes them current. A null hash is taken as the MD5
        /// of the text. Text that does not parse leaves the current tables, version and hash as
        /// they were, logs the error and returns false.
        /// </summary>
        public bool Load(string json, string version, string hash, string url)
        {
            GamedataWrapper gamedata;
            try
            {
                gamedata = JsonConvert.DeserializeObject<GamedataWrapper>(json);
            }
            catch (Exception e) when (e is JsonException || e is FormatException || e is OverflowException)
            {
                UnityEngine.Debug.LogError("GamedataManager: game data " + version + " could not be read: " + e.Message);
                return false;
            }

            if (gamedata == null)
            {
                UnityEngine.Debug.LogError("GamedataManager: game data " + version + " is empty");
                return false;
            }

            Gamedata = gamedata;
            Version = version;
            Hash = hash ?? MD5Hex(json);
            gdUrl = url ?? string.Empty;
            UnityEngine.Debug.Log("GamedataManager: game data " + Version + " (" + Hash + ") loaded");
            return true;
        }

        /// <summary>
        /// ClientManager pushes its connection state to every subsystem. On CONNECTED this one
        /// falls back to CONNECTING while the server's game data is still to be fetched.
        /// </summary>
        public override void OnConnectionStateChange(ConnectionState state)
        {
            HookClient();
            if (state == ConnectionState.CONNECTED)
            {
                CheckServerGamedata();
            }
        }

        /// <summary>
        /// The client can be rebuilt (logout, account switch), so the hook is placed on each new one.
        /// </summary>
        private void HookClient()
        {
            Client client = ClientManager.Instance != null ? ClientManager.Instance.Client : null;
            if (client == null || client == _hookedClient)
            {
                return;
            }
            _hookedClient = client;
            client.Middleware.AfterResponse(OnResponse);
        }

        private void OnResponse(ResponseError error, BaseResponseWrapper response)
        {
            if (response == null || response.gamedata == null || string.IsNullOrEmpty(response.gamedata.hash))
            {
                return;
            }
            // Every response names the data; only a change is looked at while connected.
            bool changed = _serverGamedata == null || _serverGamedata.hash != response.gamedata.hash;
            _serverGamedata = response.gamedata;
            if (changed && SubSystemState == ConnectionState.CONNECTED)
            {
                CheckServerGamedata();
            }
        }

        /// <summary>
        /// Data with the server's hash only takes over the server's version and url; other data is
        /// downloaded. Without a word from the server the current data stands.
        /// </summary>
        private void CheckServerGamedata()
        {
            ResponseGameData server = _serverGamedata;
            if (server == null)
            {
                return;
            }
            if (_downloading)
            {
                // A reconnect during the download does not make the subsystem ready early.
                OnSubSystemState(ConnectionState.CONNECTING);
                return;
            }

            if (server.hash == Hash)
            {
                if (Version != server.version)
                {
                    Version = server.version;
                    gdUrl = server.url ?? string.Empty;
                    SaveCacheInfo();
                }
                UnityEngine.Debug.Log("GamedataManager: game data " + Version + " is current");
                return;
            }

            OnSubSystemState(ConnectionState.CONNECTING);
            StartCoroutine(Download(server));
        }

        /// <summary>
        /// A failed download or unreadable data keeps the current tables and goes to the fatal
        /// error path; the subsystem stays CONNECTING until the next login retries.
        /// </summary>
        private IEnumerator Download(ResponseGameData server)
        {
            _downloading = true;
            UnityEngine.Debug.Log("GamedataManager: downloading game data " + server.version + " from " + server.url);

            UnityWebRequest www = UnityWebRequest.Get(server.url);
            yield return www.Send();

            string error = null;
            string text = null;
            if (www.isNetworkError || www.responseCode >= 400)
            {
                UnityEngine.Debug.LogError("GamedataManager: download failed (" + www.responseCode + "): " + www.error);
                error = "ID_ERROR_CANNOT_CONNECT";
            }
            else
            {
                text = www.downloadHandler.text;
                if (!Load(text, server.version, server.hash, server.url))
                {
                    error = "ID_ERROR_PARSING_RESPONSE";
                }
            }
            www.Dispose();
            _downloading = false;

            if (error != null)
            {
                ClientErrorManager.HandleFatalError(error);
                yield break;
            }

            SaveCache(text);
            RefreshLocalization();
            OnSubSystemState(ConnectionState.CONNECTED);
        }

        private void RefreshLocalization()
        {
            if (LocalizationManager.Instance == null)
            {
                return;
            }
            LocalizationManager.Instance.LoadLanguage(() => {
                UnityEngine.Debug.Log("GamedataManager: texts for " + LocalizationManager.Locale + " loaded");
            });
        }

        private static string CachePath
        {
            get { return Path.Combine(Application.persistentDataPath, CACHE_FILE); }
        }

        /// <summary>
        /// False when nothing was downloaded before, or the copy no longer parses.
        /// </summary>
        private bool LoadCached()
        {
            if (!PlayerPrefs.HasKey(PREFS_HASH) || !File.Exists(CachePath))
            {
                return false;
            }
            return Load(File.ReadAllText(CachePath), PlayerPrefs.GetString(PREFS_VERSION), PlayerPrefs.GetString(PREFS_HASH), PlayerPrefs.GetString(PREFS_URL));
        }

        private void SaveCache(string text)
        {
            try
            {
                File.WriteAllText(CachePath, text);
            }
            catch (IOException e)
            {
                // Without a cache the next start loads the shipped data and downloads again.
                UnityEngine.Debug.LogError("GamedataManager: game data not cached: " + e.Message);
                return;
            }
            SaveCacheInfo();
        }

        private void SaveCacheInfo()
        {
            if (!File.Exists(CachePath))
            {
                return;
            }
            PlayerPrefs.SetString(PREFS_VERSION, Version);
            PlayerPrefs.SetString(PREFS_HASH, Hash);
            PlayerPrefs.SetString(PREFS_URL, gdUrl);
            PlayerPrefs.Save();
        }

        private static string MD5Hex(string text)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] digest = md5.ComputeHash(Encoding.UTF8.GetBytes(text));
                StringBuilder hex = new StringBuilder(digest.Length * 2);
                for (int i = 0; i < digest.Length; i++)
                {
                    hex.Append(digest[i].ToString("x2"));
                }
                return hex.ToString();
            }
        }
    }
}
