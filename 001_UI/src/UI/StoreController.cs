/*
 * Shows a store window that fetches products and the prism shop from ProductsManager, narrows them
 * to one tab, and feeds the result to a ScrollView through the IScrollViewDelegate methods.
 * Refresh starts an asynchronous fetch guarded by _gettingProducts, and its callback runs
 * UpdateProducts. UpdateProducts closes stale popups, updates the shop timer and refresh cost,
 * then picks one FilterBy method from _filter. Each FilterBy method sets _filter, loads rows where
 * the tab lists products, marks the scroll view dirty and updates the tab buttons and the event
 * group. The Prism tab reads its rows from _prismShop instead of _products, so CellCount,
 * GetCellPath and SetCell all branch on _filter.
 */
using UnityEngine;
using System.Collections.Generic;
using TMPro;
using BELNEZA.Client;
using BELNEZA.Client.Model;
using BELNEZA.Client.Service;
using BELNEZA.Keystone.UI;
using BELNEZA.Events;

namespace UI
{
	public class StoreController : WindowController, IScrollViewDelegate
	{
		/// <summary>
		/// Specials is the tab set in Awake and also the default branch in UpdateProducts.
		/// </summary>
		public enum StoreFilter
		{
			Specials = 0,
			Essence = 1,
			Vault = 2,
			Prism = 3,
			Rainbow = 4
		}

		#region Fields

		public ScrollView ScrollView;
		public TextMeshProUGUI Header;

		public GameObject NoSpecialsContainer;

		public TimerWidgetController ShopTimerWidget;
		public TextMeshProUGUI RefreshCost;

		public ButtonBaseController SpecialsButton;
		public ButtonBaseController PrismsButton;
		public ButtonBaseController RainbowButton;

        public ButtonBaseController EmeraldsButton;
        public ButtonBaseController EssenceButton;

		public ButtonBaseController WatchVideoButton;
		public TimerWidgetController WatchVideoTimer;
		public GameObject WatchVideoGroup;

		public GameObject RainbowGroup;
		public TextMeshProUGUI EventText;
		public TimerWidgetController EventTimer;
		public ButtonBaseController EventButton;

		public TextMeshProUGUI PrismCurrency;

		/// <summary>
		/// Read by the delegate methods on every cell query, so it must match whichever collection
		/// (_products or _prismShop) was last loaded.
		/// </summary>
		StoreFilter _filter;

		/// <summary>
		/// Rows for every tab except Prism; each FilterBy call replaces the list rather than adding
		/// to it.
		/// </summary>
		List<Product> _products = new List<Product>();
		/// <summary>
		/// Taken from ProductsManager.PrismShop in UpdateProducts, or from the shop returned by a
		/// paid refresh; it supplies the prism rows, the refresh price and the expiry.
		/// </summary>
		PrismShop _prismShop;

		/// <summary>
		/// Set while a fetch started by Refresh is pending, so timer and cell callbacks that call
		/// Refresh meanwhile do not start a second request; cleared in the callback on both success
		/// and error.
		/// </summary>
		bool _gettingProducts;

		#endregion // Fields

		#region WindowController Methods

		protected override void Awake()
		{
			base.Awake();

			// Set before Refresh so the SetDirty calls made by the filter methods query this
			// controller.
			ScrollView.Delegate = this;

			Header.text = LocalizationManager.Instance.Localize("ID_GLOBAL_STORE");
			_filter = StoreFilter.Specials;

			AudioManager.Instance.PlayFromAudioBank("ui_chain_drop");
			Refresh();
		}

		void OnEnable()
		{
			// Paired with OnDisable so the currency label is only updated while the window is
			// enabled.
			GameEventsManager.Instance.RegisterListener("USER_STATS_UPDATED", UpdatePrismCurrency);
		}

		void OnDisable()
		{
			GameEventsManager.Instance.UnregisterListener("USER_STATS_UPDATED", UpdatePrismCurrency);
		}

		public void Init(StoreFilter filter)
		{
			// If the fetch started in Awake is still pending, the Refresh below returns early, but
			// the pending callback reads _filter in UpdateProducts, so the tab chosen here is
			// still applied.
			_filter = filter;
			Refresh();
		}

