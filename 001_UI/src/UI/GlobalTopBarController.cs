/*
 * Keeps one shared top bar window and its companion HUD windows open, and draws the player's name,
 * team level, XP, PVE and PVP energy, currency counts and portrait onto it. The bar, side bar,
 * bottom bar and hub container live in static fields. OpenTopBar therefore reuses whatever is
 * already held, and only CloseTopBar clears them so a later open builds fresh windows.
 * Setup.useOldHub decides which companions open: the side and bottom bars, or the hub container.
 * While the bar is enabled, a USER_STATS_UPDATED event runs OnStatsUpdated and then
 * StatsUpdatedRoutine, which sets animation flags that Refresh reads and then clears.
 */
using UnityEngine;
using System;
using System.Collections;
using BELNEZA.Keystone.UI;
using UnityEngine.UI;
using BELNEZA.Client;
using BELNEZA.Client.Model;
using BELNEZA.Keystone;
using TMPro;

namespace UI {
	/// <summary>
	/// Besides stat display, instance handlers open the store, energy upsell, options and tooltip
	/// windows for the bar's buttons.
	/// </summary>
	public class GlobalTopBarController : WindowController {
		public Button BackButton;
		public TextMeshProUGUI PlayerNameLabel;
		public TextMeshProUGUI XPProgressionLabel;
		public TextMeshProUGUI TeamLevelLabel;
		public TextMeshProUGUI EnergyLabel;
		public TextMeshProUGUI PVPEnergyLabel;
		public TextMeshProUGUI PremiumLabel;
		public TextMeshProUGUI SoftCurrencyLabel;
		public TextMeshProUGUI PrismCurrencyLabel;
		public Image PlayerPortraitImage;
		public ProgressBarWidgetController PlayerXPBar;
		public Animation anim;
		public RectTransform StatsGroup;
		public ReplayKitGroupController ReplayKitGroup;
		
		
		/// <summary>
		/// Duration passed to every TMProExtension.Animate call in Refresh.
		/// </summary>
		private float _textAnimTime = 1;
		private Character _selectedCharacter;
		/// <summary>
		/// Static so the static open, close, toggle and FX methods can reach the live bar; null
		/// means no bar is open and OpenTopBar will create one.
		/// </summary>
		static private GlobalTopBarController _topBar = null;
		private static WorldHUDSideBarController _sideBar = null;
		private static WorldHUDBottomBarController _bottomBar = null;
		private static HubContainerController _hubContainer = null;
		private TimerWidgetController _timerWidget;
		private FXUIOriginController _fxOriginCenter;
		/// <summary>
		/// Static and shared. StatsUpdatedRoutine sets it while a flying FX is playing, Refresh and
		/// XPLevelUpdatedRoutine read it, and Refresh clears it at its end.
		/// </summary>
		private static bool _playingFlyFX;
		/// <summary>
		/// Only StatsUpdatedRoutine sets this, so only event-driven refreshes animate. Refreshes
		/// from OnEnable, the energy timer or hero selection write text directly.
		/// </summary>
		private bool _animateStats;
		/// <summary>
		/// True by default; OnStatsUpdated ignores stat events while ToggleUpdateUserStats has set
		/// it to false.
		/// </summary>
		private bool _updateUserStats = true;
		
