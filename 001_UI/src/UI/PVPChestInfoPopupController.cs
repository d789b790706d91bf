/*
 * Shows a popup for one PVP chest slot: its name, league number, icon, a summary of possible
 * contents, and a button group and timer chosen by the chest's state. Init stores the slot config
 * and the action callback, starts a one-shot cost refresh, builds the content rows once, and then
 * calls Refresh. Refresh works out the rank and icon, and SetupChestState hides the last button
 * group and shows the one for the current state. Later slot updates arrive through the
 * "LATEST_PVP_CHEST_SLOTS" event, replace the config when they match this chest, and run Refresh
 * again. Init and each click record the chest state in _previousState, so a later refresh plays
 * the effect only when the state has moved into OPENING or READY since then.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using BELNEZA.Events;
using BELNEZA.Keystone.UI;
using BELNEZA.Client;
using BELNEZA.Client.Model;
using BELNEZA.Client.Gamedata;
using static BELNEZA.Client.Consumables;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
	public class PVPChestInfoPopupController : WindowController, IScrollViewDelegate
	{
		[SerializeField]
		private GameObject _StartUnlockGroup;

		[SerializeField]
		private GameObject _UnlockingGroup;

		[SerializeField]
		private GameObject _CantUnlockGroup;

		[SerializeField]
		private GameObject _ReadyGroup;

		[SerializeField]
		private GameObject _TimerGroup;

		[SerializeField]
		private GameObject _UnlockingMessageGroup;

		[SerializeField]
		private TextMeshProUGUI _ChestName;

		[SerializeField]
		private ButtonView _BuyButton;

		[SerializeField]
		private ButtonView _WatchButton;

		[SerializeField]
		private ScrollView _ContentsScrollView;

		[SerializeField]
		private TextMeshProUGUI _ChestRank;

		[SerializeField]
		private Image _ChestIcon;

		[SerializeField]
		private TextMeshProUGUI _TimerStateText;

		[SerializeField]
		private TimerWidgetController _Timer;

		[SerializeField]
		private TextMeshProUGUI _UnlockImmediateBtnText;

		[SerializeField]
		private TimerWidgetController _WatchVideoTimer;

		[SerializeField]
		private GameObject _WatchVideoGroup;

		[SerializeField]
		private GameObject _BackgroundFXGroup;

		[SerializeField]
		private GameObject _ForegroundFXGroup;

		[SerializeField]
		private FXUIController _FxController;

		/// <summary>
		/// The group SetupChestState showed last time. It is hidden first on the next call, so the
		/// previous state's buttons do not stay visible.
		/// </summary>
		private GameObject _currentButtonGroup;

		/// <summary>
		/// The recipe name up to its last underscore, set in Refresh. It names the icon sprite and
		/// is passed to the chest action callback.
		/// </summary>
		private string _chestRank = string.Empty;

		/// <summary>
		/// A single cached 60-second wait, used only by AutoRefresh.
		/// </summary>
		private WaitForSeconds _refreshRate = new WaitForSeconds(60);

		private PVPChestSlotController.Config _chestConfig;

		private Action<PVPChestSlotController.Config, string> _chestActionCallback;

		/// <summary>
		/// The state recorded at Init and at each click. SetupChestState compares the current state
		/// with it to decide whether to play the effect.
		/// </summary>
		private PVPChestSlotController.ChestState _previousState = PVPChestSlotController.ChestState.IDLE;

		/// <summary>
		/// The rows shown in the contents scroll view. GetDropTypeCount builds them and sorts them
		/// by Rarity, and the delegate methods below read them.
		/// </summary>
		private List<ChestAmountContentsCell.Config> _dropConfigs = new List<ChestAmountContentsCell.Config>();

		protected override void Awake()
		{
			base.Awake();

			// With this delegate set, the scroll view asks this controller for its cell count,
			// prefab path and cell contents.
			_ContentsScrollView.Delegate = this;

			// These two listeners are removed again in OnDisable.
			GameEventsManager.Instance.RegisterListener("LATEST_PVP_CHEST_SLOTS", new Action<object>(OnChestsRefreshed));
			GameEventsManager.Instance.RegisterListener("ON_PVP_CHEST_OPENING", new Action(Close));
		}

		/// <summary>
		/// Takes no parameters, so it can be wrapped in the plain Action that the chest-opening
		/// listener needs; it forwards to the window's Close.
		/// </summary>
		private void Close()
		{
			base.Close();
		}

		private void OnDisable()
		{
			GameEventsManager.Instance.UnregisterListener("LATEST_PVP_CHEST_SLOTS", new Action<object>(OnChestsRefreshed));
			GameEventsManager.Instance.UnregisterListener("ON_PVP_CHEST_OPENING", new Action(Close));
		}

		private void OnChestsRefreshed(object obj)
		{
			if (obj != null)
			{
				var newConfig = obj as PVPChestSlotController.Config;
				if (newConfig != null && newConfig.Product != null)
				{
					// Accepts an update for the same product when either the slot matches, or this
					// chest was last recorded as OPENING and the update says READY, whatever its
					// slot.
					if ((newConfig.Product.ID == _chestConfig.Product.ID && _previousState == PVPChestSlotController.ChestState.OPENING && newConfig.State == PVPChestSlotController.ChestState.READY) ||
						(newConfig.Product.ID == _chestConfig.Product.ID && newConfig.Slot == _chestConfig.Slot))
					{
						_chestConfig = newConfig;
						Refresh();
					}
				}
			}
		}

		/// <summary>
		/// Waits 60 seconds once and, if the chest is still OPENING, rewrites both cost labels with
		/// a freshly computed cost. It does not loop, so each Init gives one such update.
		/// </summary>
		private IEnumerator AutoRefresh()
		{
			yield return _refreshRate;
			if (_chestConfig != null && _chestConfig.State == PVPChestSlotController.ChestState.OPENING)
			{
				// Puts the sprite at index 2 of the "currency" TextMeshPro sprite asset in front
				// of the cost number.
				_BuyButton.BotText.text = string.Format("<sprite=\"currency\" index={0}>", 2) + GetScalingEmeraldCost();
				_UnlockImmediateBtnText.text = LocalizationManager.Instance.Localize("ID_17_1_BUTTON_OPENNOW") + string.Format("<sprite=\"currency\" index={0}>", 2) + GetScalingEmeraldCost();
			}
		}

		/// <summary>
		/// chestConfig must not be null, because its State is read straight away. The callback is
		/// stored before Refresh, so buttons shown by Refresh can already use it.
		/// </summary>
		public void Init(PVPChestSlotController.Config chestConfig, Action<PVPChestSlotController.Config, string> onOpenChest)
		{
			_chestConfig = chestConfig;
			_chestActionCallback = onOpenChest;
			_previousState = _chestConfig.State;

			StartCoroutine(AutoRefresh());

			// The contents list is built only here. Later slot updates change the state display
			// but not these rows.
			GetDropTypeCount();

			Refresh();
		}

		/// <summary>
		/// A missing config or product closes the popup rather than showing partial data.
		/// </summary>
		private void Refresh()
		{
			if (_chestConfig == null || _chestConfig.Product == null)
			{
				Close();
				return;
			}

			if (_ChestName != null)
			{
				_ChestName.text = _chestConfig.Product.GetCatalogData().GetLocalizedName();
			}
			
			string recipeName = _chestConfig.Product.RecipeName;
			// The recipe name must contain an underscore, otherwise LastIndexOf returns -1 and
			// Substring throws. For example, "a_b_5" gives rank "a_b", icon path
			// "UI/CommonIcons/PVP/a_b", and "5" for the league text.
			int lastIndex = recipeName.LastIndexOf('_');
			_chestRank = recipeName.Substring(0, lastIndex);
			string value = recipeName.Substring(lastIndex + 1);
			_ChestIcon.sprite = UIManager.LoadSprite("UI/CommonIcons/PVP/" + _chestRank, false, BELNEZA.AssetManager.AssetStorage.TEMPORARY);
			_ChestRank.text = string.Format(LocalizationManager.Instance.Localize("ID_17_LEAGUE"), value);

			SetupChestState();
		}

		/// <summary>
		/// SetActive that ignores unassigned references, so optional groups can be left empty in
		/// the inspector.
		/// </summary>
		private void ToggleObject(GameObject obj, bool toggle)
		{
			if (obj != null)
			{
				obj.SetActive(toggle);
			}
		}

		/// <summary>
		/// Resets the timer, message and effect groups and the last button group first, so each
		/// case only has to turn on what it needs.
		/// </summary>
		private void SetupChestState()
		{
			// Common actions
			ToggleObject(_currentButtonGroup, false);
			_currentButtonGroup = null;
			ToggleObject(_TimerGroup, false);
			ToggleObject(_UnlockingMessageGroup, false);
			ToggleObject(_BackgroundFXGroup, false);
			ToggleObject(_ForegroundFXGroup, false);

			switch (_chestConfig.State)
			{
				case PVPChestSlotController.ChestState.IDLE:
					_TimerStateText.text = LocalizationManager.Instance.Localize("ID_17_5_UNLOCKTIME");
					// For an idle chest, the timer label shows the product's TokenRefresh value
					// with "h" added, as the unlock time, and runs no countdown.
					_Timer.TimeLabel.text = (_chestConfig.Product.TokenRefresh + "h");
					_currentButtonGroup = _StartUnlockGroup;
					ToggleObject(_StartUnlockGroup, true);
					ToggleObject(_TimerGroup, true);
				break;
				case PVPChestSlotController.ChestState.LOCKED:
					ToggleObject(_CantUnlockGroup, true);
					_currentButtonGroup = _CantUnlockGroup;
					ToggleObject(_UnlockingMessageGroup, true);
					_UnlockImmediateBtnText.text = LocalizationManager.Instance.Localize("ID_17_1_BUTTON_OPENNOW") + string.Format("<sprite=\"currency\" index={0}>", 2) + GetScalingEmeraldCost();
				break;
				case PVPChestSlotController.ChestState.OPENING:
					ToggleObject(_TimerGroup, true);
					ToggleObject(_BackgroundFXGroup, true);

					// The countdown timer and the "time left" text are set only for a positive
					// Countdown. Otherwise the timer group shows whatever it held before.
					if(_chestConfig.Countdown > 0)
					{
						// Plays the effect only when the chest was not already OPENING at the last
						// Init or click, so repeated refreshes while opening stay quiet.
						if(_previousState != PVPChestSlotController.ChestState.OPENING)
						{
							_FxController.PlayEC();
						}
						_TimerStateText.text = LocalizationManager.Instance.Localize("ID_17_5_TIMELEFT");
						_Timer.Init(_chestConfig.Countdown, null, false);
					}

					// With Fyber enabled, the player gets the buy button and the watch-video
					// option. Otherwise the popup falls back to the cannot-unlock group with the
					// "open now" price, and the video group is hidden.
					if (FyberUtils.IsFyberEnabled())
					{
						ToggleObject(_UnlockingGroup, true);
						_currentButtonGroup = _UnlockingGroup;
						_WatchVideoGroup.SetActive(true);
						_BuyButton.BotText.text = string.Format("<sprite=\"currency\" index={0}>", 2) + GetScalingEmeraldCost();

						var token = FyberUtils.GetFyberPVPChestTimerToken();
						// While the ad token is on cooldown, the watch button is disabled and the
						// timer counts to the token's expiry. Its completion callback calls
						// Refresh, which runs this branch again and re-enables the button.
						if (FyberUtils.IsOnCooldown(token))
						{
							_WatchButton.ButtonBase.SetState(ButtonState.DISABLED);

							_WatchVideoTimer.Init(
								token.ExpiresAt,
								() =>
								{
									Refresh();
								},
								false
							);
						}
						else
						{
							_WatchButton.ButtonBase.SetState(ButtonState.IDLE);
							// When no cooldown is running, the timer label shows how many hours a
							// video removes instead of a countdown.
							_WatchVideoTimer.TimeLabel.text = "-" + FyberUtils.GetFyberPVPChestTimerDecreaseTime() + "h";
						}
					}
					else
					{
						ToggleObject(_CantUnlockGroup, true);
						_currentButtonGroup = _CantUnlockGroup;
						_UnlockImmediateBtnText.text = LocalizationManager.Instance.Localize("ID_17_1_BUTTON_OPENNOW") + string.Format("<sprite=\"currency\" index={0}>", 2) + GetScalingEmeraldCost();
						_WatchVideoGroup.SetActive(false);
					}
				break;
				case PVPChestSlotController.ChestState.READY:
					_currentButtonGroup = _ReadyGroup;
					ToggleObject(_ReadyGroup, true);
					if(_previousState != PVPChestSlotController.ChestState.READY)
					{
						_FxController.PlayEC();
					}
					ToggleObject(_BackgroundFXGroup, true);
					ToggleObject(_ForegroundFXGroup, true);
				break;
				// Any other state closes the popup and logs it.
				default:
					Close();
					Debug.LogError("Unhandled chest state: " + _chestConfig.State);
				break;
			}
		}

		/// <summary>
		/// All three button handlers call the same callback. The receiver tells the actions apart
		/// from the config's state and the rank.
		/// </summary>
		public void OnClickStartUnlock()
		{
			ChestActionCallback();
		}

		public void OnClickPayToUnlock()
		{
			ChestActionCallback();
		}

		public void OnClickOpen()
		{
			ChestActionCallback();
		}

		/// <summary>
		/// Does nothing when ads are off or on cooldown. On success it only broadcasts a slot
		/// refresh request and does not update the popup directly.
		/// </summary>
		public void OnClickWatch()
		{
			if (!FyberUtils.IsFyberEnabled() || FyberUtils.IsOnCooldown(FyberUtils.GetFyberPVPChestTimerToken()))
			{
				return;
			}

			_previousState = _chestConfig.State;

			WindowsManager.ShowThrobber("default_throbber", true);
			ProductsManager.Instance.RequestPVPChestAd((err, response) =>
			{
				WindowsManager.HideThrobber("default_throbber", true);
				if (err != null)
				{
					FyberUtils.ShowFyberTransactionError();
				}
				else
				{
					GameEventsManager.Instance.BroadcastMessage("REFRESH_PVP_CHEST_SLOTS");
				}
			});
		}

		/// <summary>
		/// The state is recorded before the callback runs, so the refresh that follows can see
		/// whether the state has changed.
		/// </summary>
		private void ChestActionCallback()
		{
			_previousState = _chestConfig.State;

			if (_chestActionCallback != null)
			{
				_chestActionCallback(_chestConfig, _chestRank);
			}
		}

		private int GetScalingEmeraldCost()
		{
			return PVPChestsDisplayController.GetScalingEmeraldCost(_chestConfig);
		}

		/// <summary>
		/// Sums card drops by rarity, merging abilities and companions, and collects currency
		/// quantities to show as min-max ranges; other consumable types are skipped. For example,
		/// essence 50, 20, 80 gives "20-80". An ability of rarity 2 x3 plus a companion of rarity 2
		/// x1 gives one row "x4".
		/// </summary>
		private void GetDropTypeCount()
		{
			if (_chestConfig == null || _chestConfig.Product == null || _chestConfig.Product.FeaturedItems == null)
			{
				return;
			}

			Dictionary<int, int> cardDropsHaveRarity = new Dictionary<int, int>();

			List<int> essenceDrops = new List<int>();
			List<int> emeraldDrops = new List<int>();

			_dropConfigs.Clear();

			var drops = _chestConfig.Product.FeaturedItems;
			for (int i = 0; i < drops.Count; i++) {

				var drop = drops[i];
				switch (drop.ConsumableType())
				{
					case Consumables.Types.Ability:
						{
							// The FindByPK result is used without a null check, so every featured
							// ability and companion ID must exist in gamedata.
							AbilityData abilityData = GamedataManager.Instance.Gamedata.Abilities.FindByPK(drop.GetID());
							if (cardDropsHaveRarity.ContainsKey(abilityData.Rarity))
							{
								cardDropsHaveRarity[abilityData.Rarity] += drop.GetQuantity();
							}
							else
							{
								cardDropsHaveRarity.Add(abilityData.Rarity, drop.GetQuantity());
							}
						}
						break;
					case Consumables.Types.Companion:
						{
							CompanionData companionData = GamedataManager.Instance.Gamedata.Companions.FindByPK(drop.GetID());
							if (cardDropsHaveRarity.ContainsKey(companionData.Rarity))
							{
								cardDropsHaveRarity[companionData.Rarity] += drop.GetQuantity();
							}
							else
							{
								cardDropsHaveRarity.Add(companionData.Rarity, drop.GetQuantity());
							}
						}
						break;
					case Consumables.Types.SoftCurrency:
						essenceDrops.Add(drop.GetQuantity());
						break;
					case Consumables.Types.HardCurrency:
						emeraldDrops.Add(drop.GetQuantity());
						break;
				}
			}

			if (essenceDrops.Count > 0)
			{
				essenceDrops.Sort();
				int minEssenceDrop = essenceDrops[0];
				int maxEssenceDrop = essenceDrops[essenceDrops.Count - 1];
				
				var essenceDropConfig = new ChestAmountContentsCell.Config()
				{
					ConsumableType = Consumables.Types.SoftCurrency,
					Rarity = -1,
					Title = LocalizationManager.Instance.Localize("ID_17_5_ESSENCEAMOUNT"),
					Amount = FormatCurrencyAmount(minEssenceDrop, maxEssenceDrop)
				};
				// Currency rows use Rarity -1, so the sort puts them ahead of card rows that have
				// a non-negative rarity.
				_dropConfigs.Add(essenceDropConfig);
			}

			if (emeraldDrops.Count > 0)
			{
				emeraldDrops.Sort();
				int minEmeraldDrop = emeraldDrops[0];
				int maxEmeraldDrop = emeraldDrops[emeraldDrops.Count - 1];

				var emeraldDropConfig = new ChestAmountContentsCell.Config()
				{
					ConsumableType = Consumables.Types.HardCurrency,
					Rarity = -1,
					Title = LocalizationManager.Instance.Localize("ID_17_5_EMERALD_AMOUNT"),
					Amount = FormatCurrencyAmount(minEmeraldDrop, maxEmeraldDrop)
				};
				_dropConfigs.Add(emeraldDropConfig);
			}

			string card_amount_text = LocalizationManager.Instance.Localize("ID_17_5_MIN_RARITY_CARD_AMOUNT");
			foreach(var key in cardDropsHaveRarity.Keys)
			{
				// Each card row is labeled as an ability row, including rows that contain
				// companion quantities.
				var raritydropConfig = new ChestAmountContentsCell.Config()
				{
					ConsumableType = Consumables.Types.Ability,
					Rarity = key,
					Title = string.Format(card_amount_text, AbilityUIHelper.GetLocalizedRarity(key, ICardType.ABILITY)),
					Amount = "x" + cardDropsHaveRarity[key]
				};
				_dropConfigs.Add(raritydropConfig);
			}

			_dropConfigs.Sort(
				delegate(ChestAmountContentsCell.Config x, ChestAmountContentsCell.Config y)
				{
					return x.Rarity.CompareTo(y.Rarity);
				}
			);

			// Marks the scroll view dirty so it reads CellCount and SetCell again for the new
			// rows.
			_ContentsScrollView.SetDirty();
		}

		/// <summary>
		/// Equal bounds give one number, for example 30. Different bounds give "min-max", for
		/// example "20-80".
		/// </summary>
		private string FormatCurrencyAmount(int minCurrency, int maxCurrency)
		{
			string amount = string.Empty;
			if (minCurrency == maxCurrency)
			{
				amount = minCurrency.ToString();
			}
			else
			{
				amount = minCurrency + "-" + maxCurrency;
			}

			return amount;
		}

		#region ScrollViewDelegates
		public int CellCount ()
		{
			return _dropConfigs.Count;
		}

		/// <summary>
		/// Every row uses the same prefab, whatever its index.
		/// </summary>
		public string GetCellPath(int index)
		{
			return "UI/17.0_DailyPvp/ChestAmountContents";
		}

		/// <summary>
		/// A cell without a ChestAmountContentsCell component is left as it is.
		/// </summary>
		public void SetCell(int index, ScrollViewCell cell)
		{
			ChestAmountContentsCell uiCell = cell.GetComponent<ChestAmountContentsCell>();
			if (uiCell != null)
			{
				uiCell.Init(_dropConfigs[index]);
			}
		}
		#endregion

		/// <summary>
		/// Serializable so the inspector can assign each button's controller and its top and bottom
		/// labels as one field.
		/// </summary>
		[Serializable]
		public class ButtonView
		{
			public ButtonBaseController ButtonBase;
			public TextMeshProUGUI TopText;
			public TextMeshProUGUI BotText;
		}
	}
}
