using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using BELNEZA.Client;
using BELNEZA.Client.Service;
using BELNEZA.Client.Model;
using BELNEZA.Client.Gamedata;
using BELNEZA.Keystone.UI;
using BELNEZA.Events;
using static BELNEZA.AssetManager;
using TMPro;


namespace UI
{
	/// <summary>
	/// Shows the PvP chest slots and keeps them in step with the inventory's active chests, the
	/// unlock token and the per-slot prefs cache. Refresh is driven by the REFRESH_PVP_CHEST_SLOTS
	/// event while enabled.
	/// </summary>
	public class PVPChestsDisplayController : MonoBehaviour 
	{
		public Image StarChestIcon;
		public ProgressBarWidgetController StarChestProgressBar;
		public Transform ChestSlotsGroup;

		private int _maxSlots;
		private GlobalTopBarController _topBar;
		private List<PVPChestSlotController> _chestSlots = new List<PVPChestSlotController>();
		private RewardChestBase _currentChest;
		
		void OnEnable()
		{
			GameEventsManager.Instance.RegisterListener("REFRESH_PVP_CHEST_SLOTS", Refresh);
		}

		void OnDisable()
		{
			GameEventsManager.Instance.UnregisterListener("REFRESH_PVP_CHEST_SLOTS", Refresh);
		}

		public void Init(GlobalTopBarController pvpTopBar)
		{
			_topBar = pvpTopBar;
		}

		public void Refresh()
		{
			// The slot count comes from game data on every refresh, so a change in the constant
			// rebuilds the row below.
			_maxSlots = GamedataManager.Instance.Gamedata.Constants.GetMaxPVPChestSlots();

			//create slots or update chest UI
			if(_chestSlots.Count != _maxSlots)
			{
				//Destroy all old slot prefabs
				for(int i = ChestSlotsGroup.childCount - 1; i >= 0; --i)
				{
					Destroy(ChestSlotsGroup.GetChild(i).gameObject);
				}

				_chestSlots.Clear();

				for(int i = 0; i < _maxSlots; i++)
				{
					var newChestSlot = UIManager.LoadPrefab("UI/17.0_DailyPvp/PVPRewardChest", true, true, AssetStorage.TEMPORARY);
					newChestSlot.transform.SetParent(ChestSlotsGroup, false);
					PVPChestSlotController newSlotController = newChestSlot.GetComponent<PVPChestSlotController>();
					_chestSlots.Add(newSlotController);
				}
			}
			else
			{
				for(int i = 0; i < _chestSlots.Count; i++)
				{
					// Each reused slot is first reset to EMPTY so its state animation restarts
					// before SetUpChestSlots gives it real data; slots that end up with no chest
					// stay EMPTY.
					var phantomConfig = new PVPChestSlotController.Config();
					phantomConfig.State = PVPChestSlotController.ChestState.EMPTY;
					_chestSlots[i].Init(phantomConfig, ChestActionHandler);  //this call is here only for button animation purposes
				}
			}
			
			SetUpChestSlots();
		}

