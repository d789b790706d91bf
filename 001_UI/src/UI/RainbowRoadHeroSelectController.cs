/*
 * Pre-battle hero select popup for a Rainbow Road wave. SetUpPopup stores the campaign, player
 * node and wave counts, and resolves the revive potion's item and store product. Refresh then
 * shows the recommended might and runs OnHeroSelected. A hero with health left gets the loadout
 * layout and an enabled Next button. A downed hero gets a grey portrait and a revive layout whose
 * button buys or uses a potion, depending on inventory. Next opens the potion picker, whose choice
 * flows into StartBattle, which may play the intro dialog before starting the campaign and
 * switching to battle mode.
 */
using System;
using System.Collections.Generic;
using BELNEZA.Keystone.UI;
using BELNEZA.Client.Model;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using BELNEZA.Keystone;
using static BELNEZA.AssetManager;
using BELNEZA;
using BELNEZA.Client.Service;
using BELNEZA.Events;
using Dialogs;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace UI
{
	public class RainbowRoadHeroSelectController : WindowController
	{
		public TextMeshProUGUI SpecialCurrency;
		public TextMeshProUGUI RecommendedMight;
		public TextMeshProUGUI ReviveActionButtonText;
		public CharacterLoadoutSelectController CharacterLoadoutController;
		public ButtonBaseController NextButton;
		public GameObject LoadoutLayout;
		public GameObject ReviveLayout;
		public GameObject RecommendedLevelGroup;
		public UIMaterialController ProfileMaterial;

		private CampaignData _campaignData;
		/// <summary>
		/// StartBattle uses this node to decide whether the intro dialog plays.
		/// </summary>
		private Node _playerNode;

		int _currentWave;
		int _totalWaves;
		int _recommendedLevel;
		MightTooLowPopupController _lowMightController;

		/// <summary>
		/// The hero that Refresh re-checks. It is set here and after a revive, not by picks in the
		/// loadout.
		/// </summary>
		Character _selectedCharacter;

		private Product _reviveProduct;
		private ItemData _reviveItem;
		/// <summary>
		/// ConfigureReviveLayout sets this to OnClickBuy or OnClickRevive, and OnActionClick
		/// invokes it.
		/// </summary>
		private System.Action OnButtonClick;

		public void SetUpPopup( CampaignData campaignData, Node playerNode, int currentWave, int totalWaves )
		{
			_campaignData = campaignData;
			_playerNode = playerNode;

			_currentWave = currentWave;
			_totalWaves = totalWaves;

			//=== OVERRIDE DEFAULT CHARACTER
			if(!string.IsNullOrEmpty( _campaignData.CharacterToSelect ))
			{
				CharacterManager.Instance.SelectCharacterById( _campaignData.CharacterToSelect );
			}
			// The hero is captured after the campaign override, so later refreshes check the
			// one selected here.
			_selectedCharacter = CharacterManager.Instance.SelectedCharacter;

			//=== SET UP HERO CELLS
			if(CharacterLoadoutController != null)
			{
				// The loadout calls OnHeroSelected when a hero is picked, which redraws the
				// layouts for that hero.
				CharacterLoadoutController.RegisterCharacterSelectedAction( OnHeroSelected );
			}

			if(RecommendedLevelGroup != null)
			{
				RecommendedLevelGroup.SetActive( false );
			}

			// The store product ID is this item ID prefixed with "event_". OnClickBuy does nothing
			// when no product matches.
			string reviveItemID = GamedataManager.Instance.Gamedata.Constants.GetRainbowRoadRevivePotionItemId();

			//=== GET PRODUCT
			_reviveProduct = ProductsManager.Instance.GetProductById( string.Format( "event_{0}", reviveItemID ) );

			//=== GET ITEM
			_reviveItem = GamedataManager.Instance.Gamedata.Items.FindByPK( reviveItemID );

			Refresh();
		}

		public override void Refresh()
		{
			base.Refresh();

			var battleData = _campaignData.GetBattle();

			//=== SHOW RECOMMENDED MIGHT
			if(RecommendedMight != null)
			{
				//=== GET DIFFICULTY
				_recommendedLevel = GameplayUtility.CalculateRecommendedBattleMight( battleData, null );

				RecommendedMight.text = _recommendedLevel.ToString();
			}

			// Reapplies the layout for the stored hero, so a revive or refresh updates the Next
			// button and portrait.
			OnHeroSelected( _selectedCharacter );
		}

		public void OnClickEditLoadout()
		{
			//=== SET MODE
			var bookModeConfig = new BookMode.Config();
			switch(WindowsManager.Instance.GetScreenRatio())
			{
				case ScreenRatio.SixteenByNine:
				{
					bookModeConfig.HudPrefab = "UI/7.0_Abilities/7.1.1_AbilityLoadout";
					break;
				}
				default:
				case ScreenRatio.FourByThree:
				{
					bookModeConfig.HudPrefab = "UI/7.0_Abilities/7.1.1_AbilityLoadout43";
					break;
				}
			}

			bookModeConfig.PrevModeType = GameModeManager.Instance.CurrentModeType;
			// The flag is set on the live event campaign config, and that same object becomes the
			// book's previous mode data, so returning from the book carries it. When the current
			// data is another type, the previous data is null.
			var currentConfig = GameModeManager.Instance.CurrentModeData as EventCampaignMode.Config;
			if(currentConfig != null)
			{
				currentConfig.OpenHeroSelect = true;
			}
			bookModeConfig.PrevModeData = currentConfig;

			GameModeManager.Instance.SetMode( GameModeManager.GameModeType.BookMode, bookModeConfig, () => 
			{
				Close();
			}, false );
		}

		public void OnHeroSelected( Character character )
		{
			//=== GET HEALTH
			int maxHealth = character.GetMaxHealth();
			int healthUsed = EventBattleUtility.GetCharacterHealthUsed( character.ID );

			// Health is floored at zero. With max 120 and 120 used, health is 0 and the revive
			// layout is shown.
			int currentHealth = maxHealth - healthUsed;
			currentHealth = currentHealth < 0 ? 0 : currentHealth;

			//=== SHOW
			if(currentHealth > 0)
			{
				//=== SHOW PROPER LAYOUT
				ReviveLayout.SetActive( false );
				LoadoutLayout.SetActive( true );

				//=== ENABLE BUTTON
				NextButton.SetState( ButtonState.IDLE );

				ProfileMaterial.desaturation = 0;
			}
			else
			{
				//=== SHOW PROPER LAYOUT
				ReviveLayout.SetActive( true );
				LoadoutLayout.SetActive( false );

				//=== DISABLE BUTTON
				NextButton.SetState( ButtonState.DISABLED );
				ProfileMaterial.desaturation = 1;

				// Only the downed branch picks the action button's behavior, so OnActionClick does
				// nothing until a downed hero has been shown.
				ConfigureReviveLayout();
			}
		}

		public void OnClickNext()
		{
			var CheckMightAction = new System.Action( () => 
			{
				var prefab = BELNEZA.Keystone.UI.WindowsManager.Instance.OpenWindow( "UI/23.0_RainbowRoad/23.7_RainbowInventory", BELNEZA.Keystone.UI.UILayer.POPUP );
				RainbowRoadPotionSelectController potionController = prefab.GetComponent<RainbowRoadPotionSelectController>();
				// StartBattle receives the consumables chosen in the potion popup.
				potionController.Init( _campaignData, StartBattle );
			});
			CheckMightAction();
		}

		public void OnActionClick()
		{
			if(OnButtonClick != null)
			{
				OnButtonClick();
			}
		}

		public void OnClickRevive()
		{
			//=== SHOW THROBBER
			WindowsManager.ShowThrobber( "default_throbber", true );

			//=== REVIVE CHARACTER
			string potionID = GamedataManager.Instance.Gamedata.Constants.GetRainbowRoadRevivePotionItemId();
			// Revives whoever is selected now and stores that hero for later refreshes.
			var revivedCharacter = CharacterManager.Instance.SelectedCharacter;
			// On an error only the throbber is hidden, and the layout stays as it was.
			CampaignManager.Instance.ReviveCharacterForEventBattle( revivedCharacter, potionID, err => 
			{
				//=== HIDE THROBBER
				WindowsManager.HideThrobber( "default_throbber", true );

				//=== VERIFY THERE'S NO ERROR
				if(err == null)	
				{
					//=== REFRESH LOADOUT
					CharacterLoadoutController.Refresh();

					// After the hero cells refresh, the revived hero becomes the stored one and
					// the layout is redrawn for it.
					_selectedCharacter = revivedCharacter;
					OnHeroSelected( _selectedCharacter );
				}
			});
		}

		private void OnClickBuy()
		{
			if(_reviveProduct == null)
			{
				return;
			}

			var prefab = WindowsManager.Instance.OpenWindow( "UI/9.0_Store/9.5.2.2_ItemInfo", UILayer.POPUP );
			StoreCheckoutInfoController infoPopup = null;
			if(prefab != null)
			{
				infoPopup = prefab.GetComponent<StoreCheckoutInfoController>();
			}

			Action<Product> CheckPCCurrency = (product) => {


				// Checks the balance in the product's own currency. With a price of 50 and 30 on
				// hand, the upsell opens instead of a purchase.
				int userCurrency = ClientManager.Instance.UserStat.GetCurrency( _reviveProduct.CurrencyType );

				if(userCurrency >= _reviveProduct.Price)
				{
					//=== SHOW THROBBER
					BELNEZA.Keystone.UI.WindowsManager.ShowThrobber( "default_throbber", true );

					ProductsManager.Instance.BuyProduct( _reviveProduct, (err, response) => {
						//=== HIDE THROBBER
						BELNEZA.Keystone.UI.WindowsManager.HideThrobber( "default_throbber", true );

						//=== HIDE THROBBER
						WindowsManager.HideThrobber( "default_throbber", true );

						// A response without drops counts as a failed purchase. On success the
						// info popup closes and the new potion is used at once through
						// OnClickRevive.
						if(response == null || response.Drops == null)
						{
							StoreUtilities.ShowPurchaseError();
						}
						else
						{
							infoPopup.Close();
							OnClickRevive();
						}
					});
				}
				else
				{
					GameEventsManager.Instance.BroadcastMessage( "PRODUCT_PURCHASE_FAILED" );

					//show upsell
					var upsellController = BELNEZA.Keystone.UI.WindowsManager.Instance.OpenWindow( "UI/9.0_Store/9.5.3_Upsell", BELNEZA.Keystone.UI.UILayer.POPUP ).GetComponent<UpsellPopupController>();
					upsellController.Init( UpsellPopupController.UpsellState.BuyHardCurrency, false, _reviveProduct, null);
				}
			};
			// If the info window could not be opened, the callback is never attached and the press
			// has no effect.
			if(infoPopup != null)
			{
				infoPopup.Init( _reviveProduct, CheckPCCurrency );
			}
		}

		private void ConfigureReviveLayout()
		{
			int currentPotions = InventoryManager.Instance.Inventory.GetItemQuantity( _reviveItem.ID );
			// Zero or fewer potions turns the button into a purchase at the potion's price;
			// otherwise the button uses one potion.
			if(currentPotions <= 0)
			{
				//=== SET TEXT
				ReviveActionButtonText.SetText( string.Format( LocalizationManager.Instance.Localize( "ID_BUTTON_BUY_WITH_CURRENCY" ), EventBattleUtility.GetPriceForPotion( _reviveItem ) ) );

				//=== SET BUY ACTION
				OnButtonClick = OnClickBuy;
			}
			else
			{
				//=== SET TEXT
				ReviveActionButtonText.SetText( LocalizationManager.Instance.Localize( "ID_BUTTON_USE" ) );

				//=== SET REVIVE ACTION
				OnButtonClick = OnClickRevive;
			}
		}

		private void StartBattle( List<ItemData> consumables )
		{
			var startCampaign = new System.Action( () => 
			{
				WindowsManager.Instance.FadeOutToLoadingView( () => 
				{
					DialogManager.Instance.ManualHideDialogs();
					WindowsManager.Instance.CloseAllWindows( UILayer.POPUP );

					//=== SET WAVES TO BATTLE MODE
					int wave = _currentWave;
					// Wave and campaign are copied into locals before the asynchronous start, and
					// the battle mode data reads these copies.
					var campaignData = _campaignData;
					CampaignManager.Instance.StartCampaign( campaignData, consumables, (err, drops) => 
					{
						var battleData = campaignData.GetBattle();

						// On failure the loading view fades back in and no mode switch happens.
						if ( err == null )
						{
							// Enemies are scaled to the player's current level before the waves
							// are built.
							var adjustedEnemies = battleData.GetAdjustedEnemies( (int)(ClientManager.Instance.UserStat.Level) );
							BattleMode.ModeData mData = new BattleMode.ModeData(){ IsEventBattle = true, CurrentEventBattleWave = wave, TotalEventBattleWaves = _totalWaves, LevelID = campaignData.GetBattle().SceneID, SelectedCampaign = campaignData, HazardIDs = battleData.Hazards, Waves = BattleMode.ConstructWaves(adjustedEnemies ) };

							//=== UPDATE CHARACTERS HEALTH IF HE USED THE HEALTH POTIONS
							if(consumables.Count > 0)
							{

								mData.FormatConsumables(consumables);
								//=== REMOVE A HEALTH POTION IF SELECTED
								Dictionary< string, int > decrementDict = new Dictionary< string, int>();
								// Each selected consumable is taken out of the inventory one unit
								// at a time through this dictionary. A health potion is also
								// applied to the selected hero.
								for(int i = 0; i < mData.BattleConsumablesIDs.Count; i++)
								{
									decrementDict.Add( consumables[i].ID, -1);

									if(consumables[i].ID.Equals("rainbow_health_potion"))
									{
										EventBattleUtility.UpdateCharacterWithPotion( CharacterManager.Instance.SelectedCharacter, consumables[i].ID );
									}
								}

								InventoryManager.Instance.UpdateInventoryPotions( decrementDict );
							}

							//=== MANUALLY SET MODE TO BATTLE
							GameModeManager.Instance.SetMode( GameModeManager.GameModeType.BattleMode, mData, null, false );
						}
						else
						{
							//=== FADE IN
							WindowsManager.Instance.FadeInFromLoadingView( null );
						}
					});
				}, null, true );
			});

			//=== SHOW DIALOG
			if(_campaignData.DialogIntro != null)
			{
				var node = _playerNode;
				// The intro dialog plays only while the player's node is not completed, and the
				// campaign starts when the dialog sequence ends.
				if (!node.IsCompleted())
				{
					var dialogueSequence = GamedataManager.Instance.Gamedata.Dialogue.GetDialogueSequence( _campaignData.DialogIntro );
					DialogManager.Instance.ShowDialogs( dialogueSequence, startCampaign, true );
				}
				else
				{
					startCampaign();
				}
			}
			else
			{
				startCampaign();
			}
		}
	}
}
