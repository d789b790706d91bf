// Stands in for Unity's engine (UnityEngine): Application — platform, paths, log event, OpenURL/Quit (logged).
using System;
using System.IO;
using System.Linq;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17 }
    public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }
    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese, Finnish,
        French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian,
        Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian,
        Vietnamese, ChineseSimplified, ChineseTraditional, Unknown, Hugarian = Hungarian
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;
        public static event Action quitting;
        static string s_PersistentDataPath;

        /// <summary>
        /// isPlaying is always true here, while Unity returns false in the editor outside Play
        /// mode.
        /// </summary>
        public static bool isPlaying => true;
        public static bool isMobilePlatform => true;
        /// <summary>
        /// The platform is always Android whatever host runs this stub, unlike Unity, which reports
        /// the platform it actually runs on.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.Android;
        public static SystemLanguage systemLanguage => SystemLanguage.English;
        public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }

        /// <summary>Env UNITY_PERSISTENT_DATA_PATH, else &lt;temp&gt;/standin-player, unless SetPersistentDataPath chose another.</summary>
        public static string persistentDataPath
        {
            get
            {
                var p = s_PersistentDataPath;
                if (string.IsNullOrEmpty(p)) p = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                return Dir(string.IsNullOrEmpty(p) ? Path.Combine(Path.GetTempPath(), "standin-player") : p);
            }
        }
        public static string temporaryCachePath => Dir(Path.Combine(Path.GetTempPath(), "standin-player-cache"));
        public static string dataPath => Resources.Roots.Select(Path.GetDirectoryName).FirstOrDefault() ?? AppContext.BaseDirectory.TrimEnd('/', '\\');
        public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");

        /// <summary>Stand-in own: moves persistentDataPath (tests isolate PlayerPrefs and files); PlayerPrefs are read again from there.</summary>
        public static void SetPersistentDataPath(string path) { s_PersistentDataPath = path; PlayerPrefs.Reset(); }
        static string Dir(string path) { Directory.CreateDirectory(path); return path; }

        /// <summary>
        /// OpenURL only writes a log line here; Unity opens the URL in the system browser.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("Application.OpenURL: " + url);
        /// <summary>
        /// Quit never ends the process here: it logs, sends OnApplicationQuit to live behaviours,
        /// raises quitting and saves PlayerPrefs, then returns to the caller.
        /// </summary>
        public static void Quit()
        {
            Debug.Log("Application.Quit()");
            foreach (var mb in Player.s_Behaviours.ToArray()) if (Object.IsAlive(mb)) Messages.Call(mb, "OnApplicationQuit");
            quitting?.Invoke();
            PlayerPrefs.Save();
        }

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            logMessageReceivedThreaded?.Invoke(condition, stackTrace, type);
            logMessageReceived?.Invoke(condition, stackTrace, type);
        }
    }
}
