/*
 * Pre-fight popup for choosing event potions. Refresh collects every displayable rainbow-road
 * potion from game data and pairs each with the owned inventory entry, or with a zero-quantity
 * placeholder. Those pairs feed the scroll-view cells. Toggling a cell adds or removes the potion
 * in a selection keyed by item ID, and the health potion previews its restored health on the
 * character display. Fight either opens an energy upsell or hands the selection to the caller. Buy
 * opens an item info popup whose buy action purchases the potion and then rebuilds the list.
 */
using System.Collections.Generic;
using System.Linq;
using static BELNEZA.AssetManager;
using BELNEZA.Client;
using static BELNEZA.Client.Consumables;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client.Model;
using BELNEZA.Events;
using BELNEZA.Keystone;
using BELNEZA.Keystone.UI;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class RainbowRoadPotionSelectController : WindowController, IScrollViewDelegate
    {
        [SerializeField]
        private ScrollView _scrollView;
        [SerializeField]
        private CharacterDisplayInfoController _CharacterDisplayController;
        [SerializeField]
        private FXUIController _refreshFX;
        [SerializeField]
        private TMPro.TextMeshProUGUI _fightButtonText;

        /// <summary>
        /// Potions to show, in game-data order. Cell index i shows _items[i].
        /// </summary>
        private List<ItemData> _items = new List<ItemData>();
        /// <summary>
        /// Inventory entry per item ID. Every listed potion gets one here, a placeholder if none is
        /// owned.
        /// </summary>
        private Dictionary<string, InventoryItem> _itemsDict = new Dictionary<string, InventoryItem>();
        /// <summary>
        /// Currently selected potions keyed by item ID, so a potion is either in or out, never
        /// counted twice.
        /// </summary>
        private Dictionary<string, ItemData> _selectedPotions = new Dictionary<string, ItemData>();
        private CampaignData _campaignData;
        private System.Action<List<ItemData>> _onClickFight;
        /// <summary>
        /// List size at the last Refresh, reported to the scroll view as its cell count.
        /// </summary>
        private int _potionsCount;
        private Character _selectedCharacter;
        private ProductsManager _productManager;

        public void Awake()
        {
            base.Awake();
            _scrollView.Delegate = this;
        }

        public void Init(CampaignData campaignData, System.Action<List<ItemData>> onClickFight)
        {
            _campaignData = campaignData;
            _onClickFight = onClickFight;
            _selectedCharacter = CharacterManager.Instance.SelectedCharacter;
            // The energy cost fills the localized fight label, after the currency sprite tag at
            // index 1.
            _fightButtonText.text = "<sprite=\"currency\" index=1>" + string.Format(LocalizationManager.Instance.Localize("ID_BUTTON_FIGHT"), campaignData.EnergyRequired);
            _productManager = ProductsManager.Instance;
            // The selection is cleared before Refresh, so a reused popup starts with nothing
            // selected and health shows unboosted.
            _selectedPotions.Clear();
            Refresh();
        }

        public void OnClickFight()
        {
            // Below the required energy, the upsell opens and the fight callback is not called.
            if (ClientManager.Instance.UserStat.PVE.EnergyLeft() < _campaignData.EnergyRequired)
            {
                var c = WindowsManager.Instance.OpenWindow("UI/9.0_Store/9.5.3.5_EnergyUpsell", UILayer.POPUP);
                var energyUpsellPopup = c.GetComponent<EnergyUpsellPopupController>();
                energyUpsellPopup.Init();
                return;
            }
            if (_onClickFight != null)
            {
                // The caller receives a new list built from the selected values.
                _onClickFight(_selectedPotions.Values.ToList());
            }
        }

        private bool ShouldDisplayPotion(ItemData item)
        {
            return EventBattleUtility.ShouldListPotionInScreen(item);
        }

        private bool IsPotionUsable(ItemData item)
        {
            return EventBattleUtility.IsPotionUsable(_selectedCharacter, item.ID);
        }

        private void OnPotionToggle(ItemData item)
        {
            // Toggling an ID already selected removes it; otherwise the potion is added. The
            // health preview is then refreshed from the new selection.
            if (!_selectedPotions.ContainsKey(item.ID))
            {
                _selectedPotions.Add(item.ID, item);
            }
            else
            {
                _selectedPotions.Remove(item.ID);
            }

            HealthPotionSpecialBehaviour(item);
        }

        private void OnPotionBuy(ItemData item)
        {
            // Store products for event potions use the "event_" prefix plus the item ID. With no
            // such product, buying does nothing.
            var product = ProductsManager.Instance.GetProductById("event_" + item.ID);

            if (product == null)
            {
                return;
            }

            var openResult = BELNEZA.Keystone.UI.WindowsManager.Instance.OpenWindow("UI/9.0_Store/9.5.2.2_ItemInfo", UILayer.POPUP);
            StoreItemInfoController infoPopup = null;
            if (openResult != null)
            {
                infoPopup = openResult.GetComponent<StoreItemInfoController>();
            }

            // Runs from the info popup. The user's balance in the product's currency type is
            // compared with the product price before any purchase request is sent.
            var buyAction = new System.Action<IGenericProduct>(genericProduct =>
            {
                var price = product.Price;
                var hardCurrency = BELNEZA.Client.ClientManager.Instance.UserStat.GetCurrency(product.CurrencyType);
                if (hardCurrency >= price)
                {
                    WindowsManager.ShowThrobber("default_throbber", true);

                    ProductsManager.Instance.BuyProduct(product, (err, response) =>
                    {
                        WindowsManager.HideThrobber("default_throbber", true);
                        WindowsManager.HideThrobber("default_throbber", true);
                        // A missing response or drop list counts as failure: an error is shown and
                        // the list is left unchanged.
                        if (response == null || response.Drops == null)
                        {
                            StoreUtilities.ShowPurchaseError();
                            return;
                        }

                        // On success, store products are refetched, the potion list is rebuilt
                        // with the new inventory, and the info popup is closed.
                        UpdateProducts();
                        Refresh();
                        infoPopup.Close();
                    });
                }
                else
                {
                    // With too little currency, a failure event is broadcast and the upsell opens
                    // for the hard-currency purchase.
                    GameEventsManager.Instance.BroadcastMessage("PRODUCT_PURCHASE_FAILED");
                    var shot = WindowsManager.Instance.OpenWindow("UI/9.0_Store/9.5.3_Upsell", UILayer.POPUP);
                    var upSellController = shot.GetComponent<UpsellPopupController>();
                    upSellController.Init(UpsellPopupController.UpsellState.BuyHardCurrency, false, product, null);
                }
            });

            if (infoPopup != null)
            {
                infoPopup.Init(product, buyAction, false);
            }
        }

        private void UpdateProducts()
        {
            // The request refreshes store data held by ProductsManager; nothing here reads the
            // response.
            _productManager.GetProductsAndPrismShop((err, storeResponse) =>
            {
                if (err != null)
                {
                    return;
                }
            });
        }

        /// <summary>
        /// Only the health potion changes the display. Current health is maximum health minus the
        /// character's used event health. With max 1000 and 400 used, current is 600. A selected
        /// potion adds its restore amount: 600 + 300 = 900, giving a ratio of 0.9.
        /// </summary>
        private void HealthPotionSpecialBehaviour(ItemData item, bool immediate = false)
        {
            if (!item.ID.Equals("rainbow_health_potion"))
            {
                return;
            }

            var maxHealth = _selectedCharacter.GetMaxHealth();
            var currentHealth = (int)((SafeInt)maxHealth - _selectedCharacter.RainbowUsedHealth);
            float ratio;

            if (_selectedPotions.ContainsKey(item.ID))
            {
                var healthRestore = EventBattleUtility.GetRainbowHealthRestoreFromPotion(_selectedCharacter, item.ID);
                // The sum is not capped here. With 100 used and a 300 restore, it gives 1200 and
                // ratio 1.2, while the text below still shows "1000/1000".
                var newHealth = currentHealth + healthRestore;
                ratio = (float)newHealth / maxHealth;
                UpdateCharacterHealth(newHealth, maxHealth, ratio, true, immediate);
            }
            else
            {
                ratio = (float)currentHealth / maxHealth;
                UpdateCharacterHealth(currentHealth, maxHealth, ratio, false, immediate);
            }
        }

        /// <summary>
        /// The text is capped at maximum health, and the colour follows the ratio. Running bar
        /// coroutines are stopped first so an earlier grow or drain cannot overwrite this value.
        /// </summary>
        private void UpdateCharacterHealth(
            int currentHealth, 
            int maxHealth, 
            float ratio, 
            bool grow,
            bool immediate = false)
        {
            this._CharacterDisplayController.CharacterHealthText.SetText(string.Format(
                "{0}/{1}", UnityEngine.Mathf.Min(currentHealth, maxHealth), maxHealth
            ));
            this._CharacterDisplayController.CharacterHealthImage.color = UIColorsHelper.GetHealthColor(ratio);
            this._CharacterDisplayController.CharacterHealthBar.StopAllCoroutines();
            // immediate sets the bar directly. Otherwise it grows when a potion is selected and
            // drains when it is deselected.
            if (grow)
            {
                if (immediate)
                {
                    _CharacterDisplayController.CharacterHealthBar.Set(ratio, string.Empty);
                }
                else
                {
                    _CharacterDisplayController.CharacterHealthBar.Grow(ratio);
                }
            }
            else
            {
                if (immediate)
                {
                    _CharacterDisplayController.CharacterHealthBar.Set(ratio, string.Empty);
                }
                else
                {
                    _CharacterDisplayController.CharacterHealthBar.Drain(ratio);
                }
            }
        }

        public override void Refresh()
        {
            base.Refresh();
            // Both collections are cleared, because entries are appended and Dictionary.Add below
            // would throw on an ID that is already present.
            _items.Clear();
            _itemsDict.Clear();
            _CharacterDisplayController.Init(_selectedCharacter, null);
            foreach (var itemData in GamedataManager.Instance.Gamedata.Items.Items)
            {
                if (itemData.ConsumableType() == Consumables.Types.RainbowRoadPotion)
                {
                    if (ShouldDisplayPotion(itemData))
                    {
                        _items.Add(itemData);
                        // The first owned inventory potion with the same ID is used. For an owned
                        // health potion, the bar is set at once to match the current selection.
                        foreach (var i in InventoryManager.Instance.Inventory.Potions)
                        {
                            if (itemData.ID == i.ID)
                            {
                                _itemsDict.Add(itemData.ID, i);
                                HealthPotionSpecialBehaviour(itemData, true);
                                break;
                            }
                        }

                        // An unowned potion gets a zero-quantity entry, so SetCell always finds
                        // one and the cell can offer a buy button.
                        if (!_itemsDict.ContainsKey(itemData.ID))
                        {
                            _itemsDict[itemData.ID] = new InventoryItem { ID = itemData.ID, Quantity = 0 };
                        }
                    }
                }
            }
            _potionsCount = _items.Count;
            _scrollView.SetDirty();
        }

        public int CellCount()
        {
            return _potionsCount;
        }

        public string GetCellPath(int index)
        {
            return "UI/23.0_RainbowRoad/SelectRainbowItemCell";
        }

        public void SetCell(int index, ScrollViewCell cell)
        {
            // Cells are bound only for indexes inside the list that have an inventory entry; any
            // other cell is left as it is.
            if (index < _items.Count && _itemsDict.ContainsKey(_items[index].ID))
            {
                var windowController = cell.GetComponent<RainbowRoadItemCellController>();
                windowController.Init(
                    _itemsDict[_items[index].ID], 
                    _items[index], 
                    _selectedPotions.ContainsKey(_items[index].ID),
                    IsPotionUsable(_items[index]),
                    OnPotionToggle,
                    OnPotionBuy);
            }
        }
    }
}
