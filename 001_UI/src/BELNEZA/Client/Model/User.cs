/*
 * Builds the user payload sent for sign-in, with each field mapped to a JSON key for Newtonsoft.
 * Every creation path except the parameterless constructor runs UpdateUserInfo. That method stamps
 * the current time zone, platform, push token, locale, country and a fresh DeviceConfig onto the
 * object. The static factories first attach provider credentials (a Facebook token, Game Center
 * info or a Google Play token) and then call it. The two public constructors set email and
 * password or a guest token before calling it. As a result, the device and locale fields always
 * describe the moment the object was built.
 */
using UnityEngine;
using BELNEZA.Client.Service;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace BELNEZA.Client.Model
{
    public class User
    {
        #region Members

        [JsonProperty("_id")]
        public string Id;
        [JsonProperty("name")]
        public string Name;
        [JsonProperty("nickname")]
        public string Nickname;
        [JsonProperty("sel_chr")]
        public string SelectedCharacter;
        [JsonProperty("email")]
        public string Email;
        [JsonProperty("password")]
        public string Password;
        [JsonProperty("tz")]
        public int TimeZone;
        [JsonProperty("platform")]
        public string Platform;
        [JsonProperty("push_token")]
        public string PushToken;
        [JsonProperty("lang")]
        public string Language;
        [JsonProperty("country")]
        public string Country;
        [JsonProperty("tags")]
        public List<string> Tags;
        [JsonProperty("facebook")]
        public UserAuthService Facebook;
        [JsonProperty("gamecenter")]
        public UserAuthService GameCenter;
        [JsonProperty("google")]
        public UserAuthService Google;
        [JsonProperty ("device_config")]
        public DeviceConfig DeviceConfig;
        [JsonProperty ("guest")]
        public bool Guest;
        [JsonProperty ("created_at")]
        public int CreatedAt;
        [JsonProperty ("fy_id")]
        public string FyId;
        [JsonProperty ("monthly_logins")]
        public int MonthlyLogins;
        [JsonProperty ("total_daily_logins")]
        public int TotalDailyLogins;
        [JsonProperty ("require_consent")]
        public bool RequireConsent;


        /// <summary>
        /// Marked JsonIgnore, so the guest access token set by the string constructor stays out of
        /// the serialized user.
        /// </summary>
        [JsonIgnore]
        public string GuestToken;
        #endregion

        #region Utils

        /// <summary>
        /// Stays 0 unless UpdateUserInfo finds Setup.ServerDebugSlowAndErrorsEnabled set, in which
        /// case it becomes 7.
        /// </summary>
        public int _expireTokenMin = 0;

        /// <summary>
        /// Credentials held by the Game Center and Google Play factories; unlike the members above,
        /// these carry no JsonProperty key.
        /// </summary>
        public GameCenterInfo _gcInfo;
        public string _gpToken;

        public User()
        {
                
        }

        public User(string email, string password)
        {
            Email = email;
            Password = password;

            UpdateUserInfo ();
        }

        /// <summary>
        /// Guest path: the token is kept only in GuestToken, which serialization skips, and then
        /// device details are filled.
        /// </summary>
        public User(string accessToken)
        {
            GuestToken = accessToken;

            UpdateUserInfo ();
        }

        /// <summary>
        /// Can run more than once on the same object; each call overwrites these fields with
        /// current values.
        /// </summary>
        protected void UpdateUserInfo()
        {
            // TotalHours is cast to int, which truncates toward zero: a +5:30 offset becomes 5 and
            // a -3:30 offset becomes -3.
            TimeZone = (int)System.TimeZone.CurrentTimeZone.GetUtcOffset(System.DateTime.Now).TotalHours;
            Platform = ClientManager.Instance.Platform ();
            PushToken = ClientManager.Instance.DeviceToken ();
            Language = LocalizationManager.Locale;
            Country = LocalizationManager.Instance.GetCountryCode ();

            // A new DeviceConfig replaces any earlier one on every call.
            DeviceConfig = new DeviceConfig ();

            DeviceConfig.Model = SystemInfo.deviceModel;
            DeviceConfig.OS = SystemInfo.operatingSystem;
            DeviceConfig.Ram = SystemInfo.systemMemorySize;
            DeviceConfig.GPU = SystemInfo.graphicsDeviceName;
            DeviceConfig.CPU = SystemInfo.processorType;

            if (Setup.ServerDebugSlowAndErrorsEnabled)
            {
                _expireTokenMin = 7;
            }
        }

        #endregion

        #region Constructors
        /// <summary>
        /// The only credential is the Facebook token inside a new UserAuthService, whose ID stays
        /// null.
        /// </summary>
        public static User FacebookLogin(string accessToken)
        {
            User user = new User ();
            user.Facebook = new UserAuthService ();
            user.Facebook.Token = accessToken;

            user.UpdateUserInfo ();

            return user;
        }

        public static User GameCenterLogin(GameCenterInfo info)
        {
            User user = new User ();
            user._gcInfo = info;

            user.UpdateUserInfo ();

            return user;
        }

        public static User GooglePlayLogin(string token, string name)
        {
            User user = new User ();
            user._gpToken = token;

            user.UpdateUserInfo ();

            return user;
        }
			
        /// <summary>
        /// Attaches no credentials at all; only the device and locale fields from UpdateUserInfo
        /// are set.
        /// </summary>
        public static User GuestUser()
        {
            User user = new User ();

            user.UpdateUserInfo ();

            return user;
        }

        #endregion
    }
}
