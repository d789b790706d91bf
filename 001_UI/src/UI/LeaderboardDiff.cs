/*
 * Works out how far each leaderboard entry moved since that board was last seen, and writes the
 * result into each entry's PositionChange. The public user and guild methods build a PlayerPrefs
 * key from the user ID, a prefix, the scope and the leaderboard type. They then hand a
 * LeaderboardInfo list to GetChangeForLeaderboard. That method loads the cached positions for the
 * key. If any entry is new or has moved, it recomputes every change, stores the new snapshot and
 * saves it; otherwise it copies the stored changes back onto the entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BELNEZA.Client;
using BELNEZA.Client.Service;
using UnityEngine;
using Newtonsoft.Json;

namespace UI
{

    public class LeaderboardDiff
    {
        public class PositionCache
        {
            public int Position;
            public int PositionChange;

            public PositionCache(int position, int positionChange)
            {
                Position = position;
                PositionChange = positionChange;
            }
        }

        /// <summary>
        /// For each key, a map from entry Id to that entry's last Position and PositionChange.
        /// </summary>
        private Dictionary<string, Dictionary<string, PositionCache>> _leaderboardCache = new Dictionary<string, Dictionary<string, PositionCache>>();

        private const string LEADERBOARD_CACHE_PREF_KEY_PREFIX = "LEADERBOARD_CACHE_";

        private const string LEADERBOARD_CACHE_PREF_GLOBAL_USER_SUFFIX = "USER_GLOBAL";
        private const string LEADERBOARD_CACHE_PREF_GLOBAL_GUILDS_SUFFIX = "GUILDS_GLOBAL";
        private const string LEADERBOARD_CACHE_PREF_LOCAL_USER_SUFFIX = "USER_LOCAL";
        private const string LEADERBOARD_CACHE_PREF_LOCAL_GUILDS_SUFFIX = "GUILDS_LOCAL";

        public void GetChangeForUsers(bool global, List<UserLeaderboardInfo> userLeaderboard, LeaderboardType leaderboardType)
        {
            if (userLeaderboard == null || userLeaderboard.Count <= 0)
            {
                return;
            }

            string modeKey = string.Empty;
            if (global)
            {
                modeKey = LEADERBOARD_CACHE_PREF_GLOBAL_USER_SUFFIX + leaderboardType.ToString();
            }
            else
            {
                modeKey = LEADERBOARD_CACHE_PREF_LOCAL_USER_SUFFIX + leaderboardType.ToString();
            }

            List<LeaderboardInfo> infos = userLeaderboard.Cast<LeaderboardInfo>().ToList();
            // The key is the user Id, then LEADERBOARD_CACHE_, then USER_GLOBAL or USER_LOCAL,
            // then the type name. This gives each user, scope and type its own cache.
            GetChangeForLeaderboard(ClientManager.Instance.User.Id + LEADERBOARD_CACHE_PREF_KEY_PREFIX + modeKey, infos);
        }

        public void GetChangeForGuilds(bool global, List<GuildsLeaderboardInfo> guildsLeaderboard, LeaderboardType leaderboardType)
        {
            if (guildsLeaderboard == null || guildsLeaderboard.Count <= 0)
            {
                return;
            }

            string modeKey = string.Empty;
            if (global)
            {
                modeKey = LEADERBOARD_CACHE_PREF_GLOBAL_GUILDS_SUFFIX + leaderboardType.ToString();
            }
            else
            {
                modeKey = LEADERBOARD_CACHE_PREF_LOCAL_GUILDS_SUFFIX + leaderboardType.ToString();
            }

            List<LeaderboardInfo> infos = guildsLeaderboard.Cast<LeaderboardInfo>().ToList();
            // Guild boards use the GUILDS suffixes, so they never share a cache with user boards
            // of the same type.
            GetChangeForLeaderboard(ClientManager.Instance.User.Id + LEADERBOARD_CACHE_PREF_KEY_PREFIX + modeKey, infos);
        }

        private void GetChangeForLeaderboard(string key, List<LeaderboardInfo> userLeaderboard)
        {
            bool needsToUpdateCache = false;

            // Leaves an entry for the key in _leaderboardCache, so the lookups below can index it
            // directly.
            GetLeaderboardCache(key);

            // Entries with an empty Id are skipped. The first new or moved entry is enough to
            // trigger a full rebuild, while entries that dropped off the board do not count as a
            // change.
            for (int i = 0; i < userLeaderboard.Count; i++)
            {
                if (string.IsNullOrEmpty(userLeaderboard[i].Id))
                {
                    continue;
                }

                if (PositionHasChanged(key, userLeaderboard[i]))
                {
                    needsToUpdateCache = true;
                    break;
                }
            }

            if (needsToUpdateCache)
            {
                Dictionary<string, PositionCache> newCache = new Dictionary<string, PositionCache>();

                for (int i = 0; i < userLeaderboard.Count; i++)
                {
                    if (string.IsNullOrEmpty(userLeaderboard[i].Id))
                    {
                        continue;
                    }

                    // Reads the old snapshot, so this must happen before _leaderboardCache[key] is
                    // replaced below.
                    SetPositionChange(key, userLeaderboard[i]);

                    PositionCache cache = new PositionCache(userLeaderboard[i].Position, userLeaderboard[i].PositionChange);
                    // A duplicate Id in the list makes Dictionary.Add throw.
                    newCache.Add(userLeaderboard[i].Id, cache);
                }

                _leaderboardCache[key] = newCache;

                SaveLeaderboardCache(key);
            }
            else
            {
                // Nothing moved, so the changes computed at the last rebuild are reused. A marker
                // keeps showing until the board changes again.
                for (int i = 0; i < userLeaderboard.Count; i++)
                {
                    if (string.IsNullOrEmpty(userLeaderboard[i].Id))
                    {
                        continue;
                    }

                    if (_leaderboardCache[key].ContainsKey(userLeaderboard[i].Id))
                    {
                        userLeaderboard[i].PositionChange = _leaderboardCache[key][userLeaderboard[i].Id].PositionChange;
                    }
                }
            }
        }

        /// <summary>
        /// A positive result means a smaller position number, that is, a move up. For example, a
        /// previous position of 5 and a new one of 2 give 3.
        /// </summary>
        public void SetPositionChange(string key, LeaderboardInfo info)
        {
            int newPosition = info.Position;
            int previousPosition = -1;

            if (_leaderboardCache[key].ContainsKey(info.Id))
            {
                previousPosition = _leaderboardCache[key][info.Id].Position;
            }

            int posChange = 0;
            if (previousPosition == -1)
            {
                // This object wasn't in the leaderboard before so enter it in with a change of the number of elements

                if (_leaderboardCache[key].Count > 0)
                {
                    // A new entry gets the old cache size minus its position. With 10 cached
                    // entries and a new position of 4, the change is 6. With an empty cache it is
                    // 0, so a first view shows no movement.
                    posChange = _leaderboardCache[key].Count - newPosition;
                }
                else
                {
                    posChange = 0;
                }
            }
            else
            {
                posChange = previousPosition - newPosition;
            }

            info.PositionChange = posChange;
        }

        /// <summary>
        /// True when the Id is not cached or its stored Position differs from the current one.
        /// </summary>
        private bool PositionHasChanged(string key, LeaderboardInfo info)
        {
            string id = info.Id;

            if (!_leaderboardCache[key].ContainsKey(id) || _leaderboardCache[key][id].Position != info.Position)
            {
                return true;
            }

            return false;
        }

        private void GetLeaderboardCache(string key)
        {
            // A non-empty in-memory cache is kept as it is. Otherwise the cache is reloaded from
            // PlayerPrefs, or left empty when nothing is stored.
            if (_leaderboardCache.ContainsKey(key) && _leaderboardCache[key] != null && _leaderboardCache[key].Count > 0)
            {
                return;
            }

            Dictionary<string, PositionCache> cache = new Dictionary<string, PositionCache>();

            // PlayerPrefs.GetString returns an empty string for a missing key, which leaves the
            // new empty dictionary in place.
            string cacheString = PlayerPrefs.GetString(key);
            if (!String.IsNullOrEmpty(cacheString))
            {
                cache = JsonConvert.DeserializeObject<Dictionary<string, PositionCache>>(cacheString);
            }

            if (!_leaderboardCache.ContainsKey(key))
            {
                _leaderboardCache.Add(key, cache);
            }
            else
            {
                _leaderboardCache[key] = cache;
            }
        }

        private void SaveLeaderboardCache(string key)
        {
            // PlayerPrefs.Save writes the JSON to disk right away instead of waiting for the
            // application to quit.
            PlayerPrefs.SetString(key, JsonConvert.SerializeObject(_leaderboardCache[key]));
            PlayerPrefs.Save();
        }
    }

}
