/*
 * Checks that opening the inventory from the bottom bar shows a screen whose cells come from the
 * potions seeded into the player's Server.State.
 */
using Tests.Screens;
using UI;
using UnityEngine;
using Xunit;

namespace Tests.Inventory
{
    public class InventoryScreenTests : HostStart
    {
        [Fact]
        public void TheBottomBarsInventoryButtonOpensTheInventoryWithThePlayersItems()
        {
            lock (Server.State) Server.State.Player.Potions["talent_xp_potion"] = 2;
            new GameObject("BottomBar").AddComponent<WorldHUDBottomBarController>().OpenInventory();

            InventoryController inventory = null;
            Assert.True(Pump(() => (inventory = Find<InventoryController>()) != null), "no inventory screen");
            // Two of one potion must show as a single cell.
            Assert.True(Pump(() => inventory.CellCount() == 1), "the potion is not listed");
        }
    }
}
