/*
 * Opens the store from the hub container, shows its essence tab, and presses buy on a visible
 * tile. It then checks that the item's info popup appears.
 */
using System.Linq;
using Tests.Screens;
using UI;
using Xunit;

namespace Tests.StoreItem
{
    public class StoreItemInfoTests : HostStart
    {
        [Fact]
        public void AStoreTilesBuyButtonShowsTheItemsInfoPopup()
        {
            Find<HubContainerController>().OpenStore();
            StoreController store = null;
            Assert.True(Pump(() => (store = Find<StoreController>()) != null), "the store did not open");
            store.FilterByEssence();
            Assert.True(Pump(() => Find<StoreWidgetController>() != null), "the store did not list its essence");

            // Only a widget active in the hierarchy is pressed, so the tile the player could
            // actually see is the one used.
            UnityEngine.Object.FindObjectsOfType<StoreWidgetController>().First(w => w.gameObject.activeInHierarchy).OnPurchase();

            Assert.True(Pump(() => Find<StoreItemInfoController>() != null, 30), "the item's popup is not shown");
        }
    }
}