		/// <summary>
		/// Refreshes the window display
		/// </summary>
		public override void Refresh()
		{
			base.Refresh();

			if(_gettingProducts)
			{
				return;
			}
			
			// Updated before the request, so the label is current even if the fetch fails.
			UpdatePrismCurrency();
			
			_gettingProducts = true;
			WindowsManager.ShowThrobber("default_throbber");
			ProductsManager.Instance.GetProductsAndPrismShop((err, store) =>
			{
				_gettingProducts = false;
				WindowsManager.HideThrobber("default_throbber");
				// On error the window keeps its previous rows and tab; UpdateProducts is not
				// called.
				if(err != null)
				{
					// Error
					return;
				}

				UpdateProducts();
			});
		}

		/// <summary>
		/// Applies freshly fetched data. The ability popup is closed when the Prism tab is not
		/// shown, or when the current prism shop no longer holds its product id. The prism popup is
		/// checked only if no ability popup was closed, and closes only when the tab is not Prism.
		/// </summary>
		void UpdateProducts()
		{
			// Close popups dependent on products if product doesn't exist anymore (prism layout change)
			if (StoreUtilities.OpenAbilityPopup != null &&
				(_filter != StoreFilter.Prism || 
					(ProductsManager.Instance.PrismShop != null && !ProductsManager.Instance.PrismShop.Products.Exists(p => p.GetID() == StoreUtilities.OpenAbilityPopup.GetProductId()))))
			{
				StoreUtilities.OpenAbilityPopup.Close();
				StoreUtilities.OpenAbilityPopup = null;
			}
			else if (StoreUtilities.OpenPrismPopup != null && _filter != StoreFilter.Prism)
			{
				StoreUtilities.OpenPrismPopup.Close();
				StoreUtilities.OpenPrismPopup = null;
			}
			_prismShop = ProductsManager.Instance.PrismShop;
			// A missing or empty prism shop aborts every tab, not just Prism, and no filter is
			// applied.
			if(_prismShop == null || _prismShop.Products == null || _prismShop.Products.Count == 0)
			{
				ClientErrorManager.ShowErrorMessage("ID_ERROR_PROCESSING_REQUEST");
				return;
			}

			// When the shop expires the timer callback calls Refresh, which refetches and
			// reapplies the current tab.
			ShopTimerWidget.Init(_prismShop.ExpiresAt, () =>
			{
				Refresh();
			}, false);
			// Builds a TextMeshPro sprite tag followed by the refresh price; the same string is
			// rebuilt in FilterByPrism and after a paid refresh.
			RefreshCost.text = string.Format("<sprite=\"currency\" index={0}>", 2) + " " + _prismShop.RefreshPrice;

			_products = ProductsManager.Instance.Products;
			// An empty product list also aborts before any tab is applied, leaving the previous
			// rows on screen.
			if(_products == null || _products.Count == 0)
			{
				ClientErrorManager.ShowErrorMessage("ID_ERROR_PROCESSING_REQUEST");
				return;
			}

			switch(_filter)
			{
				case StoreFilter.Essence:
				{
					FilterByEssence();
					break;
				}

				case StoreFilter.Vault:
				{
					FilterByVault();
					break;
				}

				case StoreFilter.Prism:
				{
					FilterByPrism();
					break;
				}

				case StoreFilter.Rainbow:
				{
					FilterByRainbow();
					break;
				}

				default:
				{
					// When there are no specials, the Vault tab is shown instead and _filter
					// becomes Vault.
					if (ProductsManager.Instance.SpecialsExist())
					{
						FilterBySpecials();
					}
					else
					{
						FilterByVault();
					}
					break;
				}
			}
		}

		#endregion // WindowController Methods

		#region Category Filters

		/// <summary>
		/// All tab methods follow one order: _filter first, because RefreshButtons and the delegate
		/// methods read it, then rows, header, SetDirty, the timer and event groups, and buttons
		/// last, since RefreshButtons reads _products.Count.
		/// </summary>
		public void FilterBySpecials()
		{
			_filter = StoreFilter.Specials;
			_products = ProductsManager.Instance.GetSpecials();

			Header.text = LocalizationManager.Instance.Localize("ID_9_2_STORE_HEADER_SPECIALS");

			ScrollView.SetDirty();
			TogglePrismFilter(false);
			RefreshButtons();
		}

		public void FilterByEssence()
		{
			_filter = StoreFilter.Essence;
			_products = ProductsManager.Instance.FilterByCategory(ProductsManager.ProductCategory.ESSENCE);

			Header.text = LocalizationManager.Instance.Localize("ID_9_2_STORE_HEADER_ESSENCE");

			ScrollView.SetDirty();
			TogglePrismFilter(false);
			RefreshButtons();
		}

