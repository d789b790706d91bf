using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client.Model;
using BELNEZA.Client.Service;
using BELNEZA.Events;
using BELNEZA.Keystone.UI;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

namespace BELNEZA.Client
{
    /// <summary>
    /// Owns the connection to the game server: the Client (HTTP and Socket.IO), the services, the
    /// signed-in User and its UserStat, and the server clock. Connect opens the socket, logs in with
    /// the saved access token or this device's id, downloads the user's data and then reports
    /// CONNECTED to every registered ClientListener and OnClientDataDownloaded to the components
    /// beside it (Setup). Every response passes through its middleware, which takes over the
    /// user, stats, inventory, access token and server time the server sent, and hands errors the
    /// user should see to ClientErrorManager.
    /// </summary>
    public class ClientManager : MonoBehaviour
    {
        /// <summary>
        /// Addresses the developer menu (SelectorMenu) picks from. LOCAL is a server on this
        /// machine and may be edited there; the hosted environments are placeholders that resolve
        /// nowhere.
        /// </summary>
        public static class Servers
        {
            public static string LOCAL = DEFAULT_LOCAL_ADDRESS;
            public static string DEV_3 = "https://dev-03.game.example";
            public static string DEV_4 = "https://dev-04.game.example";
            public static string DEV_5 = "https://dev-05.game.example";
            public static string STAGING = "https://staging.game.example";
            public static string LOADTEST = "https://loadtest.game.example";
            public static string PRODUCTION_GREEN = "https://green.game.example";
            public static string PRODUCTION_GREEN_INACTIVE = "https://green-inactive.game.example";
            public static string PRODUCTION_BLUE = "https://blue.game.example";
            public static string PRODUCTION_BLUE_INACTIVE = "https://blue-inactive.game.example";
        }

        private const string DEFAULT_LOCAL_ADDRESS = "http://127.0.0.1:5080";

        /// <summary>
        /// Environment variable the host or a test sets to choose the server at start.
        /// </summary>
        private const string SERVER_URI_ENV = "SERVER_URI";

        private const string PREFS_DEVICE_ID = "client_device_id";
        private const string PREFS_ACCESS_TOKEN = "client_access_token";
        private const string ACCESS_TOKEN_HEADER = "x-access-token";
        private const float DEFAULT_HEARTBEAT_SECONDS = 30f;

        private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        private static ClientManager _instance;
        private static string _uri;

        /// <summary>
        /// Set when the player accepted the data consent during this session; the next login
        /// reports it so the server stops asking (User.RequireConsent).
        /// </summary>
        public static bool offlineConsentSessionValid;

        private Client _client;
        private ConnectionState _state = ConnectionState.DISCONNECTED;
        private readonly List<ClientListener> _subsystems = new List<ClientListener>();
        private string _accessToken = string.Empty;
        private bool _loggingIn;
        private bool _loggedIn;
        private bool _dataDownloaded;
        private Coroutine _heartbeat;
        private Coroutine _requestTimer;
        private bool _slowConnection;

        public static ClientManager Instance
        {
            get { return _instance; }
        }

        public Client Client
        {
            get { return _client; }
        }

        public User User { get; private set; }
        public UserStat UserStat { get; private set; }

        /// <summary>
        /// Server time (Unix seconds) of the last response that carried one, and the
        /// realtimeSinceStartup at which it arrived.
        /// </summary>
        public double ServerTS { get; private set; }
        public double DeltaTS { get; private set; }

        public GuildService GuildService { get; private set; }
        public PVPService PVPService { get; private set; }
        public CampaignService CampaignService { get; private set; }
        public CharacterService CharacterService { get; private set; }
        public EventService EventService { get; private set; }
        public UserInventoryService UserInventoryService { get; private set; }
        public GiftService GiftService { get; private set; }
        public AchievementService AchievementService { get; private set; }
        public ChatService ChatService { get; private set; }
        public UserService UserService { get; private set; }
        public ProductService ProductService { get; private set; }
        public UserSettingsService UserSettingsService { get; private set; }