		/// <summary>
		/// Returns null when there is no WindowsManager. The prefab is opened only when no bar is
		/// held, so a call with another prefab path still returns the existing bar. The bar is
		/// refreshed on every call, including reuse.
		/// </summary>
		public static GlobalTopBarController OpenTopBar(string prefab = "UI/0.0_Global/GlobalTopBar_v2") {
			if(WindowsManager.Instance == null)
				return null;

            if (_topBar == null) {
				var go = WindowsManager.Instance.OpenWindow(prefab, UILayer.OVERLAY);

				if (go != null) {
					_topBar = go.GetComponent<GlobalTopBarController> ();

					// Keeps the back button's event registration when its object is disabled;
					// EnableBackButton later changes this setting.
					BELNEZA.Events.BackButtonEventController backButton = _topBar.GetComponentInChildren<BELNEZA.Events.BackButtonEventController> ();
					backButton.SetUnregisterOnDisable(false);
				}
            }

            if (_topBar != null)
	            _topBar.Refresh();

			// Old hub: opens the side bar and footer if they are not held, then hides the footer's
			// hub and gacha buttons. New hub: opens the hub container and shows its hub buttons
			// only in MainMode.
			if (Setup.useOldHub) {
				if (_sideBar == null) {
					var sidebarGo = WindowsManager.Instance.OpenWindow("UI/0.0_Global/WorldHUDSidebar", UILayer.OVERLAY);

					if (sidebarGo != null)
						_sideBar = sidebarGo.GetComponent<WorldHUDSideBarController> ();
				}

				if (_bottomBar == null) {
					var bottomBarGO = WindowsManager.Instance.OpenWindow("UI/0.0_Global/WorldHUDFooter", UILayer.OVERLAY);

					if (bottomBarGO != null)
						_bottomBar = bottomBarGO.GetComponent<WorldHUDBottomBarController> ();
				}

				if (_bottomBar != null) {
					_bottomBar.ToggleHubButton (false);
					_bottomBar.ToggleGachaButton (false);
				}
			} else {
				if (_hubContainer == null) {
					var hubContainer = WindowsManager.Instance.OpenWindow("UI/0.0_Global/HUBContainer", UILayer.OVERLAY);

					if (hubContainer != null)
						_hubContainer = hubContainer.GetComponent<HubContainerController> ();
				}

				if (_hubContainer != null) {
					if (GameModeManager.Instance.CurrentModeType == GameModeManager.GameModeType.MainMode)
						_hubContainer.ToggleHubButtons (true);
					else
						_hubContainer.ToggleHubButtons (false);
				}
			}

            return _topBar;
        }

		/// <summary>
		/// Hides or shows the button's parent object, not the button itself. The search includes
		/// inactive children because the parent may just have been deactivated. The unregister flag
		/// gets !enable, so it is true when hiding and false when showing.
		/// </summary>
		public static void EnableBackButton (bool enable) {
			if (_topBar != null && _topBar.BackButton != null) {
				_topBar.BackButton.transform.parent.gameObject.SetActive (enable);
				BELNEZA.Events.BackButtonEventController backButton = _topBar.BackButton.GetComponentInChildren<BELNEZA.Events.BackButtonEventController> (true);
				backButton.SetUnregisterOnDisable(!enable);
			}
		}

        /// <summary>
        /// Closes Global TopBar related controllers
        /// </summary>
        public static void CloseTopBar() {
			// Each static is nulled after Close, so the next OpenTopBar creates new windows
			// instead of reusing closed ones.
			if (_topBar != null) {
				_topBar.Close ();
				_topBar = null;
			}

			if (_sideBar != null) {
				_sideBar.Close ();
				_sideBar = null;
			}

			if (_bottomBar != null) {
				_bottomBar.Close ();
				_bottomBar = null;
			}

			if (_hubContainer != null) {
				// The hub buttons are switched back on before the container closes.
				_hubContainer.ToggleHubButtons (true);
				_hubContainer.Close ();
				_hubContainer = null;
			}
        }
		
		/// <summary>
		/// Only deactivates the GameObjects and keeps the static references, so OpenTopBar will not
		/// reopen them. With includeHub false, the hub container is left as it is.
		/// </summary>
		public static void ToggleTopBar(bool on, bool includeHub = true) {
			if (_topBar != null)
				_topBar.gameObject.SetActive(on);

			if (_sideBar != null)
				_sideBar.gameObject.SetActive(on);

			if (_bottomBar != null)
				_bottomBar.gameObject.SetActive(on);

			if (_hubContainer != null && includeHub)
				_hubContainer.gameObject.SetActive (on);
		}

		/// <summary>
		/// The ReplayKit group is shown only when the replay system is available and no tutorial is
		/// running. This is decided once here, so a tutorial that ends later does not reveal it
		/// until a new bar is created.
		/// </summary>
		protected override void Awake () {
			base.Awake ();

			bool systemAvailable = ReplayManager.IsReplaySystemAvailable();
			if (ReplayKitGroup != null)
			{
				if(systemAvailable && !BELNEZA.FTE.FtueManager.Instance.InTutorial)
				{
					ReplayKitGroup.Toggle (true);
				}
				else
				{
					ReplayKitGroup.Toggle (false);
				}
			}
		}
		
		/// <summary>
		/// Does nothing when no bar is open. The FX origin is created on first use, cached on the
		/// bar instance, and destroyed in OnDestroy.
		/// </summary>
		public static void PlayFlyFX (FXFlyingType type) {
			if(_topBar != null) {
				if (_topBar._fxOriginCenter == null) {
					var absoluteCanvasPrefab = UIManager.LoadPrefab("UI/0.0_Global/FXOriginCenter");
					WindowsManager.Instance.AddToCanvas(absoluteCanvasPrefab, UILayer.OVERLAY);
					
					_topBar._fxOriginCenter = absoluteCanvasPrefab.GetComponent<FXUIOriginController>();
				}
	
				FXUIManager.Instance.PlayFlyingFX(type, _topBar._fxOriginCenter);
			}
		}