		public void FilterByVault()
		{
			_filter = StoreFilter.Vault;
			_products = ProductsManager.Instance.FilterByCategory(ProductsManager.ProductCategory.VAULT);

			Header.text = LocalizationManager.Instance.Localize("ID_9_2_STORE_HEADER_EMERALDS");

			ScrollView.SetDirty();
			TogglePrismFilter(false);
			RefreshButtons();
		}

		public void FilterByRainbow()
		{
			_filter = StoreFilter.Rainbow;
			// Rainbow passes isRainbow true, so the event group and its countdown are shown
			// instead of the shop timer.
			TogglePrismFilter(false, true);
			_products = ProductsManager.Instance.FilterByCategory(ProductsManager.ProductCategory.RAINBOW_ROAD);

			Header.text = LocalizationManager.Instance.Localize("ID_BUTTON_PRISM_SHOP");

			ScrollView.SetDirty();
			TogglePrismFilter(false, true);
			RefreshButtons();
		}

		/// <summary>
		/// _products is left untouched here; Prism rows come from _prismShop, which UpdateProducts
		/// must already have loaded because RefreshPrice is read below.
		/// </summary>
		public void FilterByPrism()
		{
			_filter = StoreFilter.Prism;

			Header.text = LocalizationManager.Instance.Localize("ID_9_2_STORE_HEADER_PRISMS");

			ScrollView.SetDirty();
			TogglePrismFilter(true);
			RefreshButtons();

			RefreshCost.text = string.Format("<sprite=\"currency\" index={0}>", 2) + " " + _prismShop.RefreshPrice;

			// While the reset token is on cooldown the button is disabled and the timer counts to
			// the token's expiry, then Refresh re-evaluates the state; otherwise the free-refresh
			// label is shown.
			if (FyberUtils.IsFyberEnabled())
			{
				WatchVideoGroup.SetActive(true);

                InventoryToken token = FyberUtils.GetFyberPrismShopResetToken();
                if (FyberUtils.IsOnCooldown(token))
				{
                    WatchVideoButton.SetState(ButtonState.DISABLED);
                    WatchVideoTimer.Init(token.ExpiresAt,
                        () =>
                        {
                            Refresh();
                        }, false);
                }
				else
				{
					WatchVideoButton.SetState(ButtonState.IDLE);
					WatchVideoTimer.TimeLabel.text = LocalizationManager.Instance.Localize("ID_BUTTON_FREEREFRESH");
				}
			}
			else
			{
				WatchVideoGroup.SetActive(false);
			}

			// Remove all prism shop UNSEEN notification 
			var d = NotificationsManager.Instance.GetNotificationsForType(NotificationType.PRISM_SHOP);
			List<string> toRemove = new List<string>();
			foreach (var key in d.Keys)
			{
				if (d[key] is bool && (bool)d[key] == true)
				{
					toRemove.Add(key);
				}
			}
			foreach (var key in toRemove)
			{
				NotificationsManager.Instance.StoreNewNotification(NotificationType.PRISM_SHOP, key, false);
			}
		}

		/// <summary>
		/// Affordability is checked against TotalPremiumCurrency before any request. For example,
		/// with 40 and a price of 50 the upsell opens instead, with FilterByVault as its callback.
		/// On success the returned shop is used directly rather than refetched, and SetDirty
		/// redraws the prism rows.
		/// </summary>
		public void OnRefreshPrismShop()
		{
			if(ClientManager.Instance.UserStat.TotalPremiumCurrency >= _prismShop.RefreshPrice)
			{
				WindowsManager.ShowThrobber("default_throbber");
				ProductsManager.Instance.PayToRefreshPrismShop((err, shop) =>
				{
					WindowsManager.HideThrobber("default_throbber");
					if(err != null)
					{
						// Error
						return;
					}
					_prismShop = shop;
					RefreshCost.text = string.Format("<sprite=\"currency\" index={0}>", 2) + " " + _prismShop.RefreshPrice;

					ShopTimerWidget.Init(_prismShop.ExpiresAt, () =>
					{
						Refresh();
					}, false);
							
					ScrollView.SetDirty();
				});
			}
			else
			{
				var upsell = WindowsManager.Instance.OpenWindow("UI/9.0_Store/9.5.3_Upsell", UILayer.POPUP).GetComponent<UpsellPopupController>();
				upsell.Init(UpsellPopupController.UpsellState.BuyHardCurrency, true, _prismShop.RefreshPrice, FilterByVault);
			}
		}

