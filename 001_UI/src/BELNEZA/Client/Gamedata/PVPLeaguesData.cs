/*
 * Describes one string-keyed PvP league row read from JSON: its id and number, trophy counts tied
 * to promotion and demotion, unlock ids, lists of battle reward, guild donate and guild request
 * amounts, and a guild request hour count.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using BELNEZA.Keystone;

namespace BELNEZA.Client.Gamedata
{
    public class PvpLeaguesDataWrapper : BaseGameData<PvpLeagueData, string>
    {
    }

    public class PvpLeagueData
    {
        [JsonProperty("id")]
        public string Id;

        [JsonProperty("num")]
        public int Number;

        [JsonProperty("req")]
        public int TrophiesForPromo;

        [JsonProperty("dem")]
        public int TrophiesForDemo;

        [JsonProperty("unl")]
        public List<string> Unlocks;
        
        [JsonProperty("b_re")]
        public List<int> BattleRewardsAmounts;

        [JsonProperty("g_don")]
        public List<int> GuildDonateAmounts;

        [JsonProperty("g_req")]
        public List<int> GuildRequestAmounts;

        [JsonProperty("g_h")]
        public int GuildRequestHours;
    }
}
