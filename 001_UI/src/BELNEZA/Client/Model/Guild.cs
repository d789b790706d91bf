/*
 * Guild summary read from JSON, covering the leader, member counts, region, icon, minimum points
 * and ranking. The guild type is kept as the raw number and exposed as a GuildTypes value through
 * a read-only property.
 */
namespace BELNEZA.Client.Model
{
	using Newtonsoft.Json;

	public class Guild
	{
		[JsonProperty("_id")]
		public string ID;

		[JsonProperty("trophies")]
		public string Trophies;

		[JsonProperty("leader")]
		public string LeaderNickname;

		[JsonProperty("g_type")]
		public int _guildType;

		[JsonProperty("max_users")]
		public int MaxUsers;

		[JsonProperty("tot_users")]
		public int TotalUsers;

		[JsonProperty("message")]
		public string Message;

		[JsonProperty("icon")]
		public string Icon;

		[JsonProperty("region")]
		public string Region;

		[JsonProperty("min_points")]
		public int MinPoints;

		[JsonProperty("online_users")]
		public int OnlineUsers;

		[JsonProperty("global_pos")]
		public int GlobalPosition;

		public GuildTypes GuildType
		{
			get
			{
				// Plain cast with no range check: a number with no matching GuildTypes member
				// still yields an enum holding that number.
				return (GuildTypes)this._guildType;
			}
		}
	}
}
