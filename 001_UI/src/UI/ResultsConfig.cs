/*
 * A plain data holder that pairs a win flag and a completion response with the earlier user level
 * and XP, a character, campaign data and a star rating.
 */
using BELNEZA.Client.Gamedata;
using BELNEZA.Client.Model;

namespace UI
{
    public class ResultsConfig
    {
		public bool Win;
		public CampaignCompletedResponse Result;
		public int OldUserLevel;
		public int OldUserXP;
		public Character OldCharacter;
		public CampaignData CampaignData;
		public int StarRating;
	}
}
