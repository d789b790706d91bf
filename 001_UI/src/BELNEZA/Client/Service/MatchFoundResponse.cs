/*
 * Describes the match-found payload: a match identifier, an integer seed, a character list, and
 * PlayerInfo records for the opponent and the local player, plus async, trainer and venue values.
 * PlayerInfo is also the element type of the players list in MatchReconnectMessage, so changing
 * its JSON keys affects both messages.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

using BELNEZA.Client.Model;

namespace BELNEZA.Client.Service
{
    /// <summary>
    /// The response received by the client upon finding a match.
    /// </summary>
    [Serializable]
    public class MatchFoundResponse
    {
        [JsonProperty(PropertyName = "match_id")]
        public string match_id;

        [JsonProperty(PropertyName = "seed")]
        public int seed;

        [JsonProperty(PropertyName = "pchars")]
        public List<Character> pchars;

        [JsonProperty(PropertyName = "opponent")]
        public PlayerInfo opponent;

        /// <summary>
        /// The JSON key playerData fills the field named pc, not a field of the same name.
        /// </summary>
        [JsonProperty(PropertyName = "playerData")]
        public PlayerInfo pc;

        [JsonProperty(PropertyName = "async")]
        public bool IsAsync;

		[JsonProperty(PropertyName = "isTrainer")]
		public bool isTrainer;

		/// <summary>
		/// Defaults to pvp_arena_merged when the JSON has no venue key; a venue value in the JSON
		/// replaces it.
		/// </summary>
		[JsonProperty(PropertyName = "venue")]
		public string venue = "pvp_arena_merged";
    }

    /// <summary>
    /// Basic information regarding a player to be displayed in game
    /// </summary>
    [Serializable]
    public class PlayerInfo
    {
        [JsonProperty("slot")]
        public int slot;

        [JsonProperty("name")]
        public string name;

        [JsonProperty("nickname")]
        public string Nickname;

        [JsonProperty("trophies")]
        public int Trophies;

        [JsonProperty("level")]
        public int Level;

        [JsonProperty("guild_id")]
        public string GuildId;

        [JsonProperty("guild_icon")]
        public string GuildIcon;

        [JsonProperty("characters")]
        public List<Character> characters;
    }
}
