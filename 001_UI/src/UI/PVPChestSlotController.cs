/*
 * Drives one PVP reward chest slot. Init stores a config and an open-chest callback, plays the
 * state animation for that config's state, and fills the icon and description from the product's
 * recipe name. A click shows an alert when the slot is empty, calls the stored callback when the
 * chest is ready, and otherwise opens a popup that receives the same config and callback. While a
 * chest is opening with a positive countdown, the timer's completion writes a READY record for
 * this slot to the chest prefs and broadcasts a refresh event so listeners can rebuild the slots.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using BELNEZA.Client.Model;
using static BELNEZA.AssetManager;
using BELNEZA.Events;
using BELNEZA.Keystone.UI;
using UI;
using TMPro;


namespace UI
{
	public class PVPChestSlotController : MonoBehaviour 
	{
		private const string CHEST_IN_ANIM = "PVPRewardChestIn";
		private const string CHEST_EMPTY = "PVPRewardChestEmpty";
		private const string CHEST_IDLE = "PVPRewardChestIdle";
		private const string CHEST_LOCKED = "PVPRewardChestLocked";
		private const string CHEST_OPENING = "PVPRewardChestOpening";
		private const string CHEST_READY = "PVPRewardChestReady";

		public enum ChestState { EMPTY, IDLE, OPENING, LOCKED, READY }

		public class Config
		{
			public ChestState State;
			public int Countdown;
			public Product Product;
			public int Slot;			
		}

		public Animation SlotAnimation;
		public Animation StateAnimation;
		public Image ChestIcon;
		public TextMeshProUGUI ChestDesc;
		public TextMeshProUGUI LockedText;
		public TimerWidgetController TimerWidget;
		public TextMeshProUGUI TapToUnlockTime;
		public FXUIController FXController;

		/// <summary>
		/// Reports EMPTY until Init has supplied a config, so callers can treat an uninitialised
		/// slot as empty.
		/// </summary>
		public ChestState State
		{
			get
			{
				if(_config != null)
				{
					return _config.State;
				}
				return ChestState.EMPTY;
			}
		}

		private Config _config;
		private string _chestRank;
		private Action<Config, string> _onOpenChest;
		private RewardChestBase _currentChest;

		public void Init(Config config, Action<Config, string> onOpenChest)
		{
			// The broadcast runs before the config is stored, so listeners receive every config
			// passed in, including placeholder EMPTY configs.
			GameEventsManager.Instance.BroadcastMessage("LATEST_PVP_CHEST_SLOTS", config);

			_config = config;
			_onOpenChest = onOpenChest;

			switch(_config.State)
			{
			case ChestState.EMPTY:
				StateAnimation.Play(CHEST_EMPTY);
				break;
			case ChestState.IDLE:
				StateAnimation.Play(CHEST_IDLE);
				// IDLE and LOCKED read Product.TokenRefresh, so configs in these states need a
				// non-null Product; the value is shown as hours with an "h" suffix.
				TapToUnlockTime.text = _config.Product.TokenRefresh + "h";
				SlotAnimation.Play(CHEST_IN_ANIM);
				break;
			case ChestState.LOCKED:
				StateAnimation.Play(CHEST_LOCKED);
				LockedText.text = _config.Product.TokenRefresh + "h";
				break;
			case ChestState.OPENING:
				StateAnimation.Play(CHEST_OPENING);
				// A countdown of zero or less starts no timer, and the slot just keeps the opening
				// animation.
				if(_config.Countdown > 0)
				{
					TimerWidget.Init(_config.Countdown, ()=>
					{
						// The lambda reads _config when the timer fires, not when Init ran, so a
						// later Init on this slot decides which product and slot get marked READY.
						if(_config != null && _config.Product != null)
						{
							FXController.PlayEC();

							var chestSlotUpdated = new PVPChestPrefsHelper.Config();
							chestSlotUpdated.ChestId = _config.Product.ID;
							chestSlotUpdated.State = PVPChestSlotController.ChestState.READY;
							chestSlotUpdated.Slot = _config.Slot;

							PVPChestPrefsHelper.StoreChestSlotPrefs(_config.Slot, chestSlotUpdated);

							GameEventsManager.Instance.BroadcastMessage("REFRESH_PVP_CHEST_SLOTS");
						}
					}, false);
				}
				break;
			case ChestState.READY:
				StateAnimation.Play(CHEST_READY);
				break;
			default:
				Debug.LogError("Unhandled chest state: " + _config.State);
				break;
			}

			//Init metadata
			if(config.Product != null)
			{
				string chestId = config.Product.RecipeName;
				// The recipe name is split at its last underscore into a rank and a level. For
				// example, "gold_3" gives rank "gold" and level "3", so the name is expected to
				// contain an underscore.
				int lastIndexOfUnderscore = chestId.LastIndexOf('_');
				// _chestRank is only reassigned when Product is non-null; otherwise it keeps the
				// value from an earlier Init and is still passed to the callback.
				_chestRank = chestId.Substring(0, lastIndexOfUnderscore);

				string chestLevel = chestId.Substring(lastIndexOfUnderscore + 1);
				// The rank picks the icon sprite path, and the level is inserted into the
				// localized league text.
				ChestIcon.sprite = UIManager.LoadSprite("UI/CommonIcons/PVP/" + _chestRank, false, AssetStorage.TEMPORARY);
				ChestDesc.text = string.Format(LocalizationManager.Instance.Localize("ID_17_LEAGUE"), chestLevel);
			}
		}

		void OpenPopup()
		{
			GameObject chestWindow = WindowsManager.Instance.OpenWindow("UI/17.0_DailyPvp/17.5_ChestUnlock", UILayer.POPUP);
			PVPChestInfoPopupController chestInfoController = chestWindow.GetComponent<PVPChestInfoPopupController>();
			chestInfoController.Init(_config, _onOpenChest);
		}

		public void OnClickChest()
		{
			// A null config means Init never ran, and the slot shows the same empty-slot alert as
			// the EMPTY state.
			if(_config == null)
			{
				//Do nothing empty
				var config = new Alert.Config
				{
					Title = LocalizationManager.Instance.Localize("ID_17_1_PVP_CHEST_EMPTYSLOT_TITLE"),
					Message = LocalizationManager.Instance.Localize("ID_17_1_PVP_CHEST_EMPTYSLOT_TEXT"),
					UILayer = UILayer.POPUP
				};
				Alert.Show(config);
				return;
			}

			switch(_config.State)
			{
			case ChestState.EMPTY:
				//Do nothing empty
				var config = new Alert.Config
				{
					Title = LocalizationManager.Instance.Localize("ID_17_1_PVP_CHEST_EMPTYSLOT_TITLE"),
					Message = LocalizationManager.Instance.Localize("ID_17_1_PVP_CHEST_EMPTYSLOT_TEXT"),
					UILayer = UILayer.POPUP
				};
				Alert.Show(config);
				break;
			case ChestState.READY:
				// A READY chest skips the popup and hands the config and rank straight to the
				// callback.
				if(_onOpenChest != null)
				{
					_onOpenChest(_config, _chestRank);
				}
				break;
			default:
				// IDLE, LOCKED and OPENING go through the popup, which gets the callback and acts
				// on it later.
				OpenPopup();
				break;
			}
		}
	}
}