        /// <summary>
        /// True once logged in with the user's data downloaded, while the connection holds.
        /// </summary>
        public bool IsClientReady
        {
            get { return _state == ConnectionState.CONNECTED && _dataDownloaded; }
        }

        #region Server address
        public static void SetURI(string uri)
        {
            _uri = uri;
        }

        /// <summary>
        /// Until SetURI chooses one: the SERVER_URI environment variable, else Servers.LOCAL.
        /// </summary>
        public static string GetURI()
        {
            if (_uri == null)
            {
                _uri = InitialURI();
            }
            return _uri;
        }

        public static void ResetLocalAddress()
        {
            Servers.LOCAL = DEFAULT_LOCAL_ADDRESS;
        }

        private static string InitialURI()
        {
            string uri = Environment.GetEnvironmentVariable(SERVER_URI_ENV);
            return string.IsNullOrEmpty(uri) ? Servers.LOCAL : uri;
        }
        #endregion

        void Awake()
        {
            _instance = this;
            _accessToken = PlayerPrefs.GetString(PREFS_ACCESS_TOKEN, string.Empty);

            GuildService = new GuildService();
            PVPService = new PVPService();
            CampaignService = new CampaignService();
            CharacterService = new CharacterService();
            EventService = new EventService();
            UserInventoryService = new UserInventoryService();
            GiftService = new GiftService();
            AchievementService = new AchievementService();
            ChatService = new ChatService();
            UserService = new UserService();
            ProductService = new ProductService();
            UserSettingsService = new UserSettingsService();
        }

        void OnDestroy()
        {
            if (_client != null)
            {
                _client.Disconnect();
                _client.Close();
            }
            if (_instance == this)
            {
                _instance = null;
            }
        }

        #region Subsystems
        /// <summary>
        /// The listener gets the current state at once, so one registered late still hears
        /// CONNECTED.
        /// </summary>
        public void RegisterSubsystem(ClientListener listener)
        {
            if (listener == null || _subsystems.Contains(listener))
            {
                return;
            }
            _subsystems.Add(listener);
            listener.OnSubSystemState(_state);
        }

        public void UnRegisterSubsystem(ClientListener listener)
        {
            _subsystems.Remove(listener);
        }

        /// <summary>
        /// Yields until the client and every registered subsystem report CONNECTED.
        /// </summary>
        public IEnumerator AreAllSubsystemsReady()
        {
            while (!AllSubsystemsReady())
            {
                yield return null;
            }
        }

        private bool AllSubsystemsReady()
        {
            if (!IsClientReady)
            {
                return false;
            }
            for (int i = 0; i < _subsystems.Count; i++)
            {
                if (_subsystems[i] != null && _subsystems[i].SubSystemState != ConnectionState.CONNECTED)
                {
                    return false;
                }
            }
            return true;
        }

        private void SetState(ConnectionState state)
        {
            _state = state;
            foreach (ClientListener listener in _subsystems.ToArray())
            {
                if (listener != null)
                {
                    listener.OnSubSystemState(state);
                }
            }
        }
        #endregion

        #region Connection
        /// <summary>
        /// Starts a session unless one is already up or on its way. Requests go over the socket
        /// while it is open and over HTTP otherwise; Setup.ForceHTTP keeps the socket closed and
        /// Setup.ForceSocketIO sends every request over it.
        /// </summary>
        public void Connect()
        {
            if (_state != ConnectionState.DISCONNECTED)
            {
                return;
            }

            Client client = new Client(GetURI());
            client.UseHTTP = Setup.ForceHTTP;
            client.Middleware.BeforeRequest(OnBeforeRequest).AfterResponse(OnAfterResponse);
            _client = client;
            SetState(ConnectionState.CONNECTING);

            if (Setup.ForceHTTP)
            {
                Login();
                return;
            }

            // Handlers check that their client is still the current one, because a socket closed
            // by Disconnect reports after a new session has started.
            client.Connect();
            client.OnConnect((socket, packet, args) => { if (client == _client) OnSocketConnected(); });
            client.OnDisconnect((socket, packet, args) => { if (client == _client) OnSocketDisconnected(); });
            client.OnError((socket, packet, args) => { if (client == _client) OnSocketError(); });
            client.OnReconnectFailed((socket, packet, args) => { if (client == _client) OnSocketReconnectFailed(); });
        }