		public void OnRefreshPrismShopWithVideo()
		{
			// Repeats the enabled and cooldown checks from FilterByPrism, so a click during
			// cooldown does nothing. On success a full Refresh reloads the shop and the token
			// state.
			if(!FyberUtils.IsFyberEnabled() || FyberUtils.IsOnCooldown(FyberUtils.GetFyberPrismShopResetToken()))
			{
				return;
			}
			WindowsManager.ShowThrobber("default_throbber");
			ProductsManager.Instance.RequestPrismRefreshAd((err, response) =>
			{
				WindowsManager.HideThrobber("default_throbber");
				if(err != null)
				{
					FyberUtils.ShowFyberTransactionError();
					return;
				}
				Refresh();
			});
		}

		public void GoToEvent()
		{
			// Already in event campaign mode: only close this window; otherwise switch modes and
			// close once the switch completes.
			if(GameModeManager.Instance.CurrentModeType == GameModeManager.GameModeType.EventCampaignMode)
			{
				Close();
				return;
			}

			EventCampaignMode.Config config = new EventCampaignMode.Config();
			GameModeManager.Instance.SetMode(GameModeManager.GameModeType.EventCampaignMode, config, () =>
			{
				Close();
			}, false);
		}

		void UpdatePrismCurrency()
		{
			// Skips the update when the label is not assigned.
			if(PrismCurrency == null)
			{
				return;
			}
			PrismCurrency.Animate(ClientManager.Instance.UserStat.PrismCurrency.ToString());
		}

		#endregion // Category Filters

		#region Purchase Outcome Methods

		/// <summary>
		/// Real-currency products go to BuyProduct even when UserCanBuy is false. A non-empty drop
		/// list counts as success, and the featured items choose the flying effects. An empty drop
		/// list for a VIDEO_AD product counts as success only if premium currency rose. Anything
		/// else shows an error and broadcasts failure.
		/// </summary>
		void OnPurchaseProduct(Product product)
		{
			// First, check if we can purchase internally
			if(ProductsManager.Instance.UserCanBuy(product) || product.CurrencyType == (int)Consumables.Types.RealCurrency)
			{
				WindowsManager.ShowThrobber("default_throbber");
				// Captured before the purchase so the video-ad branch can detect a grant: 100
				// before and 105 after shows the emerald confirmation, while 100 after gives no
				// message and no refetch.
				int previousEmeralds = ClientManager.Instance.UserStat.TotalPremiumCurrency;
				ProductsManager.Instance.BuyProduct(product, (err, droplist) =>
				{
					WindowsManager.HideThrobber("default_throbber");

					bool update = true;
					if(droplist != null && droplist.Drops != null && droplist.Drops.Count > 0)
					{
						bool hasEmerald = false;
						bool hasEssence = false;
						// One featured item uses the switch and several use the loop; both only
						// set the two flags, and other consumable types add no effect.
						if(product.FeaturedItems.Count > 0)
						{
							if(product.FeaturedItems.Count > 1)
							{
								for(int i = 0; i < product.FeaturedItems.Count; i++)
								{
									if(product.FeaturedItems[i].ConsumableType() == Consumables.Types.HardCurrency)
									{
										hasEmerald = true;
									}
									else if(product.FeaturedItems[i].ConsumableType() == Consumables.Types.SoftCurrency)
									{
										hasEssence = true;
									}
								}
							}
							else
							{
								switch(product.FeaturedItems[0].ConsumableType())
								{
									case Consumables.Types.SoftCurrency:
									{
										hasEssence = true;
										break;
									}
									case Consumables.Types.HardCurrency:
									{
										hasEmerald = true;
										break;
									}
								}
							}
						}

						List<FXFlyingType> types = new List<FXFlyingType>();
						if(hasEmerald)
						{
							types.Add(FXFlyingType.EMERALDS);
						}
						if (hasEssence)
						{
							types.Add(FXFlyingType.ESSENCE);
						}

						StoreUtilities.ShowPurchaseConfirmation(types);
						
						GameEventsManager.Instance.BroadcastMessage("PRODUCT_PURCHASE_SUCCESSFUL");
					}
					// Special Case for 2 Video ads from Special categories
					else if (product.Category.Equals(ProductsManager.ProductCategory.VIDEO_AD.ToString()))
					{
						if (ClientManager.Instance.UserStat.TotalPremiumCurrency > previousEmeralds)
						{
							StoreUtilities.ShowPurchaseConfirmation(FXFlyingType.EMERALDS);
							GameEventsManager.Instance.BroadcastMessage("PRODUCT_PURCHASE_SUCCESSFUL");
						}
						else
						{
							update = false;
						}
					}
					else
					{
						ShowPurchaseError();
						GameEventsManager.Instance.BroadcastMessage("PRODUCT_PURCHASE_FAILED");
						update = false;
					}

					// After a success, the data is refetched and UpdateProducts reapplies the
					// current tab. The view then scrolls to the first row whose ID matches the
					// bought product, or stays put if none matches.
					if (update)
					{
						WindowsManager.ShowThrobber("default_throbber");
						ProductsManager.Instance.GetProductsAndPrismShop((_err, store) =>
						{
							WindowsManager.HideThrobber("default_throbber");
							if (_err != null)
							{
								return;
							}
							
							UpdateProducts();

							// Jump to product
							for (int i = 0; i < _products.Count; i++)
							{
								if (_products[i].ID.Equals(product.ID))
								{
									ScrollView.ScrollToIndex(i, false);
									break;
								}
							}

							// Buying the paid tree subscription product also refreshes a
							// SimpleTreeController if one exists in the scene.
							if (product.ID.Equals(GamedataManager.Instance.Gamedata.Constants.GetPaidTreeSub()))
							{
								SimpleTreeController controller = FindObjectOfType<SimpleTreeController>();
								if (controller != null)
								{
									controller.RefreshProductStatus();
								}
							}
						});
					}
				});
				
			}
			else if(product.CurrencyType == Consumables.Types.PrismCurrency.GetHashCode())
			{
				Alert.Config config = new Alert.Config { Title = LocalizationManager.Instance.Localize("ID_23_8_1_NOTENOUGHPRISMS_TEXT"),
					Message = LocalizationManager.Instance.Localize("ID_23_8_1_NOTENOUGHPRISMS_HEADER"),
					UILayer = UILayer.POPUP
				};

				Alert.Show(config);
			}
			// If not, then show upsell window
			else
			{
				// Any other shortfall broadcasts failure and opens the upsell with the product,
				// with FilterByVault as the callback.
				GameEventsManager.Instance.BroadcastMessage("PRODUCT_PURCHASE_FAILED");
				var upsell = WindowsManager.Instance.OpenWindow("UI/9.0_Store/9.5.3_Upsell", UILayer.POPUP).GetComponent<UpsellPopupController>();
				upsell.Init(UpsellPopupController.UpsellState.BuyHardCurrency, true, product, FilterByVault);
			}
		}

