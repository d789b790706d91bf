/*
 * From the hub, opens the guilds screen, joins the first recommended guild through its info popup,
 * and checks that the feed shows a member's card request with a donate cell and that asking for
 * cards opens the card picker. Each step waits with Pump until the next screen's controller is
 * found.
 */
using Tests.Screens;
using UI;
using Xunit;

namespace Tests.GuildChat
{
    public class GuildChatTests : HostStart
    {
        [Fact]
        public void AJoinedGuildsFeedShowsAMembersCardRequestAndOffersCardsToRequest()
        {
            Find<HubContainerController>().OpenGuilds();
            GuildInfoCellController guild = null;
            Assert.True(Pump(() => (guild = Find<GuildInfoCellController>()) != null), "no recommended guild");
            guild.OpenGuildInfoPopup();
            Assert.True(Pump(() => Find<GuildInfoPopupController>() != null), "no guild popup");
            Find<GuildInfoPopupController>().OnClickJoin();
            GuildFeedController feed = null;
            Assert.True(Pump(() => (feed = Find<GuildFeedController>()) != null), "the guild's feed did not open");

            Assert.True(Pump(() => Find<ChatCellDonateController>() != null), "the member's card request has no donate cell");
            feed.OnClickRequestCards();
            Assert.True(Pump(() => Find<SelectCardPopupController>() != null), "no cards to request");
        }
    }
}
