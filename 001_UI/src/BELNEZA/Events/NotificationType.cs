namespace BELNEZA.Events
{
	/// <summary>
	/// The groups of badge notifications kept by NotificationsManager.
	/// </summary>
	public enum NotificationType
	{
		ABILITIES,
		ABILITIES_UPGRADABLE,
		COMPANIONS,
		COMPANIONS_UPGRADABLE,
		MAIL,
		PRISM_SHOP,
		GACHA,
		GEM_CRAFTING,
		FIZZ_CHAT,
		QUESTS,
		DAILY_QUESTS,
		STORY_QUESTS,
		GUILDS,
		ARENA
	}
}
