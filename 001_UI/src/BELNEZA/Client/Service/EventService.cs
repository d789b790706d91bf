/*
 * Client calls for timed events: listing them, requesting and completing a match, and reading the
 * current leaderboard. Each one unwraps the server's result into the caller's callback. The
 * classes below are the JSON shapes of those replies. EventInfo decides whether an event is
 * running at a given time after a timezone shift.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using BELNEZA.Client.Model;

namespace BELNEZA.Client.Service {
    public class EventService {
        public void ListEvents(Action<ResponseError, List<EventInfo>> callback) {
            ClientManager.Instance.Client
                .At("/events/list")
                .Get<OZResponseWrapper<EventWrapper>>(
                (ResponseError err, OZResponseWrapper<EventWrapper> res) => {
                    if (err != null) {
                        callback(err, null);
                        return;
                    }

                    // The list is unwrapped from EventWrapper.events, so callers never see the
                    // wrapper.
                    callback(null, res.result.events);
                });
        }

        public void RequestMatch(string characterId, Action<ResponseError, MatchStartResponse> callback) {
            Dictionary<string, object> body = new Dictionary<string, object>();
            body["chr_id"] = characterId;

            ClientManager.Instance.Client
                .At("/events/match/request")
                .Body(body)
                .Post<OZResponseWrapper<MatchStartResponse>>(
                (ResponseError err, OZResponseWrapper<MatchStartResponse> res) => {
                    if (err != null) {
                        callback(err, null);
                        return;
                    }

                    callback(null, res.result);
                });
        }

        /// <summary>
        /// battleResult is sent as an int under battle_result alongside the character ID.
        /// MatchCompleteResponse has no fields, so the caller can only tell success from error.
        /// </summary>
        public void CompleteMatch(string characterId, int battleResult, Action<ResponseError, MatchCompleteResponse> callback) {
            Dictionary<string, object> body = new Dictionary<string, object>();
            body["battle_result"] = battleResult;
            body["chr_id"] = characterId;

            ClientManager.Instance.Client
                .At("/events/match/complete")
                .Body(body)
                .Post<OZResponseWrapper<MatchCompleteResponse>>(
                (ResponseError err, OZResponseWrapper<MatchCompleteResponse> res) => {
                    if (err != null) {
                        callback(err, null);
                        return;
                    }

                    callback(null, res.result);
                });
        }

        public void GetLeaderboard(Action<ResponseError, LeaderboardWrapper> callback) {
            ClientManager.Instance.Client
                .At("/events/leaderboard/current")
                .Get<OZResponseWrapper<LeaderboardWrapper>>(
                (ResponseError err, OZResponseWrapper<LeaderboardWrapper> res) => {
                    if (err != null) {
                        callback(err, null);
                        return;
                    }

                    callback(null, res.result);
                });
        }
    }

    public class MatchStartResponse {
        [JsonProperty("battle_id")]
        public string BattleId;

        [JsonProperty("opponent")]
        public Opponent Opponent;
    }

    public class Opponent {
        [JsonProperty("_id")]
        public string Id;

        [JsonProperty("name")]
        public string Name;

        [JsonProperty("rank")]
        public int Rank;

        [JsonProperty("level")]
        public int Level;

        [JsonProperty("pts")]
        public int Points;

        [JsonProperty("character")]
        public Character Character;
    }

    public class MatchCompleteResponse {

    }

    public class LeaderboardWrapper {

        [JsonProperty("position")]
        public int Position;

        [JsonProperty("leaderboards")]
        public List<Leaderboard> Leaderboards;
    }

    public class Leaderboard {
        [JsonProperty("user_id")]
        public string UserId;

        [JsonProperty("username")]
        public string UserFriendlyName;


        [JsonProperty("position")]
        public int Position;
    }

    public class EventWrapper {
        public List<EventInfo> events;
    }

    public class EventInfo {
        [JsonProperty("_id")]
        public string Id;

        [JsonProperty("start")]
        public long Start;

        [JsonProperty("end")]
        public long End;

        /// <summary>
        /// Shifts both bounds back by the offset in hours times 3600, so Start, End and now are
        /// treated as seconds. For example, with offset 2, Start 10000 and End 20000 the window
        /// becomes 2800 to 12800.
        /// </summary>
        public bool isAvailable(double now, int timezoneOffset) {
            long start = Start - (timezoneOffset * 60 * 60);
            long end = End - (timezoneOffset * 60 * 60);
            // Both ends are exclusive: in the example above, now 2800 gives false and now 5000
            // gives true.
            return now > start && now < end;
        }
    }
}