        /// <summary>
        /// Without a CharacterManager instance, only the flags at the end are cleared. Each label
        /// is checked before use, so a prefab may leave any of them unassigned.
        /// </summary>
        public override void Refresh ()	{
			base.Refresh ();

            if (CharacterManager.Instance != null) {
                if ((ClientManager.Instance.User != null) && (PlayerNameLabel != null))
	                PlayerNameLabel.text = ClientManager.Instance.User.Nickname;

	            if (ClientManager.Instance.UserStat != null) {
		            // The level cap comes from the game data constant grow_lvl_cap, falling back
		            // to 100. At exactly the cap, the bar is set full and the XP label shows a
		            // localized max-level string instead of numbers.
		            int maxLvl = GameplayUtility.ParseConstant("grow_lvl_cap", defaultValue: 100);
		            int team_lvl = ClientManager.Instance.UserStat.Level;
		            
		            if (team_lvl == maxLvl) {
			            if (XPProgressionLabel != null)
				            XPProgressionLabel.text = LocalizationManager.Instance.Localize("ID_TOPBAR_MAX_LEVEL");
			            if (TeamLevelLabel != null)
				            TeamLevelLabel.text = team_lvl.ToString();
			            if (PlayerXPBar != null)
				            PlayerXPBar.Set(1f);
		            }
		            else {
			            if (XPProgressionLabel != null) {
				            // Current XP over the XpReq of the next level's row. For example,
				            // level 4 with 120 XP, where level 5 requires 300, gives "120/300".
				            string xp_text = ClientManager.Instance.UserStat.XP + "/" + GamedataManager.Instance.Gamedata.PlayerExperience.FindByPK(ClientManager.Instance.UserStat.Level + 1).XpReq;
				            if (_animateStats)
					            TMProExtension.Animate(XPProgressionLabel, xp_text, _textAnimTime, _playingFlyFX);
				            else
					            XPProgressionLabel.text = xp_text;
			            }

			            if (TeamLevelLabel != null && PlayerXPBar != null) {
				            // The animated path writes this localized, formatted level text
				            // through XPLevelUpdatedRoutine, while the direct path writes the bare
				            // level number.
				            string level_text = string.Format(LocalizationManager.Instance.Localize("ID_GLOBAL_TEAM_LEVEL_NUM"), team_lvl);
				            float xpRatio = GamedataManager.Instance.Gamedata.PlayerExperience.CompletedLevelPercentage(ClientManager.Instance.UserStat.Level, ClientManager.Instance.UserStat.XP);
				            if (_animateStats)
					            StartCoroutine(XPLevelUpdatedRoutine(level_text, xpRatio));
				            else {
					            TeamLevelLabel.text = team_lvl.ToString();
					            PlayerXPBar.Set(xpRatio);
				            }
			            }
		            }

                    // The timer is armed only while the widget is active. Init gets the next
                    // point's time added to the current UTC time (for example, 90 and 1000 give
                    // 1090) and Refresh as callback, so each energy point re-runs Refresh and
                    // re-arms the timer. No timer is armed when next is 0 or less.
                    if (_timerWidget != null && _timerWidget.gameObject.activeInHierarchy) {
	                    double next = ClientManager.Instance.UserStat.PVE.GetTimeForNextEnergyPoint();
						if (next > 0) {
							_timerWidget.Init (next + ClientManager.Instance.GetUTCTime (), Refresh);
						}
                    }
                    if (EnergyLabel != null) {
	                    string energy_text = ClientManager.Instance.UserStat.PVE.EnergyLeft() + "/" + ClientManager.Instance.UserStat.PVE.MaxEnergy();
						if (_animateStats)
							TMProExtension.Animate(EnergyLabel, energy_text, _textAnimTime, _playingFlyFX);
						else
							EnergyLabel.text = energy_text;
					}

					if (PremiumLabel != null) {
						string premium_text = ClientManager.Instance.UserStat.TotalPremiumCurrency.ToString();
						if (_animateStats)
							TMProExtension.Animate (PremiumLabel, premium_text, _textAnimTime, _playingFlyFX);
						else
							PremiumLabel.text = premium_text;
					}
					
					if(SoftCurrencyLabel != null) {
						var currency_text = ClientManager.Instance.UserStat.SoftCurrency.ToString();
						if (_animateStats)
							TMProExtension.Animate (SoftCurrencyLabel, currency_text, _textAnimTime, _playingFlyFX);
						else
							SoftCurrencyLabel.text = currency_text;
					}

					if (PrismCurrencyLabel) {
						var prism_text = ClientManager.Instance.UserStat.PrismCurrency.ToString();
						if (_animateStats)
							TMProExtension.Animate (PrismCurrencyLabel, prism_text, _textAnimTime, _playingFlyFX);
						else
							PrismCurrencyLabel.text = prism_text;
					}

					if(PVPEnergyLabel) {
						string energy_text = ClientManager.Instance.UserStat.PVP.EnergyLeft() + "/" + ClientManager.Instance.UserStat.PVP.MaxEnergy();
						if (_animateStats)
							TMProExtension.Animate (PVPEnergyLabel, energy_text, _textAnimTime, _playingFlyFX);
						else
							PVPEnergyLabel.text = energy_text;
					}
                }
								
                // The portrait is reloaded only when the selection changed or none was cached. If
                // nothing is selected, the cache stays null and the sprite is left untouched.
                if ((_selectedCharacter == null) || (_selectedCharacter != CharacterManager.Instance.SelectedCharacter)) {
                    _selectedCharacter = CharacterManager.Instance.SelectedCharacter;
	                if (PlayerPortraitImage != null && _selectedCharacter != null) {
		                string icon = _selectedCharacter.GetCharacterData().GetIcon();
		                PlayerPortraitImage.sprite = UIManager.LoadSprite(icon);
	                }
                }
            }

			// Cleared at the end so the animated state applies to this one refresh only.
			_animateStats = false;
			_playingFlyFX = false;
        }
		
