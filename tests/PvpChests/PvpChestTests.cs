/*
 * Takes a won PVP chest from its idle slot through the start of its timed unlock, a gem payment
 * and the reward reveal, checking the slot's state at each step. Server.State is seeded with the
 * chest recipe and with premium currency. The client then refetches stats and inventory the way it
 * does after a match.
 */
using System.Collections.Generic;
using System.Linq;
using BELNEZA.Keystone.UI;
using Tests.Screens;
using UI;
using Xunit;

namespace Tests.PvpChests
{
    public class PvpChestTests : HostStart
    {
        [Fact]
        public void AWonChestIsUnlockedForGemsAndItsRewardsAreTappedThrough()
        {
            lock (Server.State)
            {
                Server.State.Player.Recipes["pvp_chest_bronze_1"] = 1;
                // Premium is set so the later pay-to-unlock has funds.
                Server.State.Player.Premium = 1000;
            }
            // What the client fetches after a won match: its stats and its inventory.
            bool stat = false, inventory = false;
            BELNEZA.Client.ClientManager.Instance.UserService.GetUserStat(err => stat = true);
            InventoryManager.Instance.GetInventory((err, inv) => inventory = true);
            Assert.True(Pump(() => stat && inventory), "the stats and inventory did not come");
            // The products (the chests among them) came with the login; the player goes to PVP.
            Assert.NotEmpty(ProductsManager.Instance.FilterByCategory(ProductsManager.ProductCategory.PVP_CHEST));
            Find<HubContainerController>().OpenPVP();
            PVPMainController pvp = null;
            Assert.True(Pump(() => (pvp = Find<PVPMainController>()) != null && !WindowsManager.Instance.Fading()), "PVP did not open");
            pvp.RefreshChests();
            // RefreshChests is given 30 frames before the slots are searched for an idle chest.
            Pump(() => false, 30);
            var slot = pvp.GetComponentsInChildren<PVPChestSlotController>().First(s => s.State == PVPChestSlotController.ChestState.IDLE);

            slot.OnClickChest();
            PVPChestInfoPopupController popup = null;
            Assert.True(Pump(() => (popup = Find<PVPChestInfoPopupController>()) != null, 30), "no chest popup");
            popup.OnClickStartUnlock();
            // Starting the unlock moves the slot to OPENING. The popup is then closed and opened
            // again from that slot for the paid unlock.
            Assert.True(Pump(() => slot.State == PVPChestSlotController.ChestState.OPENING), "the unlock did not start");
            popup.Close();
            Pump(() => false, 10);
            slot.OnClickChest();
            Assert.True(Pump(() => (popup = Find<PVPChestInfoPopupController>()) != null, 30), "no chest popup");
            popup.OnClickPayToUnlock();

            TreasureOpeningController opening = null;
            Assert.True(Pump(() => (opening = Find<TreasureOpeningController>()) != null), "the chest's rewards are not shown");
            // The private _treasures list is read by reflection to check that the chest gave
            // rewards.
            Assert.NotEmpty((IEnumerable<TreasureSummaryController.TreasureConfig>)typeof(TreasureOpeningController)
                .GetField("_treasures", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(opening));

            // The player taps through the reveal (the chest's effect shows the first reward) to the summary and goes on.
            TreasureSummaryController summary = null;
            // The summary must appear within ten taps, 45 frames apart. The opening screen may
            // already be gone, so the tap is null-checked.
            for (int tap = 0; tap < 10 && (summary = Find<TreasureSummaryController>()) == null; tap++)
            {
                Find<TreasureOpeningController>()?.OnTapScreen();
                Pump(() => false, 45);
            }
            Assert.NotNull(summary);
            summary.OnClickContinue();
            // Continuing from the summary must leave the opened chest's slot EMPTY.
            Assert.True(Pump(() => slot.State == PVPChestSlotController.ChestState.EMPTY), "the opened chest's slot was not refreshed");
        }
    }
}