		void ShowPurchaseError()
		{
			StoreUtilities.ShowPurchaseError();
		}

		void OnPurchasePrism(PrismShopItem product)
		{
			// After the purchase, UpdateProducts reloads _prismShop, and the scroll index is found
			// by Key in that reloaded list.
			StoreUtilities.OnPurchasePrism(product, true, () =>
			{
				UpdateProducts();

				for (int i = 0; i < _prismShop.Products.Count; i++)
				{
					if (_prismShop.Products[i].Key.Equals(product.Key))
					{
						ScrollView.ScrollToIndex(i, false);
						break;
					}
				}
			});
		}

		void OnPurchaseMultiplePrism(PrismShopItem product)
		{
			StoreUtilities.OnPurchaseMultiplePrism(product, true, () =>
			{
				UpdateProducts();

				for (int i = 0; i < _prismShop.Products.Count; i++)
				{
					if (_prismShop.Products[i].Key.Equals(product.Key))
					{
						ScrollView.ScrollToIndex(i, false);
						break;
					}
				}
			});
		}

		#endregion // Purchase Outcome Methods

		/// <summary>
		/// Only the children of ShopTimerWidget are shown or hidden; the widget object itself stays
		/// active. When isRainbow is false the event timer's coroutines are stopped.
		/// </summary>
		void TogglePrismFilter(bool on, bool isRainbow = false)
		{
			for (int i = 0; i < ShopTimerWidget.transform.childCount; i++)
			{
				ShopTimerWidget.transform.GetChild(i).gameObject.SetActive(on);
			}
			RainbowGroup.SetActive(isRainbow);

			if(isRainbow)
			{
				long eventEndTime = EventBattleUtility.GetRainbowEventEndTime();

				// With FTE enabled, a user whose level is below the RAINBOW_ROAD unlock level gets
				// the event group hidden again.
				bool hasFTETutorial = true;

				//check fte flow for rainbow road
				if (Setup.FTEEnabled)
				{
					var data = GamedataManager.Instance.Gamedata.FeatureUnlock.FindByPK("RAINBOW_ROAD");
					if (data != null && (int)ClientManager.Instance.UserStat.Level < (int)data.Level)
					{
						hasFTETutorial = false;
					}
				}

				if (hasFTETutorial)
				{
					// An end time of -1 means no event is running, so a countdown to the next
					// start is shown with the button disabled. Each timer's expiry calls this
					// method again, so the group switches between the two states.
					if (eventEndTime == -1)
					{
						long timeTillNextEvent = EventBattleUtility.GetNextRainbowStartTime();
						EventText.text = LocalizationManager.Instance.Localize("ID_23_2_PRISMSHOP_EVENT_STARTS_IN");
						EventButton.SetState(ButtonState.DISABLED);
						EventTimer.Init(timeTillNextEvent, () =>
						{
							TogglePrismFilter(false, true);
						}, false);
					}
					else
					{
						EventText.text = LocalizationManager.Instance.Localize("ID_23_2_PRISMSHOP_EVENT_ENDS_IN");
						EventButton.SetState(ButtonState.IDLE);
						EventTimer.Init(eventEndTime, () =>
						{
							TogglePrismFilter(false, true);
						}, false);
					}
				}
				else
				{
					RainbowGroup.SetActive(false);
				}
			}
			else
			{
				EventTimer.StopAllCoroutines();
			}
		}