        /// <summary>
        /// Ends the session: timers stop, pending requests are cancelled and the socket closes.
        /// With reconnect a new session starts at once.
        /// </summary>
        public void Disconnect(bool reconnect)
        {
            StopHeartbeat();
            StopRequestTimer();
            _loggingIn = false;
            _loggedIn = false;
            _dataDownloaded = false;
            if (_client != null)
            {
                _client.Disconnect();
            }
            SetState(ConnectionState.DISCONNECTED);
            if (reconnect)
            {
                Connect();
            }
        }

        /// <summary>
        /// Closes the socket for good; it does not reconnect by itself.
        /// </summary>
        public void Close()
        {
            if (_client != null)
            {
                _client.Close();
            }
        }

        /// <summary>
        /// Ends the session on the server, forgets the access token and goes back to the title
        /// screen, which signs in again.
        /// </summary>
        public void Logout()
        {
            if (_client != null && _loggedIn)
            {
                _client.At("/user/logout").Background().Post<BaseResponseWrapper>((err, res) => { });
            }
            SetAccessToken(string.Empty);
            RestartSession();
        }

        /// <summary>
        /// Called once a login has put another account's token in place: the data held belongs to
        /// the old account, so the game goes back to the title screen and signs in again.
        /// </summary>
        public void SwitchAccount()
        {
            RestartSession();
        }

        private void RestartSession()
        {
            Disconnect(false);
            User = null;
            UserStat = null;
            ClientErrorManager.OnConfirmQuit();
        }

        private void OnSocketConnected()
        {
            if (!_loggedIn)
            {
                Login();
            }
            else if (_dataDownloaded)
            {
                SetState(ConnectionState.CONNECTED);
            }
        }

        private void OnSocketDisconnected()
        {
            // The socket reconnects by itself; until then requests go over HTTP.
            if (_dataDownloaded)
            {
                SetState(ConnectionState.CONNECTING);
            }
        }

        /// <summary>
        /// A socket that cannot connect before login does not hold the login up: it goes over
        /// HTTP while the socket keeps trying, unless every request must use the socket.
        /// </summary>
        private void OnSocketError()
        {
            if (!_loggedIn && !Setup.ForceSocketIO)
            {
                Login();
            }
        }

        /// <summary>
        /// The socket gave up. Without it the session goes on over HTTP, unless every request
        /// must use the socket.
        /// </summary>
        private void OnSocketReconnectFailed()
        {
            if (Setup.ForceSocketIO)
            {
                ClientErrorManager.HandleFatalError(ResponseError.NoConnection().message);
                return;
            }
            UnityEngine.Debug.LogWarning("ClientManager: the socket could not reconnect; requests go over HTTP");
            if (_dataDownloaded)
            {
                SetState(ConnectionState.CONNECTED);
            }
        }
        #endregion

        #region Login
        private void Login()
        {
            if (_loggingIn || _loggedIn)
            {
                return;
            }
            _loggingIn = true;
            Progress("ID_SET_1_STEP_12");

            User user = string.IsNullOrEmpty(_accessToken) ? User.GuestUser() : new User(_accessToken);
            LoginRequest request = new LoginRequest(DeviceToken(), user, offlineConsentSessionValid);
            _client.At("/user/login").Body(request).Post<OZResponseWrapper<User>>((err, res) =>
            {
                _loggingIn = false;
                if (err != null)
                {
                    ClientErrorManager.HandleFatalError(err.message);
                    return;
                }
                _loggedIn = true;
                DownloadUserData();
            });
        }

