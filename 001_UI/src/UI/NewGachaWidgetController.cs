using UnityEngine;
using System;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;
using BELNEZA.Keystone.UI;
using static BELNEZA.AssetManager;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client;
using static BELNEZA.Client.Consumables;
using BELNEZA.Client.Model;
using BELNEZA.FTE;

namespace UI
{
	/// <summary>
	/// Gacha banner cell showing free pulls or price and any timer, and running the pull from
	/// confirmation through reward reveal.
	/// </summary>
	public class NewGachaWidgetController : ScrollViewCell
	{
		public Image BannerIcon;
		public TextMeshProUGUI Name;

		public GameObject PriceObject;
		public Image PriceCurrencyIcon;
		public TextMeshProUGUI Price;
		
		public GameObject SaleObject;
		public Image SaleCurrencyIcon;
		public TextMeshProUGUI PrevPrice;
		public TextMeshProUGUI SalePrice;

		public GameObject FreeButton;
		public GameObject FreeObject;
		public TextMeshProUGUI FreeCount;
		
		public TimerWidgetController TimerController;

		public Button BannerButton;
		
		private CatalogData _data;
        private List<Product> _products;
		private NewGachaController _gachaController;
		private Product _product;
		private bool _isGoldBanner;
		private bool _leavingGacha;
		private bool _hasFreeToken;
		SimpleTreeController sc;
		int loopTwinkle = -1;

		public string ProductId
		{
			get
			{
				return _product.ID;
			}
		}
		
		// Use this for initialization
		public void Init(CatalogData data, NewGachaController gachaController)
		{
            // Any early return leaves _product null, so ProductId and the click handlers would
            // then fail.
            if(data == null)
            {
                return;
            }

			sc = UnityEngine.Object.FindObjectOfType<SimpleTreeController> ();

            _products = ProductsManager.Instance.GetProductsForGachaPack(data);

            if (_products == null || _products.Count < 1)
            {
                return;
            }

            _data = data;
            _gachaController = gachaController;

			Name.text = _data.GetLocalizedName();

			// Toggle our pull counter, and button
			FreeObject.SetActive(false);
			FreeButton.SetActive(false);

			// For now, just get the first price we have
			_product = _products[0];
						
			BannerIcon.sprite = UIManager.LoadSprite(data.GetIconPath(), false, AssetStorage.TEMPORARY);
			
			// Handle Pull Counter
			if(_product.Tokens.Count > 0 || _product.Tokens.Inventory > 0)
			{
				_hasFreeToken = true;

				if(FreeCount != null)
				{
					FreeObject.SetActive(true);
					FreeCount.text = _product.Tokens.Total.ToString();
				}

				if(FreeButton != null)
				{
					FreeButton.SetActive(true);
				}
			}
			// Otherwise, toggle our price
			else
			{
				_hasFreeToken = false;

				// Currency types are compared by enum hash code, which for an enum equals its
				// integer value.
				if(_product.CurrencyType == Types.SoftCurrency.GetHashCode())
				{
					Price.text = string.Format("<sprite=\"currency\" index={0}>", 0) + " " + _product.Price;
				}
				else if(_product.CurrencyType == Types.HardCurrency.GetHashCode())
				{
					Price.text = string.Format("<sprite=\"currency\" index={0}>", 2) + " " + _product.Price;
				}
				else
				{
					Price.text = _product.Price.ToString();
				}
			}
			
			// Handle Timer
			if(_product.Tokens.ExpiresAt > 0)
			{
				TimerController.gameObject.SetActive(true);
				TimerController.Init(_product.Tokens.ExpiresAt, null, false);
			}
			else if(_product.ExpiresAt > 0)
			{
				TimerController.gameObject.SetActive(true);
				TimerController.Init(_product.ExpiresAt, null, true);
			}
			else
			{
				TimerController.gameObject.SetActive(false);
			}
			
			RefreshFX();
		}

		
		public void OnClickInfo()
		{
			var go = WindowsManager.Instance.OpenWindow("UI/9.0_Store/9.1.2_GachaInfo", UILayer.POPUP);
			
			GachaInfoController pic = 	go.GetComponent<GachaInfoController>();
			
			if(pic != null)
			{
				List<ProductDrop> productDrops = new List<ProductDrop>();

				// Featured drops from every product are merged, duplicates included.
				foreach(var product in _products)
				{
					if(product != null)
					{
						foreach(var drop in product.FeaturedItems)
						{
							productDrops.Add(drop);
						}
					}
				}

				pic.Init(_data, productDrops);
			}
		}

