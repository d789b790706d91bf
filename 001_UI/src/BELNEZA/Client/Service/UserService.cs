using System;
using System.Collections;
using System.Collections.Generic;
using BELNEZA.Client.Model;
using Newtonsoft.Json;
using UnityEngine;

namespace BELNEZA.Client.Service
{
    /// <summary>
    /// The signed-in user's account, stats and profile. The user, stats and inventory a response
    /// carries are taken over by ClientManager's middleware before the callback runs, so methods
    /// that report only an error leave the caller to read ClientManager.User / UserStat.
    /// </summary>
    public class UserService
    {
        /// <summary>
        /// Sign-in attempts while Google Play has not yet handed over the player's id.
        /// </summary>
        private const int GOOGLE_LOGIN_MAX_ATTEMPTS = 3;

        public UserService()
        {

        }

        /// <summary>
        /// Refreshes ClientManager.UserStat.
        /// </summary>
        public void GetUserStat(Action<ResponseError> callback)
        {
            ClientManager.Instance.Client.At("/user/stat").Get<OZResponseWrapper<UserStat>>((err, res) =>
            {
                callback(err);
            });
        }

        /// <summary>
        /// Refreshes the PVP season (PVPMainController.SeasonInfo) and the user's stats.
        /// </summary>
        public void GetPvpInfo(Action<ResponseError> callback)
        {
            ClientManager.Instance.Client.At("/user/pvp").Get<OZResponseWrapper<PVPSeasonInfo>>((err, res) =>
            {
                if (err != null)
                {
                    callback(err);
                    return;
                }
                global::UI.PVPMainController.SeasonInfo = res.result;
                callback(null);
            });
        }

        /// <summary>
        /// Counts today's login on the server, which grants the day's calendar reward; the user
        /// passed back carries the updated login counts.
        /// </summary>
        public void CheckDailyRewards(Action<ResponseError, User> callback)
        {
            ClientManager.Instance.Client.At("/user/daily-rewards").Post<OZResponseWrapper<User>>((err, res) =>
            {
                if (err != null)
                {
                    callback(err, null);
                    return;
                }
                callback(null, res.result);
            });
        }

        /// <summary>
        /// Signs in with the Google Play account now signed in on the device. The server answers
        /// with the account linked to it and that account's access token, which may belong to
        /// another account than the one playing (see ClientManager.SwitchAccount). While Google
        /// Play has not handed over the player's id yet, it tries again a second later.
        /// </summary>
        public void LoginWithGooglePlay(Action<ResponseError, User> callback, int attempt)
        {
            string googleId = Social.localUser.id;
            if (!Social.localUser.authenticated || string.IsNullOrEmpty(googleId))
            {
                if (attempt + 1 < GOOGLE_LOGIN_MAX_ATTEMPTS)
                {
                    ClientManager.Instance.StartCoroutine(LoginWithGooglePlayLater(callback, attempt + 1));
                }
                else
                {
                    callback(new ResponseError("ID_ERROR_PROCESSING_REQUEST"), null);
                }
                return;
            }

            User user = User.GooglePlayLogin(googleId, Social.localUser.userName);
            user.Google = new UserAuthService { ID = googleId };
            LoginRequest request = new LoginRequest(ClientManager.Instance.DeviceToken(), user, ClientManager.offlineConsentSessionValid);
            ClientManager.Instance.Client.At("/user/login/google").Body(request).Post<OZResponseWrapper<User>>((err, res) =>
            {
                if (err != null)
                {
                    callback(err, null);
                    return;
                }
                callback(null, res.result);
            });
        }

        private IEnumerator LoginWithGooglePlayLater(Action<ResponseError, User> callback, int attempt)
        {
            yield return new WaitForSeconds(1f);
            LoginWithGooglePlay(callback, attempt);
        }

        /// <summary>
        /// Links the signed-in Google Play account to the playing account. A 409 error means the
        /// Google account already belongs to another account.
        /// </summary>
        public void LinkGooglePlay(Action<ResponseError> callback)
        {
            Dictionary<string, object> body = new Dictionary<string, object>();
            body["google"] = new UserAuthService { ID = Social.localUser.id };
            ClientManager.Instance.Client.At("/user/google/link").Body(body).Post<OZResponseWrapper<User>>((err, res) =>
            {
                callback(err);
            });
        }