        /// <summary>
        /// The login answer carries the user, stats and inventory; the settings come next.
        /// </summary>
        private void DownloadUserData()
        {
            Progress("ID_SET_1_STEP_13");
            Action<ResponseError, UserSettings> settingsLoaded = (err, settings) =>
            {
                if (err != null)
                {
                    ClientErrorManager.HandleFatalError(err.message);
                    return;
                }
                OnUserDataDownloaded();
            };

            if (SettingsManager.Instance != null)
            {
                SettingsManager.Instance.GetSettings(settingsLoaded);
            }
            else
            {
                UserSettingsService.GetSettings(settingsLoaded);
            }
        }

        private void OnUserDataDownloaded()
        {
            if (!_loggedIn)
            {
                return;
            }
            _dataDownloaded = true;
            Progress("ID_SET_1_STEP_14");
            StartHeartbeat();
            StartRequestTimer();
            SetState(ConnectionState.CONNECTED);
            gameObject.SendMessage("OnClientDataDownloaded", SendMessageOptions.DontRequireReceiver);
        }

        private void Progress(string textId)
        {
            if (LoginManager.Instance != null && LocalizationManager.Instance != null)
            {
                LoginManager.Instance.AppendLog(LocalizationManager.Instance.Localize(textId));
            }
        }

        private void SetAccessToken(string token)
        {
            _accessToken = token;
            if (string.IsNullOrEmpty(token))
            {
                PlayerPrefs.DeleteKey(PREFS_ACCESS_TOKEN);
            }
            else
            {
                PlayerPrefs.SetString(PREFS_ACCESS_TOKEN, token);
            }
            PlayerPrefs.Save();
            if (User != null)
            {
                User.GuestToken = token;
            }
        }
        #endregion

        #region Middleware
        private void OnBeforeRequest(RequestBuilder request)
        {
            if (!string.IsNullOrEmpty(_accessToken))
            {
                request.Header(ACCESS_TOKEN_HEADER, _accessToken);
            }
            if (Setup.ForceHTTP)
            {
                request.ForceHTTP();
            }
            else if (Setup.ForceSocketIO)
            {
                request.ForceSocket();
            }
        }

        private void OnAfterResponse(ResponseError err, BaseResponseWrapper res)
        {
            if (res != null)
            {
                ApplyResponse(res);
            }
            if (err != null && !err.silent)
            {
                ReportError(err);
            }
        }

        /// <summary>
        /// Whatever common part the server sent replaces what is held.
        /// </summary>
        private void ApplyResponse(BaseResponseWrapper res)
        {
            string token;
            if (res.headers != null && res.headers.TryGetValue(ACCESS_TOKEN_HEADER, out token) && !string.IsNullOrEmpty(token))
            {
                SetAccessToken(token);
            }
            if (res.TS > 0)
            {
                ServerTS = res.TS;
                DeltaTS = Time.realtimeSinceStartup;
            }
            if (res.user != null)
            {
                res.user.GuestToken = _accessToken;
                User = res.user;
            }
            if (res.stat != null)
            {
                // An owned hero is at the account's level (Character.CopyCharacter): a level-up reads the heroes again.
                if (UserStat != null && res.stat.Level > UserStat.Level && CharacterManager.Instance != null)
                {
                    CharacterManager.Instance.GetCharacters((error, characters) => { });
                }
                UserStat = res.stat;
                if (StatsManager.Instance != null)
                {
                    StatsManager.Instance.OnStatsUpdate(res.stat);
                }
                if (GameEventsManager.Instance != null)
                {
                    GameEventsManager.Instance.BroadcastMessage(GameEventsConstants.USER_STATS_UPDATED);
                }
            }
            if (res.Inventory != null && InventoryManager.Instance != null)
            {
                InventoryManager.Instance.UpdateInventory(res.Inventory);
            }
        }

        /// <summary>
        /// Fatal errors (no connection, time-out, server down) end the session through
        /// ClientErrorManager; the others are its to judge.
        /// </summary>
        private void ReportError(ResponseError err)
        {
            foreach (ClientListener listener in _subsystems.ToArray())
            {
                if (listener == null)
                {
                    continue;
                }
                if (err.fatal)
                {
                    listener.OnFatalError(err.message);
                }
                else
                {
                    listener.OnError(err.statusCode, err.message);
                }
            }

            if (err.fatal)
            {
                ClientErrorManager.HandleFatalError(err.message);
            }
            else
            {
                ClientErrorManager.HandleError(err);
            }
        }
        #endregion

