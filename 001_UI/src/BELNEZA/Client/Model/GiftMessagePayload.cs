/*
 * Extra gift details from JSON: the user and guild ranks and the PvP season number.
 */
namespace BELNEZA.Client.Model
{
	using Newtonsoft.Json;

	public class GiftMessagePayload
	{
		[JsonProperty("user_rank")]
		public int UserRank;

		[JsonProperty("guild_rank")]
		public int GuildRank;

		[JsonProperty("season")]
		public int PvpSeason;
	}
}