        /// <summary>
        /// Another player's profile by nickname ("name#tag"). Sent in the body, since a '#' in a
        /// query string would cut the URL.
        /// </summary>
        public void GetUserProfile(string nickname, Action<ResponseError, UserProfileResponse> callback)
        {
            Dictionary<string, object> body = new Dictionary<string, object>();
            body["nickname"] = nickname;
            ClientManager.Instance.Client.At("/user/profile").Body(body).Post<OZResponseWrapper<UserProfileResponse>>((err, res) =>
            {
                if (err != null)
                {
                    callback(err, null);
                    return;
                }
                callback(null, res.result);
            });
        }

        public void SearchUser(SearchUserQuery query, Action<ResponseError, SearchUserResponse> callback)
        {
            ClientManager.Instance.Client.At("/user/search").Body(query).Post<OZResponseWrapper<SearchUserResponse>>((err, res) =>
            {
                if (err != null)
                {
                    callback(err, null);
                    return;
                }
                callback(null, res.result);
            });
        }

        /// <summary>
        /// Sets the name part of the nickname; the server keeps the "#tag" and checks the name
        /// against the nickname rules of the game data.
        /// </summary>
        public void SetNickname(string nickname, Action<ResponseError> callback)
        {
            Dictionary<string, object> body = new Dictionary<string, object>();
            body["nickname"] = nickname;
            ClientManager.Instance.Client.At("/user/nickname").Body(body).Post<OZResponseWrapper<User>>((err, res) =>
            {
                callback(err);
            });
        }

        /// <summary>
        /// The graphics profile the server picks for this device; null when it has none.
        /// </summary>
        public void GetServerProfile(DeviceConfig deviceConfig, Action<ResponseError, RenderProfile> callback)
        {
            Dictionary<string, object> body = new Dictionary<string, object>();
            body["device_config"] = deviceConfig;
            ClientManager.Instance.Client.At("/user/render-profile").Body(body).Post<OZResponseWrapper<RenderProfile>>((err, res) =>
            {
                if (err != null)
                {
                    callback(err, null);
                    return;
                }
                callback(null, res.result);
            });
        }
    }

    /// <summary>
    /// Player search filters. AlreadyInGuild true also lists players who are in a guild.
    /// </summary>
    public class SearchUserQuery
    {
        [JsonProperty("nickname")]
        public string NickName;
        [JsonProperty("min_level")]
        public int MinLevel;
        [JsonProperty("in_guild")]
        public bool AlreadyInGuild;
    }

    public class SearchUserResponse
    {
        [JsonProperty("users")]
        public List<SearchedUser> Users;
    }

    /// <summary>
    /// One player found by a search; Guild and Icon are empty for a player without a guild.
    /// </summary>
    public class SearchedUser
    {
        [JsonProperty("nickname")]
        public string Nickname;
        [JsonProperty("guild")]
        public string Guild;
        [JsonProperty("icon")]
        public string Icon;
        [JsonProperty("trophies")]
        public int Trophies;
        [JsonProperty("level")]
        public int Level;
        [JsonProperty("league")]
        public int League;
    }

    /// <summary>
    /// Another player's profile: account, stats, selected character with its companions, and PVP
    /// and Rainbow Road records.
    /// </summary>
    public class UserProfileResponse
    {
        [JsonProperty("user")]
        public User User;
        [JsonProperty("stat")]
        public UserStat Stat;
        [JsonProperty("character")]
        public Character Character;
        [JsonProperty("companions")]
        public List<Companion> Companions;
        [JsonProperty("pvp")]
        public UserPVPRecord UserPVP;
        [JsonProperty("rr_campaign")]
        public UserRRCampaignRecord UserRRCampaign;
    }

    public class UserPVPRecord
    {
        [JsonProperty("wins")]
        public int TotalWins;
        [JsonProperty("highest_trophies")]
        public int HighestTrophies;
    }

    /// <summary>
    /// TrophyStatus is set once the player has earned the Rainbow Road trophy.
    /// </summary>
    public class UserRRCampaignRecord
    {
        [JsonProperty("trophy")]
        public bool TrophyStatus;
        [JsonProperty("waves")]
        public int WavesCompleted;
    }

    /// <summary>
    /// The current PVP season: its number, when it ends (Unix seconds) and the player's and the
    /// guild's rank in it (0 while unranked).
    /// </summary>
    public class PVPSeasonInfo
    {
        [JsonProperty("season")]
        public int CurrentSeason;
        [JsonProperty("end_time")]
        public double EndTime;
        [JsonProperty("user_rank")]
        public int UserRank;
        [JsonProperty("guild_rank")]
        public int GuildRank;
    }

    /// <summary>
    /// Game Center sign-in details a User carries; nothing of them is read on this platform.
    /// </summary>
    public class GameCenterInfo
    {
    }
}