        #region Heartbeat and request timer
        private void StartHeartbeat()
        {
            StopHeartbeat();
            _heartbeat = StartCoroutine(Heartbeat());
        }

        public void StopHeartbeat()
        {
            if (_heartbeat != null)
            {
                StopCoroutine(_heartbeat);
                _heartbeat = null;
            }
        }

        /// <summary>
        /// The server drops a session it has not heard from within heartbeat_timeout seconds; a
        /// beat every third of that survives one lost beat. A beat that fails after its retries
        /// means the server is gone.
        /// </summary>
        private IEnumerator Heartbeat()
        {
            float interval = DEFAULT_HEARTBEAT_SECONDS;
            if (GamedataManager.Instance != null && GamedataManager.Instance.Gamedata != null && GamedataManager.Instance.Gamedata.Constants != null)
            {
                interval = GamedataManager.Instance.Gamedata.Constants.GetHeartbeatTimeout() / 3f;
            }

            while (true)
            {
                yield return new WaitForSeconds(interval);
                if (_client == null)
                {
                    yield break;
                }
                _client.At("/user/heartbeat").Background().Post<BaseResponseWrapper>((err, res) =>
                {
                    if (err != null && _heartbeat != null)
                    {
                        ClientErrorManager.HandleFatalError(err.message);
                    }
                });
            }
        }

        private void StartRequestTimer()
        {
            StopRequestTimer();
            _requestTimer = StartCoroutine(RequestTimer());
        }

        public void StopRequestTimer()
        {
            if (_requestTimer != null)
            {
                StopCoroutine(_requestTimer);
                _requestTimer = null;
            }
            SetSlowConnection(false);
        }

        /// <summary>
        /// Counts the seconds during which requests the player waits on are pending; from
        /// Client.SLOW_CONNECTION_THRESHOLD on the server throbber shows until none is left.
        /// </summary>
        private IEnumerator RequestTimer()
        {
            int pendingSeconds = 0;
            while (true)
            {
                yield return new WaitForSeconds(1f);
                if (_client != null && _client.GetActiveRequestCount() > 0)
                {
                    pendingSeconds++;
                }
                else
                {
                    pendingSeconds = 0;
                }
                SetSlowConnection(pendingSeconds >= Client.SLOW_CONNECTION_THRESHOLD);
            }
        }

        private void SetSlowConnection(bool slow)
        {
            if (slow == _slowConnection)
            {
                return;
            }
            _slowConnection = slow;
            if (slow)
            {
                WindowsManager.ShowThrobber(ThrobberConstants.SERVER_THROBBER_KEY, true);
            }
            else
            {
                WindowsManager.HideThrobber(ThrobberConstants.SERVER_THROBBER_KEY, true);
            }
        }
        #endregion

        #region Localization
        /// <summary>
        /// Fetches the texts of a locale into Gamedata.SettingsLocalization. The file, named by the
        /// supported_lang_file_pattern constant, sits beside the game data the server named, or
        /// under the server's /gamedata before it named any. The callback always runs; a locale
        /// without a file or a failed download leaves the texts as they were.
        /// </summary>
        public void DownloadLocalization(string locale, Action callback)
        {
            string file = null;
            GamedataManager gamedataManager = GamedataManager.Instance;
            if (gamedataManager != null && gamedataManager.Gamedata != null && gamedataManager.Gamedata.Constants != null)
            {
                file = gamedataManager.Gamedata.Constants.GetSupportedLanguageFile(locale);
            }
            if (string.IsNullOrEmpty(file))
            {
                UnityEngine.Debug.LogWarning("ClientManager: no localization file for " + locale);
                callback();
                return;
            }

            string folder = GetURI() + "/gamedata";
            if (!string.IsNullOrEmpty(gamedataManager.gdUrl) && gamedataManager.gdUrl.LastIndexOf('/') > 0)
            {
                folder = gamedataManager.gdUrl.Substring(0, gamedataManager.gdUrl.LastIndexOf('/'));
            }
            StartCoroutine(DownloadLocalizationFile(folder + "/" + file, callback));
        }

