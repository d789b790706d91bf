/*
 * Fills an info panel for one store item, extending StoreCheckoutInfoController. One Init takes a
 * prism shop item with single and multiple purchase callbacks, the other a generic product with
 * one callback and an optional currency display. Both record the item's id, consumable type and
 * consumable, then build the card and price buttons. Buy clicks are routed back to the stored
 * callbacks. After a purchase the panel closes for generic products, and for prism items it
 * re-runs Init with the updated item.
 */
using System;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client.Model;
using BELNEZA.Events;
using BELNEZA.Keystone.UI;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace UI 
{
	public class StoreItemInfoController : StoreCheckoutInfoController
	{
		[SerializeField]
		protected Transform	_CardContainer	= null;

		/// <summary>
		/// Set only by the prism Init; OnClickBuy and the purchase outcome methods use it to choose
		/// prism behaviour.
		/// </summary>
		PrismShopItem _prismShopProduct = null;
		Action<PrismShopItem> _purchasePrism;
		Action<PrismShopItem> _purchaseMultiplePrism;
		Action<IGenericProduct> _purchaseGeneric = null;

		IGenericProduct _product = null;
		Consumables.Types _productType;
		string _productId;
		IConsumable _consumable = null;

		[SerializeField]
		private CurrencyBoxWidget currencyWidget = null;


		public void Init(PrismShopItem prismShopItem, Action<PrismShopItem> onPurchase, Action<PrismShopItem> onPurchaseMultiple)
		{
			_prismShopProduct	= prismShopItem;
			_purchasePrism		= onPurchase;
			_purchaseMultiplePrism = onPurchaseMultiple;

			// Set general data
			_product			= prismShopItem;
			_productId			= prismShopItem.GenericProductID;
			_productType		= prismShopItem.GenericProductConsumableType;
			_consumable			= prismShopItem.GenericProductGetConsumble;

			SetupPrismCard();
			SetupPrismInfo();
		}

		public void Init(IGenericProduct product, Action<IGenericProduct> onPurchase, bool displayPrice = false)
		{
			// set general data
			_product			= product;
			_productId			= product.GenericProductID;
			_productType		= product.GenericProductConsumableType;
			_consumable			= product.GenericProductGetConsumble;

			_purchaseGeneric	= onPurchase;

			SetupPrismCard();
			SetupPrismInfo();

			if (currencyWidget != null)
			{
				currencyWidget.gameObject.SetActive(displayPrice);
				if (displayPrice)
				{
					currencyWidget.ShowUserCurrency(_product.GenericProductCurrencyType);	
				}
			}
		}

		protected override void SetupCard()
		{
			base.SetupCard();

			// Hides the card container on the base setup path; SetupPrismCard uses the container
			// instead of the store widget.
			_CardContainer.gameObject.SetActive(false);
		}

		private void SetupPrismCard()
		{
			// Hides the store widget's parent, then removes only the first existing card before
			// loading a new one.
			_StoreWidget.transform.parent.gameObject.SetActive(false);
			// Clear Container
			if(_CardContainer.childCount > 0)
			{
				Destroy(_CardContainer.GetChild(0).gameObject);
			}

			// Get card prefab for the given consumable
			string cardPath = CardPrefabsHelper.GetCardPrefabPathForConsumable(_productType, _productId);
			// A null prefab leaves the container empty, while the inventory text and item cell are
			// still set.
			GameObject cardPrefab = UIManager.LoadPrefab(cardPath, true, true);
			// Set card into container
			if(cardPrefab != null)
			{
				cardPrefab.transform.SetParent(_CardContainer, false);

				// Setup card
				TreasureSummaryWidgetController summary = cardPrefab.GetComponent<TreasureSummaryWidgetController>();

				if (summary != null)
				{
					// Initialize
					summary.Init(new TreasureSummaryController.TreasureConfig(_consumable));
					summary.AmountObject.SetActive(false);
				}
			}


			// Set number item user owns
			if(_InventoryText != null)
			{
				int userItems = 0;
				// get currency if split
				if (_productId.StartsWith("prism_shop_"))
				{	
					if(_productType == Consumables.Types.SoftCurrency)
					{
						userItems = (int)ClientManager.Instance.UserStat.SoftCurrency;
					}
					else if(_productType == Consumables.Types.HardCurrency)
					{
						userItems = ClientManager.Instance.UserStat.TotalPremiumCurrency;
					}
					else if(_productType == Consumables.Types.PrismCurrency)
					{
						userItems = (int)ClientManager.Instance.UserStat.PrismCurrency;
					}
					else
					{
						userItems = InventoryManager.Instance.GetQuantity(_consumable.GetID());
					}
				}
				else
				{
					userItems = InventoryManager.Instance.GetQuantity(_productId);
				}

				_InventoryText.text = "x" + userItems;
			}

			// a util item has amount -1
			if(_ItemCellWidget != null)
			{
				_ItemCellWidget.Init(_consumable, -1, false, false);
			}
		}

		private void SetupPrismInfo()
		{
			// Setup price. if price is different, then have offer to buy multiple items
			if(_ButtonsGroup != null && _purchaseMultiplePrism != null)
			{
				int multiplier = GamedataManager.Instance.Gamedata.Constants.GetPrismShopBuyMultipleAmount();
				int priceMulti = _prismShopProduct.PriceMulti;
				// Disable normal buy button
				if (_BuyButton != null)
				{
					_BuyButton.gameObject.SetActive(false);
				}

				// Activate button group
				_ButtonsGroup.gameObject.SetActive(true);

				// Setup Buttons
				if (_BuyMultiButton.TopText != null)
				{
					_BuyMultiButton.TopText.text = string.Format(LocalizationManager.Instance.Localize("ID_BUTTON_BUY_WITH_CURRENCY"), " x" + multiplier);
				}
				if (_BuyMultiButton.BotText != null)
				{
					_BuyMultiButton.BotText.text = string.Format("<sprite=\"currency\" index={0}>", 0) + " " + priceMulti;
				}
				if (_BuyOnceButton.TopText != null)
				{
					_BuyOnceButton.TopText.text = string.Format(LocalizationManager.Instance.Localize("ID_BUTTON_BUY_WITH_CURRENCY"), " x" + 1);
				}
				if (_BuyOnceButton.BotText != null)
				{
					_BuyOnceButton.BotText.text = string.Format("<sprite=\"currency\" index={0}>", 0) + " " + _prismShopProduct.Price;
				}
				
				// Setup buy multi % text
				if(_BuyMultiSaleTagText != null)
				{
					// Fills the localized sale format with the discount value from the game
					// constants.
					_BuyMultiSaleTagText.text = string.Format(
						 LocalizationManager.Instance.Localize("ID_PRODUCT_SALE_MINUS_PERCENT_FORMAT"),
						GamedataManager.Instance.Gamedata.Constants.GetPrismShopBuyMultipleDiscount());

				}
				

				// We have the two buttons active
			
			}
			// Old behaviour
			else
			{
				// Used by the generic Init and by prism items without a multiple-purchase
				// callback: one button with the formatted product price.
				if (_BuyButton != null)
				{
					_BuyButton.gameObject.SetActive(true);
					if (_ButtonText != null)
					{
						_ButtonText.text = string.Format(LocalizationManager.Instance.Localize("ID_BUTTON_BUY_WITH_CURRENCY"), ProductsManager.Instance.FormatPrice(_product));
					}
				}
			}
		}
		
		/// <summary>
		/// Finds the item by ID in the current prism shop and rebuilds the panel with it; if the
		/// item is gone, the panel is left as it was.
		/// </summary>
		private void OnProductsUpdated()
		{
			if (_prismShopProduct != null)
			{
				foreach (PrismShopItem product in ProductsManager.Instance.PrismShop.Products)
				{
					if (product.ID == _prismShopProduct.ID)
					{
						Init(product, _purchasePrism, _purchaseMultiplePrism);
						break;
					}
				}
			}
		}


		public override void OnClickBuy()
		{
			// Generic products use their callback if one was given, otherwise the base buy flow.
			if (_prismShopProduct == null)
			{
				if(_purchaseGeneric != null)
				{
					_purchaseGeneric.Invoke(_product);
				}
				else
				{
					base.OnClickBuy();
				}
			}
			else if (_purchasePrism != null)
			{
				_purchasePrism(_prismShopProduct);
			}
		}

		public void OnBuyMultiple()
		{
			// Only the prism Init sets this callback, so a panel opened for a generic product
			// ignores the call.
			if(_purchaseMultiplePrism != null)
			{
				_purchaseMultiplePrism(_prismShopProduct);
			}
		}

		protected override void OnPurchaseSuccessfull()
		{
			// A generic purchase closes the panel; a prism purchase keeps it open and refreshes it
			// from the updated shop.
			if (_prismShopProduct == null)
			{
				Close();
			}
			else
			{
				OnProductsUpdated();
			}
		}

		protected override void OnPurchaseFailed()
		{
			// The same outcome as a success: a generic panel closes, a prism panel is rebuilt from
			// the current shop.
			if (_prismShopProduct == null)
			{
				Close();
			}
			else
			{
				OnProductsUpdated();
			}
		}
	}
}
