namespace BELNEZA.Client.Model
{
	/// <summary>
	/// Who may join a guild. Sent as the int value; "ID_GUILD_TYPE_" + name is its label.
	/// </summary>
	public enum GuildTypes
	{
		OPEN,
		INVITE_ONLY,
		CLOSED
	}

	/// <summary>
	/// A member's rank in a guild. Sent as the int value; "ID_GUILD_USER_STATUS_" + name is its label.
	/// </summary>
	public enum GuildUserStatus
	{
		MEMBER,
		LEADER
	}

	/// <summary>
	/// Kinds of guild feed messages, sent as the int value.
	/// </summary>
	public enum GuildMessageTypes
	{
		TEXT,
		JOINED_GUILD,
		LEFT_GUILD,
		USER_KICKED,
		ASK_TO_JOIN,
		ASK_DONATION,
		FRIENDLY_BATTLE
	}
}
