namespace BELNEZA.Client.Model
{
	/// <summary>
	/// How a quest list resets. The quests screen's filter buttons name these values.
	/// </summary>
	public enum QuestType
	{
		DAILY,
		STORY
	}
}
