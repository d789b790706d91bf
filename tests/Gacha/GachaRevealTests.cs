/*
 * Sets 1000 premium gems on the server, buys one gacha pull from the hub's banner, and taps
 * through the reveal until the summary appears. The banner is clicked only once the client's stat
 * shows the gems, so the confirmation's buy is made with the new balance.
 */
using System.Linq;
using BELNEZA.Client;
using Tests.Screens;
using UI;
using Xunit;

namespace Tests.Gacha
{
    public class GachaRevealTests : HostStart
    {
        [Fact]
        public void TapsRevealEachPulledRewardThenTheSummary()
        {
            lock (Server.State) Server.State.Player.Premium = 1000;
            Find<HubContainerController>().StartGacha();
            Assert.True(Pump(() => Find<NewGachaWidgetController>() != null && !BELNEZA.Keystone.UI.WindowsManager.Instance.Fading()), "no gacha banner");
            Find<NewGachaController>().Refresh();
            NewGachaWidgetController banner = null;
            Assert.True(Pump(() => (banner = Find<NewGachaWidgetController>()) != null && ClientManager.Instance.UserStat.TotalPremiumCurrency == 1000), "the gems did not come");
            banner.OnClick();
            // The condition never holds, so the call only lets the given count pass while the
            // confirmation popup opens.
            Pump(() => false, 5);
            Find<GachaConfirmationPopupController>().OnClickBuy();
            TreasureOpeningController opening = null;
            Assert.True(Pump(() => (opening = Find<TreasureOpeningController>()) != null), "the treasure did not open");

            // The player taps the screen through the reveal: each reward's effect, then its counts.
            for (int taps = 0; taps < 20 && Find<TreasureSummaryController>() == null; taps++)
            {
                // At most 20 taps with a 45-count wait before each. A reveal that never reaches
                // its summary ends the loop and fails the check below.
                Pump(() => false, 45);
                Find<TreasureOpeningController>()?.OnTapScreen();
            }

            Assert.NotNull(Find<TreasureSummaryController>());
        }
    }
}