		private IEnumerator XPLevelUpdatedRoutine(string level, float xpRatio) {
			// _playingFlyFX is still set here because a coroutine runs up to its first yield
			// inside StartCoroutine, before Refresh clears the flag.
			if (_playingFlyFX) yield return new WaitForSeconds(1.0f);

			// Animate level number if it updated with a sawtooth growing bar
			if(!TeamLevelLabel.text.Equals(level)) {
				TeamLevelLabel.text = level;
				PlayerXPBar.Set(0);
				PlayerXPBar.Grow(xpRatio);
			}
            
            // If it's the same update just the bar
			else {
				PlayerXPBar.Grow(xpRatio);
            }
		}

		public void ToggleUpdateUserStats(bool update) {
			_updateUserStats = update;
		}
		
		/// <summary>
		/// Listener for USER_STATS_UPDATED, registered in OnEnable. While updates are turned off,
		/// the event is dropped rather than queued.
		/// </summary>
		public void OnStatsUpdated() {
			if(!_updateUserStats)
				return;

			StartCoroutine(StatsUpdatedRoutine());
		}

		private IEnumerator StatsUpdatedRoutine() {
			// Yields one frame, so the FX check and the animated refresh run on the frame after
			// the event.
			yield return null;
			_animateStats = true;
			if(FXUIManager.Instance.IsFlyingFXPlaying()) {
				_playingFlyFX = true;
			}
			Refresh();
		}

		/// <summary>
		/// The timer component is added to this object once, before the first Refresh, so that
		/// Refresh can arm the energy timer. OnDisable stops its coroutines, and the Refresh on the
		/// next enable re-arms it.
		/// </summary>
		void OnEnable () {
			BELNEZA.Events.GameEventsManager.Instance.RegisterListener("USER_STATS_UPDATED", OnStatsUpdated);
			if(_timerWidget == null) {
				_timerWidget = gameObject.AddComponent<TimerWidgetController>();
			}
			Refresh();
		}
		void OnDisable () {
			BELNEZA.Events.GameEventsManager.Instance.UnregisterListener("USER_STATS_UPDATED", OnStatsUpdated);
			if(_timerWidget != null) {
				_timerWidget.StopAllCoroutines();
			}
		}

		public void OnBackButton() {
		}

		public void OnClickReplayKit() {
			ReplayManager.StartCaptureIntent();
		}
		/// <summary>
		/// These act on the static footer or hub container, so they do nothing in the hub mode
		/// whose windows were not opened.
		/// </summary>
		public void ToggleHubButton(bool on) {
			if (_bottomBar != null)
				_bottomBar.ToggleHubButton (on);
		}

		public void ToggleGachaButton(bool on) {
			if (_bottomBar != null)
				_bottomBar.ToggleGachaButton (on);
		}

