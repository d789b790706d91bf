using Newtonsoft.Json;
using UnityEngine;

namespace UI
{
    /// <summary>
    /// The player's screen recording settings (camera and microphone), kept in PlayerPrefs.
    /// </summary>
    public class ReplayKitOptions
    {
        public enum RecordType
        {
            RECORD,
            BROADCAST
        }

        private const string PLAYER_PREFS_REPLAY_KIT_OPTIONS_KEY = "PLAYER_PREFS_REPLAY_KIT_OPTIONS_KEY";

        public bool CameraEnabled;
        public bool MicrophoneEnabled;

        /// <summary>
        /// Null until options have been saved once.
        /// </summary>
        public static ReplayKitOptions GetReplayKitOptions()
        {
            string json = PlayerPrefs.GetString(PLAYER_PREFS_REPLAY_KIT_OPTIONS_KEY, string.Empty);
            if (string.IsNullOrEmpty(json))
            {
                return null;
            }

            return JsonConvert.DeserializeObject<ReplayKitOptions>(json);
        }

        public static void SaveReplayKitOptions(ReplayKitOptions options)
        {
            PlayerPrefs.SetString(PLAYER_PREFS_REPLAY_KIT_OPTIONS_KEY, JsonConvert.SerializeObject(options));
            PlayerPrefs.Save();
        }
    }
}
