/*
 * Walks from the hub to PVP and on to the leaderboards, checking that ranking rows arrive.
 */
using Tests.Screens;
using UI;
using Xunit;

namespace Tests.Leaderboards
{
    public class LeaderboardsTests : HostStart
    {
        [Fact]
        public void ThePvpRankingsButtonOpensTheLeaderboardsWithThePlayersRankings()
        {
            Find<HubContainerController>().OpenPVP();
            // Waiting on AtPvp as well keeps the rankings click from landing while the switch into
            // PVP mode is still fading.
            Assert.True(Pump(() => Find<PVPMainController>() != null && AtPvp()), "PVP did not open");

            Find<PVPMainController>().OnClickRankings();

            LeaderboardsController board = null;
            Assert.True(Pump(() => (board = Find<LeaderboardsController>()) != null), "no leaderboards");
            // Rows load after the board appears, so their count is pumped rather than read once.
            var rows = board.GetComponentInChildren<LeaderboardScrollviewController>();
            Assert.True(Pump(() => rows.CellCount() > 0), "the players' rankings did not come");
        }

        static bool AtPvp() => GameModeManager.Instance.CurrentModeType == GameModeManager.GameModeType.PVPMode && !BELNEZA.Keystone.UI.WindowsManager.Instance.Fading();
    }
}