		/// <summary>
		/// True only if no slot is EMPTY; with zero slots this returns true.
		/// </summary>
		public bool AreSlotsFull()
		{
			for(int i = 0; i < _chestSlots.Count; i++)
			{
				if(_chestSlots[i].State == PVPChestSlotController.ChestState.EMPTY)
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Matches inventory chests to slots in two passes: first keep each chest in the slot the
		/// prefs cache remembers, then place the rest into empty slots. Any mismatch between a
		/// cached state and what the inventory implies falls back to
		/// SetUpChestSlotsWithDefaultOrdering.
		/// </summary>
		void SetUpChestSlots()
		{
			InventoryManager.PVPChestsConfig chestsConfig = InventoryManager.Instance.GetPVPChestsConfig();

			// No inventory config yet: slots are left as Refresh reset them.
			if(chestsConfig == null)
			{
				return;
			}

			//Populate lists from baseline inventory values
			List<Product> activeChests = new List<Product>();
			// Untouched copy, because activeChests is drained as chests are matched and the
			// fallback needs the full list in inventory order.
			List<Product> chestsCopy = new List<Product>();
			for(int i = 0; i < chestsConfig.ActiveChests.Count; i++)
			{
				activeChests.Add(chestsConfig.ActiveChests[i]);
				chestsCopy.Add(chestsConfig.ActiveChests[i]); //for cases where we need to invalidate whole chest slot cache
			}

			bool timerInProgress = chestsConfig.TimerInProgress;
			InventoryToken chestToken = chestsConfig.ChestToken;

			//Quick sanity check
			if(activeChests.Count > _maxSlots)
			{
				// Only logged; setup still runs, and chests beyond the slot count cannot be
				// placed, which later forces the fallback.
				Debug.LogError("User has more than allowed slots");
			}

			//Check for state de-sync between inventory and chest cache
			bool requiresFullRefresh = false;
			// At most one chest may hold the token and be OPENING or READY; once one is found,
			// every later chest is expected to be LOCKED.
			bool hasOpeningChest = false;

			//Setup existing chest slots
			for(int i = 0; i < _chestSlots.Count; i++)
			{
				var configCacheItem = PVPChestPrefsHelper.GetChestSlotPrefs(i);

				if(configCacheItem != null)
				{
					for(int k = 0; k < activeChests.Count; k++)
					{
						if(activeChests[k].ID.Equals(configCacheItem.ChestId))
						{
							//Is this the token
							bool isToken = (chestToken != null && chestToken.ReferenceId.Equals(activeChests[k].ID));

							//Want to double check that the prefs state cache matches the opening cache state
							var openChestPrefsItem = PVPChestPrefsHelper.GetSlotPrefsByState(PVPChestSlotController.ChestState.OPENING);
							// An OPENING entry cached for a different chest or slot means another
							// slot owns the timer, so this chest must be LOCKED.
							if(openChestPrefsItem != null)
							{
								if(activeChests[k].ID.Equals(openChestPrefsItem.ChestId) && openChestPrefsItem.Slot == i)
								{
									hasOpeningChest = false;
								}
								else
								{
									hasOpeningChest = true; //Already an opening chest in another slot
								}
							}

							//Setup new config and use cache config for state
							var newConfig = new PVPChestSlotController.Config();
							newConfig.State = configCacheItem.State;

							// The cached state must equal the state the inventory implies (LOCKED,
							// READY, OPENING or IDLE); any difference sets requiresFullRefresh and
							// stops the matching.
							if(hasOpeningChest || (timerInProgress && !isToken))
							{
								//Already opening a chest in another slot go to locked
								//SPECIAL CASE - if the timer was interrupted by a refresh, there will be no token
								//	even though the timer is in progress.  In that case we need to refresh the whole
								//	chests inventory to update the chest cache
								if(newConfig.State != PVPChestSlotController.ChestState.LOCKED)
								{
									requiresFullRefresh = true;
									// Only leaves the inner loop; the check after it leaves the
									// outer loop.
									break;
								}
							}
							else if(isToken)
							{
								//This was targeted to open so configure for UI
								if(chestToken.ExpiresAt < ClientManager.Instance.GetUTCTime())
								{
									if(newConfig.State != PVPChestSlotController.ChestState.READY)
									{
										requiresFullRefresh = true;
										break;
									}
								}
								else
								{
									if(newConfig.State != PVPChestSlotController.ChestState.OPENING)
									{
										requiresFullRefresh = true;
										break;
									}
									newConfig.Countdown = chestToken.ExpiresAt;
								}

								hasOpeningChest = true;
							}
							else
							{
								//Nothing opening set to idle
								if(newConfig.State != PVPChestSlotController.ChestState.IDLE)
								{
									requiresFullRefresh = true;
									break;
								}
								// A positive Countdown on IDLE makes BuyChestProduct use the timer
								// purchase path; the value is not used as a time.
								newConfig.Countdown = 5;
							}

							//Set up chest slot
							newConfig.Product = activeChests[k];
							newConfig.Slot = i;
							_chestSlots[i].Init(newConfig, ChestActionHandler);

							//Remove from list
							activeChests.RemoveAt(k);
							break;
						}
					}

				}

				//Another chest was opening in a previous slot and we need to invalidate the rest of the slots
				if(requiresFullRefresh)
				{
					break;
				}
			}

			//Populate remaining chest slots with inventory values
			int numLeft = 0;
			for(int i = 0; i < activeChests.Count; i++)
			{
				for(int j = 0; j < _chestSlots.Count; j++)
				{
					var slotConfig = PVPChestPrefsHelper.GetChestSlotPrefs(j);
					// Only slots with no cache entry or an EMPTY entry take new chests, so a slot
					// cached for a chest no longer in inventory blocks placement and leads to the
					// fallback.
					if(slotConfig == null || slotConfig.State == PVPChestSlotController.ChestState.EMPTY)  //corrupted state defaults to empty
					{
						//Is this the token
						bool isToken = (chestToken != null && chestToken.ReferenceId.Equals(activeChests[i].ID));

						var homeConfig = new PVPChestSlotController.Config();
						if(hasOpeningChest || (timerInProgress && !isToken))
						{
							homeConfig.State = PVPChestSlotController.ChestState.LOCKED;
						}
						else if(isToken)
						{
							if(chestToken.ExpiresAt < ClientManager.Instance.GetUTCTime())
							{
								homeConfig.State = PVPChestSlotController.ChestState.READY;
							}
							else
							{
								homeConfig.State = PVPChestSlotController.ChestState.OPENING;
								homeConfig.Countdown = chestToken.ExpiresAt;
							}
							hasOpeningChest = true;
						}
						else
						{
							homeConfig.State = PVPChestSlotController.ChestState.IDLE;
							homeConfig.Countdown = 5;
						}

						homeConfig.Product = activeChests[i];
						homeConfig.Slot = j;
						_chestSlots[j].Init(homeConfig, ChestActionHandler);

						if(slotConfig == null)
						{
							slotConfig = new PVPChestPrefsHelper.Config();
						}

						slotConfig.ChestId = homeConfig.Product.ID;
						slotConfig.State = homeConfig.State;

						// The new placement is cached so the next refresh keeps the chest in this
						// slot.
						PVPChestPrefsHelper.StoreChestSlotPrefs(j, slotConfig);


						//Got to next inventory chest
						numLeft++;
						break;
					}
				}
			}

			//Detect some change to fall back into an invalidated state
			if(numLeft != activeChests.Count)
			{
				requiresFullRefresh = true;
			}
			
			//Easiest way to invalidate the current state is to use the inventory response as is
			if(requiresFullRefresh)
			{
				SetUpChestSlotsWithDefaultOrdering(chestsCopy, chestToken, timerInProgress);
				return;
			}
		}

		/// <summary>
		/// Rebuilds every slot from the inventory in list order: chest i goes to slot i, the token
		/// chest is OPENING or READY, every chest after an opening one is LOCKED, and extra slots
		/// are EMPTY. The prefs cache is rewritten to match.
		/// </summary>
		void SetUpChestSlotsWithDefaultOrdering(List<Product> userChests, InventoryToken pvpChestToken, bool timerInProgress)
		{
			Debug.LogError("<color=orange>Setting up default chests because a de-sync was detected between inventory and player prefs!</color>");

			//Set all slots to correct representation
			bool hasOpeningChest = false;
			for(int i = 0; i < _chestSlots.Count; i++)
			{
				var config = new PVPChestSlotController.Config();

				//If exists config as is
				if(i < userChests.Count)
				{
					//Is this the token
					bool isToken = (pvpChestToken != null && pvpChestToken.ReferenceId.Equals(userChests[i].ID));

					// Chests listed before the token chest are also LOCKED while timerInProgress
					// is set, so only the token chest shows a timer.
					if(hasOpeningChest || (timerInProgress && !isToken))
					{
						config.State = PVPChestSlotController.ChestState.LOCKED;
					}
					else if(isToken)
					{
						if(pvpChestToken.ExpiresAt < ClientManager.Instance.GetUTCTime())
						{
							config.State = PVPChestSlotController.ChestState.READY;
						}
						else
						{
							config.State = PVPChestSlotController.ChestState.OPENING;
							config.Countdown = pvpChestToken.ExpiresAt;
						}
						hasOpeningChest = true;
					}
					else
					{
						config.State = PVPChestSlotController.ChestState.IDLE;
						config.Countdown = 5;
					}

					config.Product = userChests[i];
				}
				else
				{
					config.State = PVPChestSlotController.ChestState.EMPTY;
				}

				//Set up and store prefs cache
				config.Slot = i;
				_chestSlots[i].Init(config, ChestActionHandler);

				if(config.State == PVPChestSlotController.ChestState.EMPTY)
				{
					// Empty slots lose their cache entry so the next refresh treats them as free.
					PVPChestPrefsHelper.DeleteChestSlotPrefs(i);
				}
				else
				{
					var prefsConfigItem = new PVPChestPrefsHelper.Config();
					prefsConfigItem.ChestId = config.Product.ID;
					prefsConfigItem.State = config.State;
					PVPChestPrefsHelper.StoreChestSlotPrefs(i, prefsConfigItem);
				}
			}
		}

		//Currently only used for Slot Chest Prefab
		public static int GetScalingEmeraldCost(PVPChestSlotController.Config chest)
		{
			if(chest.Countdown > 0)
			{
				const float SECONDS_IN_HOUR = 1f * 60f * 60f;

				//Determine time left on timer from the config
				int timerDuration = (int)(chest.Product.TokenRefresh * SECONDS_IN_HOUR);

				//Determine time remaining on countdown
				var remaining = TimeSpan.FromSeconds(chest.Countdown - ClientManager.Instance.GetUTCTime());
				float countdownInSeconds = (float)remaining.TotalSeconds;

				//Determine cost to unlock chest based on original cost
				return Mathf.CeilToInt((chest.Product.Price * countdownInSeconds) / timerDuration);
			}

			// No countdown running: full price.
			return (int)chest.Product.Price;
		}

		void ChestActionHandler(PVPChestSlotController.Config chestConfig, string rankId)
		{
			switch(chestConfig.State)
			{
			case PVPChestSlotController.ChestState.EMPTY:
				//Do nothing
				break;
			case PVPChestSlotController.ChestState.IDLE:
				//Start timer or Buy chest
				string tokenId = GamedataManager.Instance.Gamedata.Constants.GetPVPChestTokenId();
				InventoryToken inventoryToken = InventoryManager.Instance.Inventory.GetToken(tokenId);
				// Holding the PvP token means another chest's timer is active, so an IDLE chest
				// can only be bought outright.
				if(inventoryToken != null)
				{
					BuyChestProduct(chestConfig, rankId, (int)(chestConfig.Product.Price));
				}
				else
				{
					WindowsManager.ShowThrobber("default_throbber", true);
					ProductsManager.Instance.StartPVPChestTimer(chestConfig.Product.RecipeName, chestConfig.Product.ID, 	(err) =>
					{
						if(err == null)
						{
							//All old slots need to be changed to locked
							PVPChestPrefsHelper.SetAllChestStates(PVPChestSlotController.ChestState.LOCKED);

							//Change this to opening
							var prefsConfigItem = new PVPChestPrefsHelper.Config();
							prefsConfigItem.State = PVPChestSlotController.ChestState.OPENING;
							prefsConfigItem.ChestId = chestConfig.Product.ID;
							PVPChestPrefsHelper.StoreChestSlotPrefs(chestConfig.Slot, prefsConfigItem);

							//Because state was changed we need a full visual refresh
							GameEventsManager.Instance.BroadcastMessage("REFRESH_PVP_CHEST_SLOTS");
						}

						// Hidden on both success and error.
						WindowsManager.HideThrobber("default_throbber", true);
					});
				}
				break;
			case PVPChestSlotController.ChestState.LOCKED:
				//Buy chest directly
				BuyChestProduct(chestConfig, rankId, (int)(chestConfig.Product.Price));
				break;
			case PVPChestSlotController.ChestState.OPENING:
				//Buy chest
				BuyChestProduct(chestConfig, rankId, GetScalingEmeraldCost(chestConfig));
				break;
			case PVPChestSlotController.ChestState.READY:
				//Open chest
				OpenChest(chestConfig, rankId);
				break;
			default:
				Debug.LogError("Unhandled chest state: " + chestConfig.State);
				break;
			}
		}

		void BuyChestProduct(PVPChestSlotController.Config chestConfig, string rankId, int price)
		{
			// Purchases go ahead only with enough premium currency; otherwise the upsell popup
			// opens with the needed amount.
			if(ClientManager.Instance.UserStat.TotalPremiumCurrency >= price)
			{
				CharacterManager.Instance.StoreOldTeamConfig();
				CharacterManager.Instance.StoreCurrentCharacters();
				WindowsManager.ShowThrobber("default_throbber", true);
				// Top bar stat updates are paused during the purchase and resumed in
				// OnRevealComplete, or right away on error.
				ToggleTopBarUpdating(false);

				Action<ResponseError, ProductDropWrapper> onBuyResponse = (err, response) =>
				{
					if(err == null)
					{
						//Remove prefs cache
						PVPChestPrefsHelper.DeleteChestSlotPrefs(chestConfig.Slot);

						//If no more tokens reset all slots back to idle
						string tokenId = GamedataManager.Instance.Gamedata.Constants.GetPVPChestTokenId();
						InventoryToken inventoryToken = InventoryManager.Instance.Inventory.GetToken(tokenId);
						// With no token left, no timer is running, so the remaining cached chests
						// can go back to IDLE.
						if(inventoryToken == null)
						{
							PVPChestPrefsHelper.SetAllChestStates(PVPChestSlotController.ChestState.IDLE);
						}

						OnSuccessfulResponse(rankId, response);
					}
					else
					{
						ToggleTopBarUpdating(true);
						WindowsManager.HideThrobber("default_throbber", true);
					}
				};

				// A positive Countdown (OPENING, or IDLE's marker) buys through the timer
				// endpoint; LOCKED chests are bought as plain products.
				if(chestConfig.Countdown > 0)
				{
					ProductsManager.Instance.BuyPVPChestWithTimer(chestConfig.Product, onBuyResponse);
				}
				else
				{
					ProductsManager.Instance.CallBuyProduct(chestConfig.Product, false, null, onBuyResponse);
				}
			}
			else
			{
				GameEventsManager.Instance.BroadcastMessage("ON_PVP_CHEST_OPENING");

				GameObject upsellWindow = WindowsManager.Instance.OpenWindow("UI/9.0_Store/9.5.3_Upsell", UILayer.POPUP);
				UpsellPopupController upsellController = upsellWindow.GetComponent<UpsellPopupController>();
				upsellController.Init(UpsellPopupController.UpsellState.BuyHardCurrency, false, price, null);
			}
		}

		void OpenChest(PVPChestSlotController.Config chestConfig, string rankId)
		{
			string tokenId = GamedataManager.Instance.Gamedata.Constants.GetPVPChestTokenId();
			InventoryToken inventoryToken = InventoryManager.Instance.Inventory.GetToken(tokenId);
			// Opens only the chest the current token points at; otherwise the tap does nothing.
			if(inventoryToken != null && inventoryToken.ReferenceId.Equals(chestConfig.Product.ID))
			{
				CharacterManager.Instance.StoreOldTeamConfig();
				CharacterManager.Instance.StoreCurrentCharacters();
				WindowsManager.ShowThrobber("default_throbber", true);
				ToggleTopBarUpdating(false);

				ProductsManager.Instance.CallBuyProduct(chestConfig.Product, true, null, (err, response) =>
				{
					if(err == null)
					{
						//Remove current prefs cache
						PVPChestPrefsHelper.DeleteChestSlotPrefs(chestConfig.Slot);

						//After chest is opened all chests idle
						PVPChestPrefsHelper.SetAllChestStates(PVPChestSlotController.ChestState.IDLE);

						OnSuccessfulResponse(rankId, response);
					}
					else
					{
						ToggleTopBarUpdating(true);
						WindowsManager.HideThrobber("default_throbber", true);
					}
				});
			}
		}

		/// <summary>
		/// Collects the drops and plays the chest animation, then the treasure reveal; the throbber
		/// stays up until the first reward is revealed.
		/// </summary>
		void OnSuccessfulResponse(string rankId, ProductDropWrapper response)
		{
			//Let's trigger the tutorial
			GameEventsManager.Instance.BroadcastMessage("ON_PVP_CHEST_OPENING");

			var treasures = new List<TreasureSummaryController.TreasureConfig>();
			var consumables = new List<IConsumable>();
			
			for(int i = 0; i < response.Drops.Count; i++)
			{
				var treasureConfig = new TreasureSummaryController.TreasureConfig(response.Drops[i]);
				treasures.Add(treasureConfig);
				consumables.Add(treasureConfig.Treasure);
			}

			RewardChestUtility.CreateAutoOpenChest(
				(chest)=>
				{
					_currentChest = chest;

					RewardChestBase.RewardChestData data = new RewardChestBase.RewardChestData();
					data.Rewards = consumables;
					// Looks up the scene object by name; the chest animation depends on it.
					data.Stage = GameObject.Find("SuperCam");
					data.ChestID = rankId;

					_currentChest.Init(data);
					_currentChest.Open((rewards)=>
					{
						TreasureOpeningController.TreasureOpeningConfig config = new TreasureOpeningController.TreasureOpeningConfig
						{
							Treasures = treasures,
							OnReveal = OnRewardReveal,
							OnComplete = OnRevealComplete
						};

						RewardChestUtility.ShowTreasureOpenScreen(config, UILayer.POPUP);
					});
				}
			);
			
		}

		void OnRewardReveal(TreasureSummaryController.TreasureConfig r, int index)
		{
			//Hide Throbber
			WindowsManager.HideThrobber("default_throbber", true);
		}

		void OnRevealComplete()
		{
			//Cleanup Chest
			if(_currentChest != null)
			{
				_currentChest.CleanUp();
			}

			ToggleTopBarUpdating(true);
			
			WindowsManager.ShowThrobber("default_throbber", true);
			// The inventory is reloaded before the slots refresh so the new chest list and token
			// are used; on error, the slots are left as they are.
			InventoryManager.Instance.GetInventory((err, inventory) =>
			{
				WindowsManager.HideThrobber("default_throbber", true);
				
				if(err != null)
				{
					return;
				}

				//PVPChest icon might of been upgraded with reward which means new slot cost and count timer
				GameEventsManager.Instance.BroadcastMessage("REFRESH_PVP_CHEST_SLOTS");
			});

			
		}

		public void ToggleTopBarUpdating(bool update)
		{
			if(_topBar != null)
			{
				if(update)
				{
					// Re-enables stat updates and pushes current stats at once to show the spent
					// or gained currency.
					_topBar.ToggleUpdateUserStats(update);
					_topBar.OnStatsUpdated();
				}
				else
				{
					_topBar.ToggleUpdateUserStats(false);
				}
			}
		}
	}
}