		/// <summary>
		/// Every tab button is reset to idle and then one is selected; the empty-specials notice
		/// shows only on Specials with zero rows.
		/// </summary>
		private void RefreshButtons()
		{
			SpecialsButton.SetState(ButtonState.IDLE);
			PrismsButton.SetState(ButtonState.IDLE);
            RainbowButton.SetState(ButtonState.IDLE);

            EmeraldsButton.SetState(ButtonState.IDLE);
            EssenceButton.SetState(ButtonState.IDLE);

			NoSpecialsContainer.SetActive(false);

			switch (_filter)
			{
				case StoreFilter.Specials:
					{
						SpecialsButton.SetState(ButtonState.SELECTED);
						NoSpecialsContainer.SetActive(_products.Count <= 0);
						break;
					}
				case StoreFilter.Prism:
					{
						PrismsButton.SetState(ButtonState.SELECTED);
						break;
					}

				case StoreFilter.Vault:
					{
						EmeraldsButton.SetState(ButtonState.SELECTED);
						break;
					}
				case StoreFilter.Essence:
					{
						EssenceButton.SetState(ButtonState.SELECTED);
						break;
					}
				case StoreFilter.Rainbow:
					{
						RainbowButton.SetState(ButtonState.SELECTED);
						break;
					}
			}
		}

		#region IScrollViewDelegate interface

		/// <summary>
		/// Prism counts the _prismShop rows, or 0 when there is no shop; every other tab counts
		/// _products.
		/// </summary>
		public int CellCount()
		{
			if(_filter == StoreFilter.Prism)
			{
				if(_prismShop == null)
				{
					return 0;
				}
				return _prismShop.Products.Count;
			}
			return _products.Count;
		}

		/// <summary>
		/// Every row in one tab uses the same prefab; SetCell expects the component that matches
		/// this path.
		/// </summary>
		public string GetCellPath(int index)
		{
			if(_filter == StoreFilter.Prism)
			{
				return "UI/9.0_Store/StoreDailyWidget";
			}
			else if (_filter == StoreFilter.Rainbow)
			{
				return "UI/Widgets/EventStoreWidget";
			}
			else
			{
				return "UI/Widgets/StoreWidget";
			}
		}

		/// <summary>
		/// Each non-prism cell gets a callback that calls Refresh, which is ignored while a fetch
		/// is pending.
		/// </summary>
		public void SetCell(int index, ScrollViewCell cell)
		{
			if(_filter == StoreFilter.Prism)
			{
				PrismWidgetController daily = cell.GetComponent<PrismWidgetController>();
				daily.Init(_prismShop.Products[index], OnPurchasePrism, OnPurchaseMultiplePrism);
			}
			else if (_filter == StoreFilter.Rainbow)
			{
				EventStoreWidgetController store = cell.GetComponent<EventStoreWidgetController>();
				store.Init(_products[index], OnPurchaseProduct, () =>
				{
					Refresh();
				});
			}
			else
			{
				StoreWidgetController store = cell.GetComponent<StoreWidgetController>();
				store.Init(_products[index], OnPurchaseProduct, () =>
				{
					Refresh();
				});
			}
		}

		#endregion // IScrollViewDelegate interface
	}
}