		public void ToggleChapterButtons(bool on) {
			if (_hubContainer != null)
				_hubContainer.ToggleChapterMapButtons (on);
		}
		
		public void OnSelectCharacter() {
			WindowsManager.Instance.OpenWindow("UI/18.0_Options/18.1_Options");
		}

		/// <summary>
		/// Refresh sees the changed selection and reloads the portrait.
		/// </summary>
		public void OnHeroSelected(string id) {
			CharacterManager.Instance.SelectCharacterById(id);
			Refresh();
		}
		
		/// <summary>
		/// Outside MainMode, switches to MainMode with a config that loads the store filtered to
		/// Vault and closes popups in the callback. Inside MainMode, it closes popups and opens the
		/// store directly. OnClickPlusEssences follows the same pattern with the Essence filter.
		/// </summary>
		public void OnClickPlusGems() {
			if (GameModeManager.Instance.CurrentModeType != GameModeManager.GameModeType.MainMode) {
				var mainModeParams = new MainMode.Config 
				{ 
					WindowToLoad = "UI/9.0_Store/9.2_Store",
					StoreFilter = StoreController.StoreFilter.Vault
				};
				GameModeManager.Instance.SetMode(GameModeManager.GameModeType.MainMode, mainModeParams, () => 
				{
					WindowsManager.Instance.CloseAllWindows (UILayer.POPUP);
				}, false);
			}
			else {
				WindowsManager.Instance.CloseAllWindows(UILayer.POPUP);
				var storeController = WindowsManager.Instance.OpenWindow("UI/9.0_Store/9.2_Store").GetComponent<StoreController>();
				storeController.Init(StoreController.StoreFilter.Vault);
			}
		}

		public void OnClickPlusEssences() {
			if (GameModeManager.Instance.CurrentModeType != GameModeManager.GameModeType.MainMode) {
				var mainModeParams = new MainMode.Config 
				{ 
					WindowToLoad = "UI/9.0_Store/9.2_Store",
					StoreFilter = StoreController.StoreFilter.Essence
				};
				GameModeManager.Instance.SetMode(GameModeManager.GameModeType.MainMode, mainModeParams, () => 
				{
					WindowsManager.Instance.CloseAllWindows (UILayer.POPUP);
				}, false);
			}
			else {
				WindowsManager.Instance.CloseAllWindows(UILayer.POPUP);
				var storeController = WindowsManager.Instance.OpenWindow("UI/9.0_Store/9.2_Store").GetComponent<StoreController>();
				storeController.Init(StoreController.StoreFilter.Essence);
			}
		}

		public void OnClickPlusEnergy() {
			// At or above max PVE energy, an alert is shown instead of the upsell popup.
			if (ClientManager.Instance.UserStat.PVE.EnergyLeft() >= ClientManager.Instance.UserStat.PVE.MaxEnergy()) {
				Alert.Config config = new Alert.Config {
					Title = LocalizationManager.Instance.Localize("ID_9_5_3_UPSELL_MAX_ENERGY_HEADER"),
					Message = LocalizationManager.Instance.Localize("ID_9_5_3_UPSELL_MAX_ENERGY_TEXT"),
					UILayer = UILayer.POPUP
				};
				Alert.Show(config);
			} else {
				EnergyUpsellPopupController energyUpsell = WindowsManager.Instance.OpenWindow("UI/9.0_Store/9.5.3.5_EnergyUpsell").GetComponent<EnergyUpsellPopupController>();
				energyUpsell.Init();
			}
		}
		
		public void OnTapEnergy() {
			TooltipItemConfig itemConfig = new TooltipItemConfig();
			itemConfig.TimerID = "energy";				
			TooltipManager.Instance.ShowTooltip("UI/Tooltips/GlobalTopBar_Tooltip_Energy", itemConfig);
		}

		public void OnTapEmeralds() {
			TooltipManager.Instance.ShowTooltip("UI/Tooltips/GlobalTopBar_Tooltip_Emeralds", null);
		}

		public void OnTapEssences() {
			TooltipManager.Instance.ShowTooltip("UI/Tooltips/GlobalTopBar_Tooltip_Essence", null);
		}

		/// <summary>
		/// The FX origin was added to the canvas by PlayFlyFX, so it is destroyed here along with
		/// the bar.
		/// </summary>
		private void OnDestroy() {
			if (_fxOriginCenter != null)
				Destroy(_fxOriginCenter.gameObject);
		}
	}
}