		// Handle banner animation
		void Update()
		{	
			if(_isGoldBanner && !_leavingGacha)
			{
			}
		}

        public void OnDestroy()
        {
            BannerIcon.sprite = null;
        }
		
		public void OnSelect()
		{
			_gachaController.ToggleGachaSelection(false);
		}
		
		public void ToggleButton(bool on)
		{
			BannerButton.interactable = on;

			RefreshFX();
		}
		
		public void OnLeaveGacha()
		{
			_leavingGacha = true;
		}
		
	    private void RefreshFX()
		{
		}
	
		public void OnClick()
		{
			// Gacha Pack Pull Confirmation
			if(!_hasFreeToken)
			{
				GameObject gce = WindowsManager.Instance.OpenWindow("UI/9.0_Store/9.5.2.6_GachaConfirmation", UILayer.POPUP);
				
				if(gce != null)
				{
					GachaConfirmationPopupController gcpc = gce.GetComponent<GachaConfirmationPopupController>();
					
					if(gcpc != null)
					{
						gcpc.Init(_product, _data, OnPurchase, _gachaController, _products);
					}
				}
			}
			// Free gacha pack
			else
			{
				OnPurchase();
			}
		}
		
		private void OnPurchase()
		{
			// Make sure we can purchase the product
			if(!ProductsManager.Instance.UserCanBuy(_product))
			{
				// When the player can't afford it, soft-currency products offer the other currency
				// and others offer buying hard currency; either path continues to BuyProduct.
				UpsellPopupController upc = WindowsManager.Instance.OpenWindow("UI/9.0_Store/9.5.3_Upsell", UILayer.POPUP).GetComponent<UpsellPopupController>();

				if(_product.CurrencyType == Types.SoftCurrency.GetHashCode())
				{
					upc.Init(UpsellPopupController.UpsellState.UseOtherCurrency, false, _product, BuyProduct);
				}
				else
				{
					upc.Init(UpsellPopupController.UpsellState.BuyHardCurrency, false, _product, BuyProduct);
				}
			}
			// Otherwise, complete the purchase
			else
			{
				// Make sure our view is still active
				if(!_gachaController.gameObject.activeSelf)
				{
					return;
				}

				BuyProduct();
			}
		}

		private void BuyProduct()
		{
			// Make up our banner for the coin toss
			GameModeManager.Instance.GameModeObject.SendMessage("AnimateTopBarOut", SendMessageOptions.DontRequireReceiver);

			// Input stays blocked until the hide animation finishes, so the pull can't be
			// triggered twice meanwhile.
			WindowsManager.Instance.ToggleInputBlock(true);
			_gachaController.Hide(() =>
				{
					WindowsManager.Instance.ToggleInputBlock(false);
					PurchaseProduct();
				});

			// And hide our gacha selections
			_gachaController.ToggleGachaSelection(false);
		}

