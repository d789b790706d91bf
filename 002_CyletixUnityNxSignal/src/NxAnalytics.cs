/*
 * Collects analytics events in a Unity app, checks them against a JSON configuration, stores each
 * one on disk and sends them in batches to a web endpoint. NxAnalytics is a lazily created
 * singleton, and its init loads the API key, the configuration and the signature. SendMessage
 * merges event data with generated and default values and passes it to a validation thread. A
 * successful validation queues a save on the file thread, and a successful save enqueues the
 * payload for transfer. A one-shot timer drains the priority and normal queues into a web task;
 * after a successful send each event file is deleted, and after a failed one the payloads are
 * enqueued again, while NxAnalyticsConfiguration parses the event and column specs used for
 * validation and priority.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Cyletix.JSON;

using System.Threading;

using UnityEngine;
using Object = System.Object;

namespace Cyletix.UnityNxSignal
{    
    /// <summary>
    /// The timer callback runs on a thread-pool thread, and task callbacks come back from the
    /// executors, so the queues, conf and sig are shared across threads. init must run before
    /// SendMessage, because SendMessage reads conf.
    /// </summary>
    public class NxAnalytics
    {        
        /// <summary>
        /// Sent in the signature request; it comes from the init argument or, when that is null or
        /// empty, from the settings resource.
        /// </summary>
        private string _appid;
        /// <summary>
        /// Merged into each event after the message and the generated values, so its keys lose
        /// whenever a key appears in both.
        /// </summary>
        private Dictionary<String, Object> _defaultvalues;
        private NxAnalyticsExecutorThread _filesThread;
        private NxAnalyticsExecutorThread _WebThread;
        private NxAnalyticsExecutorThread _validationThread;
        /// <summary>
        /// Both queues drop entries that are equal under MessageEqualityComparer; Webcalltimer
        /// drains the priority queue first.
        /// </summary>
        private NxAnalyticsConcurrentUniqueElement<JSONObject> _readyForTransfer;
        private NxAnalyticsConcurrentUniqueElement<JSONObject> _readyForTransferWithPriority;
        /// <summary>
        /// Created disabled and armed with a 5000 ms due time and no period, so each tick fires
        /// once. The next tick is scheduled only by the paths that finish the current one.
        /// </summary>
        private Timer _webCallTimer;

        /// <summary>
        /// Replaced when OnNewConfigFound receives a valid downloaded configuration.
        /// </summary>
        private NxAnalyticsConfiguration conf;

        public string CYLETIX_PATH;

        /// <summary>
        /// Part of the PlayerPrefs keys and the data directory name, and used to choose the config
        /// server URL.
        /// </summary>
        public string ENVIRONMENT = "dev";

        /// <summary>
        /// Transfers require this to be non-null and longer than one character.
        /// </summary>
        public static string sig = null;

        public static String SDK_VERSION = "2.0.2.1";
        public static String APP_VERSION = "0.1";

        public bool hasInternet = true;
        /// <summary>
        /// Webcalltimer clears this when it cannot send. The next tick that can send sets it again
        /// and calls RestartTransfers, so events skipped in the meantime are reloaded from disk.
        /// </summary>
        private bool isReadyForTransfer = true;

        /// <summary>
        /// Counts consecutive failed payload calls; OnWebCallSuccess resets it to zero.
        /// </summary>
        private int _webCallFailCount;

        /// <summary>
        /// Private, so the object can only be created through Instance.
        /// </summary>
        private NxAnalytics()
        {
            // initialize thread for writting and reading files
            _filesThread = new NxAnalyticsExecutorThread();

            // Create two threads in parallel, one for sending events, one for validating
            _WebThread = new NxAnalyticsExecutorThread();
            _validationThread = new NxAnalyticsExecutorThread();

            // Create Event queue for holding the events while the web request is idle
            _readyForTransfer = new NxAnalyticsConcurrentUniqueElement<JSONObject>(new MessageEqualityComparer());
            _readyForTransferWithPriority = new NxAnalyticsConcurrentUniqueElement<JSONObject>(new MessageEqualityComparer());

            _webCallFailCount = 0;
        }

        /// <summary>
        /// With ENVIRONMENT "dev" the session key becomes "Nx-dev-Sessionid", which keeps each
        /// environment's prefs apart.
        /// </summary>
        public string PLAYER_PREF_KEY_PREFIX { get { return "Nx-" + ENVIRONMENT + "-"; } }

        public string PLAYER_PREF_SESSION_ID { get { return PLAYER_PREF_KEY_PREFIX + "Sessionid"; } }
        public string PLAYER_PREF_LASET_EVENT_SENT { get { return PLAYER_PREF_KEY_PREFIX + "LastSent"; } }
        public string PLAYER_PREF_DEVIDE_ID { get { return PLAYER_PREF_KEY_PREFIX + "DeviceId"; } }

        /// <summary>
        /// For example, CYLETIX_PATH/Data holds one JSON file per unsent event, and
        /// CYLETIX_PATH/Conf holds cyletix_conf.json and sig.json.
        /// </summary>
        public string ANALYTICS_PATH { get { return CYLETIX_PATH + Path.DirectorySeparatorChar + "Data"; } }
        public string CONFIG_PATH { get { return CYLETIX_PATH + Path.DirectorySeparatorChar + "Conf"; } }

        private static NxAnalytics _instance = null;
        private static Object _lock = new System.Object();

        /// <summary>
        /// SendMessage compares this with a difference in seconds, so the threshold is 300 seconds.
        /// </summary>
        private static long IDLE_TIME_FOR_SESSION_ID_CHANGE_MINUTES = 60 * 5;

        /// <summary>
        /// Queues one read task per file in the data directory. Each success goes through
        /// CheckAndEnqueueForTransfer, so files read while no signature is present are only logged.
        /// Those files stay on disk for a later RestartTransfers.
        /// </summary>
        private void ReadEventFromFileSystem()
        {
            string[] files = Directory.GetFiles(ANALYTICS_PATH);
            foreach (string file in files)
            {
                NxAnalyticsReadFilesTask task = new NxAnalyticsReadFilesTask(file);
                task.OnSuccess += OnReadSuccess;
                task.OnFail += OnReadFail;

                _filesThread.QueueTask(task);
            }
        }

        /// <summary>
        /// Asks the config server for a newer configuration. A non-empty response reaches
        /// OnNewConfigFound on the web thread.
        /// </summary>
        private void CheckAndGetConfig()
        {
            NxAnalyticsConfigFileWebCallTask task = new NxAnalyticsConfigFileWebCallTask(null, conf.getAnalyticsConfig());
            task.OnSuccessWithConfig += OnNewConfigFound;
            _WebThread.QueueTask(task);
        }

        /// <summary>
        /// An invalid download is logged and ignored, and the current conf stays in use.
        /// </summary>
        private void OnNewConfigFound(string configJson)
        {
            JSONObject jsonConfig = new JSONObject(configJson);
            NxAnalyticsConfiguration possibleConfig = new NxAnalyticsConfiguration(jsonConfig);

            if (possibleConfig.isValid())
            {
                try
                {
                    // The file is deleted and then rewritten. If either step throws, the new
                    // config is still adopted in memory, but the next init reads the older file.
                    File.Delete(CONFIG_PATH + Path.DirectorySeparatorChar + "cyletix_conf.json");
                    File.WriteAllText(CONFIG_PATH + Path.DirectorySeparatorChar + "cyletix_conf.json", configJson);
                }
                catch (Exception ex)
                {
                    NxLogger.Instance.LogWarning("Failed to save new configuration file: " + ex.Message);
                }
                conf = possibleConfig;
            }
            else
            {
                NxLogger.Instance.LogWarning("New config file is invalid: " + configJson);
            }
        }

        /// <summary>
        /// Double-checked locking: the first check avoids taking the lock once the instance exists,
        /// and the second check stops two threads that both waited on the lock from each creating
        /// an instance.
        /// </summary>
        public static NxAnalytics Instance
        {
            get
            {
                if (_instance != null)
                    return _instance;

                lock (_lock)
                {
                    if (_instance != null)
                        return _instance;
                    _instance = new NxAnalytics();
                    return _instance;
                }
            }
        }

        public void setDefaultValues(Dictionary<string, object> defaultvalues)
        {
            _defaultvalues = defaultvalues;
        }

        /// <summary>
        /// Order matters here: the paths depend on ENVIRONMENT, the config must be loaded before
        /// any task uses conf, and the timer must exist before a signature callback can arm it.
        /// </summary>
        public void init(string appid, string env, Dictionary<String, Object> defaultvalues)
        {
            _appid = appid;
            if (appid == null || appid == String.Empty) 
            {
                JSONObject settings = new JSONObject((Resources.Load("settings") as TextAsset).text);
                _appid = settings.getString("api_key");
            }

            NxLogger.Instance.LogInfo("API KEY loaded");    

            _defaultvalues = defaultvalues;

            ENVIRONMENT = env;

            // For example, persistentDataPath/CYLETIX-dev, with its Data and Conf subdirectories
            // created next.
            CYLETIX_PATH = Application.persistentDataPath + Path.DirectorySeparatorChar + "CYLETIX-" + ENVIRONMENT;
            Directory.CreateDirectory(CYLETIX_PATH);
            Directory.CreateDirectory(ANALYTICS_PATH);
            Directory.CreateDirectory(CONFIG_PATH);

            // Copy over the default configuration if none exists
            if (!File.Exists(CONFIG_PATH + Path.DirectorySeparatorChar + "cyletix_conf.json"))
            {
                // The bundled config is copied only when no file exists, so a configuration
                // downloaded earlier survives restarts.
                string configJson = (Resources.Load("config") as TextAsset).text;
                File.WriteAllText(CONFIG_PATH + Path.DirectorySeparatorChar + "cyletix_conf.json", configJson);
            }

            JSONObject jsonConfig = new JSONObject(File.ReadAllText(CONFIG_PATH + Path.DirectorySeparatorChar + "cyletix_conf.json"));
            conf = new NxAnalyticsConfiguration(jsonConfig);
            
            // Verify configuration
            if (!conf.isValid())
            {
                // An invalid configuration stops init before any events are loaded, the device id
                // is set or a signature is requested.
                throw new Exception(String.Empty);
            }
            NxLogger.Instance.LogInfo("Config file loaded"); 

            // Called without a device id; its return value is not used here.
            NxSDKGeneratedValues.generateStaticValues(conf.getAnalyticsConfig(), null);

            // Load events from file system
            ReadEventFromFileSystem();

            // Get the device id
            if (!PlayerPrefs.HasKey(PLAYER_PREF_DEVIDE_ID))
            {
                // A GUID is generated once per environment prefix and reused on every later
                // launch.
                PlayerPrefs.SetString(PLAYER_PREF_DEVIDE_ID, Guid.NewGuid().ToString());
                NxLogger.Instance.LogInfo("Create Device ID: " + PlayerPrefs.GetString(PLAYER_PREF_DEVIDE_ID)); 
            }

            // Requested on every init, whether or not a signature is cached.
            CheckAndGetConfig();

            // Start timmer for sending events to Web
            _webCallTimer = new System.Threading.Timer(Webcalltimer, null, Timeout.Infinite, Timeout.Infinite);

            // Make signature call if no signature exists
            if (!File.Exists(CONFIG_PATH + Path.DirectorySeparatorChar + "sig.json"))
            {
                // Without sig.json, a signature is requested with the API key and device id, and
                // the timer starts only in OnSignatureSuccess.
                Dictionary<string, object> signatureData = new Dictionary<string, object>();
                signatureData.Add("api_key", _appid);
                signatureData.Add(JsonKeys.COMMON_PARAMETER_CYLETIX_DEVICE_ID, PlayerPrefs.GetString(PLAYER_PREF_DEVIDE_ID));
                NxAnalyticsSignatureWebCallTask signatureTask = new NxAnalyticsSignatureWebCallTask(signatureData, conf.getAnalyticsConfig());
                signatureTask.OnSuccessWithSignature += OnSignatureSuccess;

                signatureTask.OnFailWithResponse += OnSignatureFail;
                _WebThread.QueueTask(signatureTask);
            }
            else
            {
                // A cached signature lets transfers start at once: the queues are rebuilt from
                // disk and the first tick is armed for 5 seconds.
                sig = File.ReadAllText(CONFIG_PATH + Path.DirectorySeparatorChar + "sig.json");
                RestartTransfers();
                _webCallTimer.Change(5000, Timeout.Infinite);   
                NxLogger.Instance.LogInfo("Signature loaded from file system"); 
            }
        }

        /// <summary>
        /// Only logs, and sig stays null. Nothing in this class retries the request, so transfers
        /// remain off for the rest of this run.
        /// </summary>
        public void OnSignatureFail(object data, HttpWebResponse response)
        {
            NxLogger.Instance.LogWarning("Failed to create sig for app_key: " + _appid); 
        }

        /// <summary>
        /// Stores the signature for later launches, arms the timer and re-reads the event files
        /// that were skipped while sig was null.
        /// </summary>
        public void OnSignatureSuccess(object data, string signature)
        {
            sig = signature;
            File.WriteAllText(CONFIG_PATH + Path.DirectorySeparatorChar + "sig.json", signature);
            _webCallTimer.Change(5000, Timeout.Infinite);
            NxLogger.Instance.LogInfo("Signature succesfully acquired from API"); 

            RestartTransfers();
        }

        /// <summary>
        /// Builds the full event dictionary on the calling thread; validation, saving and transfer
        /// then continue asynchronously.
        /// </summary>
        public void SendMessage(String eventType, Dictionary<String, Object> message)
        {
            string deviceId = PlayerPrefs.GetString(PLAYER_PREF_DEVIDE_ID, null);

            if (deviceId != null)
            {
                // The generator receives the reversed device id, while the payload below gets the
                // stored, unreversed id.
                char[] charArray = deviceId.ToCharArray();
                Array.Reverse(charArray);
                deviceId = new string(charArray);
            }

            NxLogger.Instance.LogInfo("Event received: " + eventType);
            // GroupBy keeps the first value for each key, so message keys override the generated
            // ones. For example, a message "os"="x" wins over a generated "os"; default values
            // merged next lose to both.
            var combinedDict = Enumerable.GroupBy(message.Concat(NxSDKGeneratedValues.generateStaticValues(conf.getAnalyticsConfig(), deviceId)), d => d.Key).ToDictionary(d => d.Key, d => d.First().Value);

            if (_defaultvalues != null)
                combinedDict = Enumerable.GroupBy(combinedDict.Concat(_defaultvalues), d => d.Key).ToDictionary(d => d.Key, d => d.First().Value);
            
            // With a last-sent time of 1000 and a current time of 1400, the gap of 400 exceeds
            // 300, so the session id goes up by one. When no key exists, the last-sent time is 0,
            // so the first event moves the session from 0 to 1.
            int sessionId = 0;
            if (PlayerPrefs.HasKey(PLAYER_PREF_SESSION_ID))
                sessionId = PlayerPrefs.GetInt(PLAYER_PREF_SESSION_ID);

            long lastEventSent = 0L;
            if (PlayerPrefs.HasKey(PLAYER_PREF_LASET_EVENT_SENT))
                lastEventSent = (long)PlayerPrefs.GetFloat(PLAYER_PREF_LASET_EVENT_SENT);

            long currentTime = NxUtils.GetTimeInMilliseconds() / 1000;

            if ((currentTime - lastEventSent) > IDLE_TIME_FOR_SESSION_ID_CHANGE_MINUTES)
            {
                sessionId += 1;
                PlayerPrefs.SetInt(PLAYER_PREF_SESSION_ID, sessionId);
            }
                            
            // Dictionary.Add throws ArgumentException if the message, generated or default values
            // already contain any of these keys.
            combinedDict.Add(JsonKeys.COMMON_PARAMETER_BATCH_OFFLINE, Application.internetReachability == NetworkReachability.NotReachable);          
            combinedDict.Add(JsonKeys.COMMON_PARAMETER_EVENT_TYPE, eventType);
            combinedDict.Add(JsonKeys.COMMON_PARAMETER_SESSION_ID, sessionId);
            // The timestamp is stored as a double of seconds, which holds current epoch seconds
            // exactly in the payload.
            combinedDict.Add(JsonKeys.COMMON_PARAMETER_APPLICATION_TIMESTAMP, (double)currentTime);
            combinedDict.Add(JsonKeys.COMMON_PARAMETER_CYLETIX_DEVICE_ID, PlayerPrefs.GetString(PLAYER_PREF_DEVIDE_ID));
            
            // Validation runs on its own thread against the conf captured now, even if a new
            // config replaces it later.
            NxAnalyticsValidationTask validationTask = new NxAnalyticsValidationTask(combinedDict, conf);
            validationTask.OnSuccess += OnValidationSuccess;
            validationTask.OnFailWithException += OnValidationFail;

            _validationThread.QueueTask(validationTask);
        }

        /// <summary>
        /// Events read from disk are treated like freshly saved ones.
        /// </summary>
        private void OnReadSuccess(object data)
        {
            CheckAndEnqueueForTransfer(data);
        }

        /// <summary>
        /// A file that fails to read is left on disk and retried on the next RestartTransfers.
        /// </summary>
        private void OnReadFail(object data)
        {
            
        }

        /// <summary>
        /// The random event_id identifies the stored event. The delete task later uses it to build
        /// the file name.
        /// </summary>
        private void OnValidationSuccess(object data)
        {
            JSONObject payload = new JSONObject();
            payload.put("event_id", Guid.NewGuid().ToString());
            payload.put("payload", NxUtils.toEventJSON(data as Dictionary<string, object>, conf));
            NxLogger.Instance.LogInfo("Event successfully validate: " + payload.convertToString()); 

            // Save the payload to the file system 
            NxAnalyticsSaveTask saveTask = new NxAnalyticsSaveTask(payload);
            saveTask.OnSuccess += OnSaveSuccess;
            saveTask.OnFail += OnSaveFailed;

            _filesThread.QueueTask(saveTask);
        }

        /// <summary>
        /// Only validation exceptions are logged. In every failure case the event is neither saved
        /// nor sent.
        /// </summary>
        private void OnValidationFail(object data, Exception ex)
        {
            if (ex is NxValidationException)
            {
                NxLogger.Instance.LogError(ex.ToString());
            }
        }

        /// <summary>
        /// A saved event is queued only after it exists on disk, so the file can be deleted once
        /// the send succeeds.
        /// </summary>
        private void OnSaveSuccess(object data)
        {
            JSONObject payload = data as JSONObject;
            NxLogger.Instance.LogInfo("Event saved: " + payload.convertToString()); 

            // Check if app is ready for transfer
            CheckAndEnqueueForTransfer(data);
        }

        /// <summary>
        /// When transfers are paused or sig is missing, the event is only logged, and it stays on
        /// disk for the next RestartTransfers.
        /// </summary>
        private void CheckAndEnqueueForTransfer(object data)
        {
            if (isReadyForTransfer && sig != null && sig.Count() > 1)
            {
                JSONObject outputData = data as JSONObject;
                string event_name = outputData.getJSONObject("payload").getString("et");

                // Unknown event names get -1 from GetEventPriority, so they go to the normal
                // queue; only priorities above 0 use the priority queue.
                if (conf.GetEventPriority(event_name) > 0)
                {
                    _readyForTransferWithPriority.Enqueue(outputData);
                } else
                {
                    _readyForTransfer.Enqueue(outputData);
                }
            }
            else 
            {
                NxLogger.Instance.LogInfo("Not ready to transfer data to server isReadyForTransfer: " + isReadyForTransfer + " signature present: " + (sig != null)); 
            }
        }

        /// <summary>
        /// An event that failed to save is not enqueued, so it is never sent.
        /// </summary>
        private void OnSaveFailed(object data)
        {
            JSONObject payload = data as JSONObject;
            NxLogger.Instance.LogInfo("Failed to save event: " + payload.convertToString()); 
        }

        private void RestartWebTimer()
        {
            _webCallTimer.Change(5000,Timeout.Infinite);
        }

        /// <summary>
        /// Runs on a thread-pool thread. It either sends one batch or rearms itself.
        /// </summary>
        private void Webcalltimer(object state)
        {
            if (hasInternet && sig != null && sig.Count() > 1)
            {
                // Coming back from a paused state reloads every stored event, because events were
                // skipped while paused.
                if (!isReadyForTransfer)
                {
                    isReadyForTransfer = true;
                    RestartTransfers();
                }
                
                ArrayList payloadItems = new ArrayList();
                // Dequeue from priority queue
                while (_readyForTransferWithPriority.Count > 0)
                {
                    // Priority events are drained first so they lead the batch.
                    payloadItems.Add(_readyForTransferWithPriority.Dequeue());
                }

                // Dequeue from ready for transfer queue
                while (_readyForTransfer.Count > 0)
                {
                    payloadItems.Add(_readyForTransfer.Dequeue());
                }

                if (payloadItems.Count == 0)
                {
                    // With nothing to send, the timer is simply rearmed for another 5 seconds.
                    RestartWebTimer();
                    return;
                }

                // Every queued event goes out in one batch. The timer is not rearmed here, because
                // OnWebCallSuccess or OnWebCallFailed does that.
                NxAnalyticsPayloadWebCallTask webCallTask = new NxAnalyticsPayloadWebCallTask(payloadItems, conf.getAnalyticsConfig());
                webCallTask.OnSuccess += OnWebCallSuccess;
                webCallTask.OnFail += OnWebCallFailed;
                _WebThread.QueueTask(webCallTask);
            }
            else
            {
                NxLogger.Instance.LogInfo("No available internet connection");
                // While paused, new events are only logged by CheckAndEnqueueForTransfer, and
                // their files stay on disk.
                isReadyForTransfer = false;
                RestartWebTimer();
            }
        }

        private void RestartTransfers()
        {
            // New empty queues discard the in-memory entries. This loses no event, because each
            // unsent event is still a file that ReadEventFromFileSystem queues again.
            _readyForTransfer = new NxAnalyticsConcurrentUniqueElement<JSONObject>(new MessageEqualityComparer());
            _readyForTransferWithPriority = new NxAnalyticsConcurrentUniqueElement<JSONObject>(new MessageEqualityComparer());
            // Load events from file system
            ReadEventFromFileSystem();
            NxLogger.Instance.LogInfo("Transfer restarted"); 
        }

        // Called when web web call succided on sending analytics payload
        private void OnWebCallSuccess(object data)
        {
            NxLogger.Instance.LogInfo("Event sent succefully"); 
            // The streak of failures ends here, and each sent payload's file is queued for
            // deletion on the file thread.
            _webCallFailCount = 0;
            ArrayList payloads = data as ArrayList;
            foreach (JSONObject payload in payloads)
            {
                NxAnalyticsDeleteTask deleteTask = new NxAnalyticsDeleteTask(payload);
                deleteTask.OnSuccess += OnDeleteSucceded;
                deleteTask.OnFail += OnDeleteFailed;
                _filesThread.QueueTask(deleteTask);
            }
            RestartWebTimer();
        }

        // Called when web web call failed on sending analytics payload
        private void OnWebCallFailed(object data)
        {
            NxLogger.Instance.LogWarning("Event failed to send"); 
            // Each payload is enqueued again for the next tick. If transfers are paused, it is
            // only logged, and its file remains.
            _webCallFailCount++;
            ArrayList payloads = data as ArrayList;
            foreach (JSONObject payload in payloads)
            {
                CheckAndEnqueueForTransfer(payload);
            }

            RestartWebTimer();
        }

        // Called when file delete succeded for sent analytics payload
        private void OnDeleteSucceded(object data) 
        {
            NxLogger.Instance.LogInfo("Event deleted succefully"); 
        }

        // Called when file delete failed for sent analytics payload
        private void OnDeleteFailed(object data)
        {
            // The file stays on disk, so its event is read and sent again on a later
            // RestartTransfers.
            NxLogger.Instance.LogWarning("Event failed to delete"); 
        }
    }  

    /// <summary>
    /// Each operation takes the lock, but Count and Dequeue lock separately. A check followed by a
    /// dequeue is therefore not atomic.
    /// </summary>
    internal class NxAnalyticsConcurrentQueue<T>
    {
        private Queue<T> queue;
        private readonly object syncLock = new object();

        public NxAnalyticsConcurrentQueue()
        {
            queue = new Queue<T>();
        }

        public int Count { 
            get { 
                lock (syncLock)
                {
                    return queue.Count;
                }
            }
        }

        public void Enqueue(T obj)
        {
            lock (syncLock)
            {
                queue.Enqueue(obj);
            }
        }

        public T Dequeue()
        {
            lock (syncLock)
            {
                return queue.Dequeue();
            }
        }

    } 

    /// <summary>
    /// A locked FIFO queue that ignores an element when an equal one, under the given comparer, is
    /// already queued.
    /// </summary>
    internal class NxAnalyticsConcurrentUniqueElement<T>
    {
        private Queue<T> queue;
        private IEqualityComparer<T> comperer;
        private readonly object syncLock = new object();

        public NxAnalyticsConcurrentUniqueElement(IEqualityComparer<T> comp)
        {
            queue = new Queue<T>();
            comperer = comp;
        }

        public int Count { 
            get { 
                lock (syncLock)
                {
                    return queue.Count;
                }
            }
        }

        public void Enqueue(T obj)
        {
            lock (syncLock)
            {
                // Contains scans the whole queue, so each enqueue costs time in proportion to the
                // queue length.
                if (!queue.Contains<T>(obj, comperer))
                    queue.Enqueue(obj);
            }
        }

        public T Dequeue()
        {
            lock (syncLock)
            {
                // Queue<T>.Dequeue throws InvalidOperationException when the queue is empty.
                return queue.Dequeue();
            }
        }

    }

    class NxAnalyticsConfigFileWebCallTask : WebCallTask
    {
        static string SIGNATURE_PATH_URL = "api/config";
        public delegate void successwithconfig(string config);
        public successwithconfig OnSuccessWithConfig;

        public NxAnalyticsConfigFileWebCallTask(object data, NxClientAnalyticsConfig conf) : base(data, conf)
        {
            // The URL is the environment's config server URL followed by "api/config", so that
            // base must end with a path separator.
            SERVER_URL = conf.getConfigServerURLs(NxAnalytics.Instance.ENVIRONMENT) + SIGNATURE_PATH_URL;
        }

        public override void Run()
        {
            try
            {
                // Sends the current version value so the server can decide whether a newer config
                // exists.
                Dictionary<String, Object> headers = new Dictionary<String, Object>()
                {
                    {"current_version", _conf.getConfigValue(JsonKeys.COMMON_PARAMETER_SDK_VERSION_CONFIG)}
                };

                String newConfig = GetData(headers);

                // An empty response means there is no update, and no callback is raised.
                if (newConfig.Length > 0) {
                    OnSuccessWithConfig(newConfig);
                }
            }
            catch (Exception)
            {
                // Any exception, including one thrown by the OnSuccessWithConfig handler while
                // parsing the new config, is reported through OnFail.
                OnFail(_data);
            }
        }
    }

    public class NxAnalyticsConfiguration
    {
        private ArrayList configErrors;
        private Dictionary<String, EventSpec> eventsByName;
        private NxClientAnalyticsConfig clientConfig;

        /// <summary>
        /// A JSONException while reading the analytics section is swallowed; populateEventSpecs
        /// records its own parse errors in configErrors.
        /// </summary>
        public NxAnalyticsConfiguration(JSONObject jsonConfig)
        {
            configErrors = new ArrayList();
            eventsByName = new Dictionary<String, EventSpec>();
            try
            {
                JSONObject analyticsConfig = jsonConfig.getJSONObject(JsonKeys.ANALYTICS_CONFIGURATION);
                clientConfig = new NxClientAnalyticsConfig(analyticsConfig);
                populateEventSpecs(jsonConfig);
            }
            catch (JSONException)
            {
                
            }
        }

        /// <summary>
        /// Matched as substrings of the lower-cased value source, so "SDK" or "developer_input"
        /// also count.
        /// </summary>
        static String SOURCE_SDK = "sdk";
        static String SOURCE_DEVELOPER = "developer";

        // Check for collision in the column spec map
        private static List<String> checkCollisions(Dictionary<String, ColumnSpec> shortNameCollisionMap, Dictionary<String, ColumnSpec> colNameCollisionMap, ColumnSpec colSpec, String parent)
        {
            // Returns one message for each collision found; an empty list means the column is
            // accepted.
            List<String> list = new List<String>();

            if (colNameCollisionMap.ContainsKey(colSpec.getColumnName()))
            {
                list.Add("Config collision in " + parent + " for column name " + colSpec.getColumnName());
            }
            if (shortNameCollisionMap.ContainsKey(colSpec.getColumnName()))
            {
                list.Add("Config collision in " + parent + " for short name " + colSpec.getShortname());
            }

            return list;
        }
                
        /// <summary>
        /// Builds one EventSpec per event: the common parameters first, then the event's own
        /// parameters, which replace a common spec of the same name.
        /// </summary>
        private void populateEventSpecs(JSONObject jsonConfig)
        {
            List<String> emptyList = new List<String>();
            Dictionary<String, ColumnSpec> idParamsByName = new Dictionary<String, ColumnSpec>();
            Dictionary<String, ColumnSpec> shortNameCollisionMap = new Dictionary<string, ColumnSpec>();
            Dictionary<String, ColumnSpec> colNameCollisionMap = new Dictionary<string, ColumnSpec>();

            try
            {
                JSONArray idParamArray = jsonConfig.getJSONArray(JsonKeys.PARAMETERS_FOR_ALL_EVENTS);
                for (int i = 0; i < idParamArray.length(); i++)
                {
                    JSONObject idParam = idParamArray.getJSONObject(i);
                    ColumnSpec colSpec = new ColumnSpec(idParam);

                    // Columns from other sources are skipped without an error and are not added to
                    // any event.
                    if (!isSDKOrDeveloperSource(colSpec))
                    {
                        continue;
                    }

                    if (colSpec.isValid())
                    {
                        List<String> collisionList = checkCollisions(shortNameCollisionMap, colNameCollisionMap,
                                colSpec, JsonKeys.PARAMETERS_FOR_ALL_EVENTS);

                        if (collisionList.Count > 0)
                        {
                            configErrors.AddRange(collisionList);
                        }
                        else
                        {
                            // A repeated common column name makes Dictionary.Add throw
                            // ArgumentException, which the JSONException handler below does not
                            // catch.
                            idParamsByName.Add(colSpec.getColumnName(), colSpec);
                            emptyList.Add(colSpec.getColumnName());
                        }
                    }
                    else
                    {
                        configErrors.Add("Invalid Column Spec: " + idParam.ToString() + " in "
                                + JsonKeys.PARAMETERS_FOR_ALL_EVENTS);
                        configErrors.AddRange(colSpec.getErrors());
                    }
                }

                JSONObject jsonEvents = jsonConfig.getJSONObject(JsonKeys.EVENTS);
                foreach (String eventName in ((Dictionary<String, Object>)jsonEvents).Keys)
                {
                    // Each event gets its own copy, so an override here does not affect other
                    // events.
                    Dictionary<String, ColumnSpec> paramMap = idParamsByName.ToDictionary(entry => entry.Key, entry => entry.Value);
                    JSONObject jsonEvent = jsonEvents.getJSONObject(eventName);
                    JSONArray paramArray = jsonEvent.getJSONArray(JsonKeys.PARAMETERS);
                    List<String> paramNameList = new List<String>();
                    paramNameList.AddRange(emptyList);

                    for (int i = 0; i < paramArray.length(); i++)
                    {
                        JSONObject jsonCol = paramArray.getJSONObject(i);
                        ColumnSpec colSpec = new ColumnSpec(jsonCol);
                        if (colSpec.isValid())
                        {
                            List<String> collisionList = checkCollisions(shortNameCollisionMap, colNameCollisionMap, colSpec,
                                    JsonKeys.PARAMETERS_FOR_ALL_EVENTS);

                            if (collisionList.Count > 0)
                            {
                                configErrors.AddRange(collisionList);
                            }
                            else {
                                // The event's spec replaces the common one, and the name is
                                // appended to the list again, so the list can hold it twice.
                                if (paramMap.ContainsKey(colSpec.getColumnName()))
                                {
                                    paramMap.Remove(colSpec.getColumnName());
                                }
                                paramMap.Add(colSpec.getColumnName(), colSpec);
                                paramNameList.Add(colSpec.getColumnName());
                            }
                        }
                        else 
                        {
                            configErrors.Add("Invalid Column Spec: " + jsonCol.ToString() + " in " + JsonKeys.PARAMETERS);
                            configErrors.AddRange(colSpec.getErrors());
                        }
                    }
                    // The priority read here is what GetEventPriority returns and what sends an
                    // event to the priority queue.
                    EventSpec spec = new EventSpec(eventName, jsonEvent.getInt(JsonKeys.EVENT_PRIORITY), paramNameList, paramMap);
                    eventsByName.Add(eventName, spec);
                }
            }
            catch (JSONException ex)
            {
                // The first JSONException stops parsing the rest of the events, and recording it
                // makes isValid return false.
                configErrors.Add(ex.ToString());
            }            
        }

        public NxClientAnalyticsConfig getAnalyticsConfig() {
            return clientConfig;
        }

        public bool isValid()
        {
            // A configuration is usable only with no parse or collision errors and a valid client
            // section.
            return configErrors.Count == 0 && clientConfig.isValid();
        }

        /// <summary>
        /// Throws on the first problem: an unknown event type, a missing required column, a value
        /// that breaks its restriction, or a key not defined for the event.
        /// </summary>
        public void validateEventData(Dictionary<String, Object> eventParams)
        {
            string event_type = eventParams[EventKeys.EVENT_TYPE].ToString();
            NxLogger.Instance.LogInfo("Validating event: " + event_type); 
            EventSpec spec = null;
            eventsByName.TryGetValue(event_type, out spec);

            if (spec == null)
            {
                NxInvalidEventTypeException ex = new NxInvalidEventTypeException();
                ex.event_type = event_type;
                throw ex;
            }
            List<String> requiredParams = spec.getEventColumnList();

            foreach (String requiredColumn in requiredParams)
            {
                // Every listed name is also a key of the map, because both are filled together in
                // populateEventSpecs.
                ColumnSpec colSpec = spec.GetColumnSpecMap()[requiredColumn];

                if (!eventParams.ContainsKey(requiredColumn))
                {
                    if (isSDKOrDeveloperSource(colSpec) && colSpec.isRequired())
                    {
                        // The signature column is exempt even when marked required.
                        if(colSpec.getColumnName().Equals(JsonKeys.COMMON_PARAMETER_SIGNATURE)) {
                            continue;
                        }
                        throw new NxRequiredAttributeNotFoundException { event_type = event_type, required_attribute = requiredColumn };
                    }

                }
                else
                {
                    object value = eventParams[requiredColumn];
                    try
                    {
                        colSpec.validateValue(value);
                    }
                    catch (NxParamRestrictionExeption ex)
                    {
                        // Adds the event and column to the restriction exception before rethrowing
                        // it.
                        ex.event_type = event_type;
                        ex.column_name = requiredColumn;
                        throw ex;
                    }
                }
            }

            // A second pass rejects any key that is not defined for this event, including common
            // keys that the configuration does not list.
            foreach (String columnName in eventParams.Keys)
            {
                ColumnSpec tempColSec = null;
                spec.GetColumnSpecMap().TryGetValue(columnName, out tempColSec);
                if (tempColSec == null)
                {
                    throw new NxUndefinedAttributeException { undefined_attribute = columnName, event_type = event_type };
                }
            }

        }

        private bool isSDKOrDeveloperSource(ColumnSpec columnSpec)
        {
            // A null spec is treated as coming from neither source.
            if(columnSpec == null) {
                return false;
            }
            String source = columnSpec.getValueSource().ToLower();

            return source.Contains(SOURCE_SDK) || source.Contains(SOURCE_DEVELOPER);
        }

        public Dictionary<String, ColumnSpec> getColumnSpecMap(String event_name)
        {
            // Throws KeyNotFoundException for an unknown event name.
            return eventsByName[event_name].GetColumnSpecMap();
        }

        public int GetEventPriority(String event_name)
        {
            EventSpec spec = null;
            eventsByName.TryGetValue(event_name, out spec);
            // Unknown event names return -1, which callers treat as no priority.
            return spec == null ? -1 : spec.getPriority();
        }
    }

    class NxAnalyticsDeleteTask : INxAnalyticsTask
    {
        public NxAnalyticsDeleteTask(object data)
            : base(data)
        {

        }

        public override void Run()
        {
            JSONObject payload = _data as JSONObject;
            string file = payload.getString("event_id");
            // For example, event_id "abc" maps to ANALYTICS_PATH/abc.json.
            string filePath = NxAnalytics.Instance.ANALYTICS_PATH + Path.DirectorySeparatorChar + file + ".json";
            // File.Delete does not throw when the file is already gone, but other IO exceptions
            // escape Run before OnSuccess is raised.
            System.IO.File.Delete(filePath);
            OnSuccess(_data);
        }
    }
}