        private IEnumerator DownloadLocalizationFile(string url, Action callback)
        {
            UnityWebRequest www = UnityWebRequest.Get(url);
            yield return www.Send();

            if (www.isNetworkError || www.responseCode >= 400)
            {
                UnityEngine.Debug.LogError("ClientManager: localization download failed (" + www.responseCode + "): " + url);
            }
            else
            {
                try
                {
                    LocalizationWrapper texts = JsonConvert.DeserializeObject<LocalizationWrapper>(www.downloadHandler.text);
                    if (texts != null && texts.Items != null && GamedataManager.Instance != null && GamedataManager.Instance.Gamedata != null)
                    {
                        GamedataManager.Instance.Gamedata.SettingsLocalization = texts;
                    }
                }
                catch (JsonException e)
                {
                    UnityEngine.Debug.LogError("ClientManager: localization " + url + " could not be read: " + e.Message);
                }
            }
            www.Dispose();
            callback();
        }
        #endregion

        #region Time and device
        /// <summary>
        /// Server time in Unix seconds: the last server timestamp plus the time played since; the
        /// device clock until a response carried one.
        /// </summary>
        public double GetUTCTime()
        {
            if (ServerTS <= 0)
            {
                return (DateTime.UtcNow - UnixEpoch).TotalSeconds;
            }
            return ServerTS + (Time.realtimeSinceStartup - DeltaTS);
        }

        public DateTime GetUTCDateTime()
        {
            return UnixEpoch.AddSeconds(GetUTCTime());
        }

        public DateTime GetLocalTimeByUTCTimestamp(long timestamp)
        {
            return UnixEpoch.AddSeconds(timestamp).ToLocalTime();
        }

        /// <summary>
        /// The culture of the game's locale ("kr" and "zh" are the game's names for Korean and
        /// traditional Chinese); null for a locale with no culture, such as "debug".
        /// </summary>
        public CultureInfo GetCultureInfo()
        {
            string locale = LocalizationManager.Locale;
            if (locale == "kr")
            {
                locale = "ko-KR";
            }
            else if (locale == "zh")
            {
                locale = "zh-TW";
            }
            try
            {
                return CultureInfo.GetCultureInfo(locale);
            }
            catch (CultureNotFoundException)
            {
                return null;
            }
        }

        public string Platform()
        {
            switch (Application.platform)
            {
                case RuntimePlatform.Android:
                    return "android";
                case RuntimePlatform.IPhonePlayer:
                    return "ios";
                default:
                    return Application.platform.ToString().ToLowerInvariant();
            }
        }

        /// <summary>
        /// The id this installation is known by to the server (and addressed by for pushes); made
        /// on first use and kept in PlayerPrefs.
        /// </summary>
        public string DeviceToken()
        {
            string id = PlayerPrefs.GetString(PREFS_DEVICE_ID, string.Empty);
            if (string.IsNullOrEmpty(id))
            {
                id = Guid.NewGuid().ToString("N");
                PlayerPrefs.SetString(PREFS_DEVICE_ID, id);
                PlayerPrefs.Save();
            }
            return id;
        }
        #endregion
    }

    /// <summary>
    /// Body of the login requests: the device, the user as it signs in (device details, locale,
    /// linked accounts) and whether the player consented during this session.
    /// </summary>
    public class LoginRequest
    {
        [JsonProperty("device_id")]
        public string DeviceId;
        [JsonProperty("user")]
        public User User;
        [JsonProperty("consent")]
        public bool Consent;

        public LoginRequest(string deviceId, User user, bool consent)
        {
            DeviceId = deviceId;
            User = user;
            Consent = consent;
        }
    }
}