		public void PurchaseProduct()
		{
			// The "product" that we show depends on our FTE progress. If we're doing FTE we need to
			// overwrite the standard product (dynamic price gacha pack) with an FTE gacha pack pull
			// that doesn't cost anything.

			Product p = _product;

			// Hide top bar
			GlobalTopBarController.ToggleTopBar(false, true);

			// During the tutorial, until the gacha-pull step is done, the free tutorial pack is
			// bought instead of the banner's product.
			if(FtueManager.Instance.InTutorial && !FtueManager.Instance.IsFTEComplete(GamedataManager.Instance.Gamedata.Constants.GetGachaPullFTEID()))
			{
				string fteGachaId = GamedataManager.Instance.Gamedata.Constants.FindByPK("fte_gacha_pack").Value;
				p = ProductsManager.Instance.GetProductById(fteGachaId);
			}

			//get the inventory before buying, so we know what's new
			CharacterManager.Instance.StoreCurrentCharacters();
			CharacterManager.Instance.StoreOldTeamConfig();

			WindowsManager.ShowThrobber("invisible_throbber", true);
			ProductsManager.Instance.BuyProduct(p, (err, response) => 
			{
                // The reveal loop's ID is kept so OnRewardRevealComplete can stop it; this runs
                // even when the purchase fails.
                AudioManager.Instance.StopMusic();
                loopTwinkle = AudioManager.Instance.PlayFromAudioBank("gacha_reveal_loop");
                // Our new inventory is already loaded, so pass it to the gacha screen
                _gachaController.PlayerInventory = InventoryManager.Instance.Inventory;

				// A null response skips the reveal and restores the view straight away.
				if(response != null)
				{
					List<TreasureSummaryController.TreasureConfig> treasures = new List<TreasureSummaryController.TreasureConfig>();

					for(int i = 0; i < response.Drops.Count; i++)
					{
						TreasureSummaryController.TreasureConfig td = new TreasureSummaryController.TreasureConfig(response.Drops[i]);
						treasures.Add(td);
					}

					_gachaController.PlayCoinToss(_data.ECId, () => 
                    {
						// Show our treasure open summary when the coin toss completes
                        TreasureOpeningController.TreasureOpeningConfig otp = new TreasureOpeningController.TreasureOpeningConfig()
                        {
                            Treasures = treasures,
                            OnReveal = OnRewardRevealed,
                            OnComplete = OnRewardRevealComplete, // Force a refresh complete
                            PlayFXForEachReward = true
                        };

						RewardChestUtility.ShowTreasureOpenScreen(otp, UILayer.SCREEN);
						WindowsManager.HideThrobber("invisible_throbber", true); //close this as quickly as possible - FTE flow screws up if it stays open too long
					});
				}
				else
				{
                    OnRewardRevealComplete();

					WindowsManager.HideThrobber("invisible_throbber", true);
				}
			});
		}

		// Just trigger our effects
		public void OnRewardRevealed(TreasureSummaryController.TreasureConfig r, int index)
		{
			// The explicit bool cast uses Unity's null check, so a destroyed tree is skipped too.
			if((bool)sc)
				sc.TriggerGachaAwe ();
				
			if (r.Treasure.ConsumableType() == Types.Ability)
			{
				// Get data for ability
				AbilityData ability = GamedataManager.Instance.Gamedata.Abilities.FindByPK (r.Treasure.GetID ());
				// Rarity 1 to 3 pick a slow effect for index -1 and a quick one otherwise; 4 and 5
				// are always slow; other values play nothing.
				switch (ability.Rarity)
				{
					case 1:
						if (index == -1)
						{ // Common
                            _gachaController.PlayFX("ec_gacha_reveal_common_slow_default");

                        }
						else
						{
							_gachaController.PlayFX("ec_gacha_reveal_common_quick_default");
						}
						
						break;
					case 2:
						if (index == -1)
						{ // Uncommon
                            _gachaController.PlayFX("ec_gacha_reveal_uncommon_slow_default");
						}
						else
						{
							_gachaController.PlayFX("ec_gacha_reveal_uncommon_quick_default");
						}
						
						break;
					case 3:
						if (index == -1)
						{ // Rare
                            _gachaController.PlayFX("ec_gacha_reveal_rare_slow_default");
						}
						else
						{
							_gachaController.PlayFX("ec_gacha_reveal_rare_quick_default");
						}
						
						break;
					case 4:
						_gachaController.PlayFX("ec_gacha_reveal_epic_slow_default");
						break;
					case 5:
						_gachaController.PlayFX("ec_gacha_reveal_legendary_slow_default");
						break;
					default:
						break;
				}
			}
			else if (r.Treasure.ConsumableType() == Types.Character)
			{ // Character
				// Always legendary
                _gachaController.PlayFX("ec_gacha_reveal_legendary_slow_default");
			}
			else
			{ // Item
                _gachaController.PlayFX("ec_gacha_reveal_item_quick_default");
			}
		}
		
		public void OnRewardRevealComplete()
		{
			// Show our top bar
			GlobalTopBarController.ToggleTopBar(true, true);

			// Refresh the gacha view
			// This is a complete refresh, and will reload anything related to the catalog
			_gachaController.Refresh();

			// And enable our gacha selections
			_gachaController.ToggleGachaSelection(true);

			// -1 means no loop is playing, so a repeated call doesn't stop the sound twice.
			if (loopTwinkle != -1)
			{
				AudioManager.Instance.StopFromId(loopTwinkle);
				loopTwinkle = -1;
			}

            AudioManager.Instance.ResumeLastMusicAudio();
    }
	}
}
