/*
 * Runs the battle heads-up display for one player, and for an enemy side when an enemy HUD is
 * assigned. Init builds the ability card buttons, a preview card for the player's next ability,
 * mana pips and ground target reticles. After that, battle events arrive through the public On...
 * methods. Many of them only call MarkDirty, and Update then does one refresh of health, button
 * state and property icons per frame. Ability buttons are kept in _abilityButtons, keyed by the
 * AbilityController they show, and swapping a card rebinds the same button object once its fade
 * has run. Callouts from the player and the opponent go into separate queues, each drained by its
 * own coroutine that a running flag keeps from being started twice.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Src.Analytics;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using BELNEZA;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using BELNEZA.FTE;
using BELNEZA.Keystone.UI;
using static BELNEZA.AssetManager;

namespace UI
{
	/// <summary>
	/// As a MonoBehaviour it gets Update every frame while active, and it hosts the MoveGlowsUp and
	/// callout coroutines, which Unity stops when CleanUp destroys this object.
	/// </summary>
	public class BattleHudController : MonoBehaviour
	{
		//
		//	Delegates
		//
		public delegate void AbilitySelectionHandler(string id);
		public delegate void HUDEventHandler();

		//
		//	Events
		//
		public event AbilitySelectionHandler OnAbilitySelected;

		//
		//	Editor fields
		//
		public GameObject	FastForwardGroup;	// Parent - FTUE

		/// <summary>
		/// ToggleDisplay plays the HUDTransitionIn and HUDTransitionOut clips on this Animation, so
		/// both clips must exist on it.
		/// </summary>
		[Header("Animation")]
		[SerializeField]
		public Animation	HudAnimator;

		[Header("References")]
		[SerializeField]
		public RibbonBarController			RibbonBar;
		[SerializeField]
		public GameObject					WaveBannerContainer;
		[SerializeField]
		public TextMeshProUGUI				WaveCount;
		[SerializeField]
		public Transform					InnateContainer;
		[SerializeField]
		public Transform					CardTray;
		[SerializeField]
		public Transform					NextContainer;
		[SerializeField]
		public TextMeshProUGUI				ManaCount;
		[SerializeField]
		public Animator						ManaCountAnimator;
		[SerializeField]
		public Transform					ManaPipsContainer;
		[SerializeField]
		public ButtonBaseController			SettingsButton;
		[SerializeField]
		public ButtonBaseController			PVPSettingsButton;
		[SerializeField]
		public ButtonBaseController			AffinityButton;
		[SerializeField]
		public GameObject					AffinityWheelContainer;
		[SerializeField]
		public TextMeshProUGUI				FastForwardButtonText;
		[SerializeField]
		public TextMeshProUGUI              AutoPlayButtonText;
		[SerializeField]
		public GameObject					HazardGroup;

		//
		//	Local fields
		//
		private Dictionary<AbilityController, AbilityButtonBattleController>	_abilityButtons = new Dictionary<AbilityController, AbilityButtonBattleController>();
		/// <summary>
		/// Counts how many times each ability data ID is currently queued. Two queues of one
		/// ability give 2, one dequeue leaves 1, and a second dequeue removes the key.
		/// </summary>
		private Dictionary<string, int>										_queuedAbilities = new Dictionary<string, int>();
		private List<Animation>												_specialPipAnimators = new List<Animation>();
		/// <summary>
		/// Filled with one Animation per pip by the loop in Init, in child order. UpdateManaPips
		/// lights pip i when i + 1 is at most the player's current mana.
		/// </summary>
		private List<Animation>												_manaPipAnimators = new List<Animation>();
		/// <summary>
		/// Created the first time OnActorTurnReady needs it and destroyed in CleanUp.
		/// </summary>
		private TurnIndicationController									_turnIndicator;
		private ActorController												_player;
		private int															_textCalloutCount;
		/// <summary>
		/// Player-side callouts waiting to be shown, drained in order by ShowCallouts.
		/// </summary>
		private Queue<CalloutController.CalloutInfo>						_calloutInfos = new Queue<CalloutController.CalloutInfo>();
		/// <summary>
		/// Opponent-side callouts, drained by ShowOpponentCallouts so both sides can show at the
		/// same time.
		/// </summary>
		private Queue<CalloutController.CalloutInfo>						_calloutInfosOpponent = new Queue<CalloutController.CalloutInfo>();
		/// <summary>
		/// Both reticles are parented under their actor, so they follow the actor without being
		/// moved here.
		/// </summary>
		private GameObject													_targetReticle;
		private GameObject													_enemyPlayerReticle;
		private float														_reticleOffset;
		/// <summary>
		/// The preview card for the player's next ability. It is kept out of _abilityButtons, so
		/// every loop over that dictionary skips it and each method updates it separately.
		/// </summary>
		private AbilityButtonBattleController								_nextAbilityButton;
		/// <summary>
		/// Remembers the last actor given to UpatePowerToTarget, so repeated calls with the same
		/// actor do nothing.
		/// </summary>
		private ActorController												_target;
		/// <summary>
		/// Tested with both == null and Equals(null): the interface reference stays non-null after
		/// the popup's Unity object is destroyed, but Unity's Equals override reports a destroyed
		/// object as null.
		/// </summary>
		private IBattleInfoPopup											_infoPopup;

		/// <summary>
		/// Index into BattleManager.BattleTimeScales. Index 0 is the only value that leaves the
		/// time scale lock off.
		/// </summary>
		private int		_fastForwardIndex;
		/// <summary>
		/// Set for the whole time a drainer coroutine runs, so new callouts only start a drainer
		/// when none is active.
		/// </summary>
		private bool 	_showRoutineRunning;
		private bool 	_showOpponentRoutineRunning;
		/// <summary>
		/// Set by MarkDirty and cleared by Update, so several events in one frame cost only one
		/// refresh.
		/// </summary>
		private bool	_dirty;

		private ActorController[] _companions = new ActorController[2];

		/// <summary>
		/// Written only by ToggleDisplay. QuitBattle and ShowQuitBattleDialogue do nothing while it
		/// is false.
		/// </summary>
		public bool HudVisible { get; private set; }

		public PlayerBattleHudController PlayerBattleHudController;
		/// <summary>
		/// May be unset; every use in this class checks it for null before calling it.
		/// </summary>
		public PlayerBattleHudController EnemyPlayerBattleHudController;

        public EmoteSelectController EmoteSelectController;
        public EmoteDisplayController PlayerEmoteController;
        public EmoteDisplayController EnemyEmoteController;

		/// <summary>
		/// The order matters here. The side HUDs are set up first, then button visibility by fight
		/// type, then the card tray. ToggleAbilityButtons must follow SetUpCardTray, because it
		/// only reaches buttons that already exist.
		/// </summary>
		public void Init(ActorController player, ActorController enemy = null, PVPMode.PVPInfo pvpInfo = null)
		{


            _player = player;
			PlayerBattleHudController.Init(_player, true, ClientManager.Instance.User != null ? ClientManager.Instance.User.Nickname : string.Empty);
			if (EnemyPlayerBattleHudController != null)
			{
				// In PVP the enemy HUD shows the opponent's nickname from pvpInfo. Otherwise enemy
				// must be non-null, because its localized character name is read.
				string enemyName = string.Empty;
				if(pvpInfo != null)
					enemyName = pvpInfo.OldOpponentInfo.Nickname;
				else
					enemyName = enemy.CharacterBase.GetCharacterData().GetLocalizedName();

				EnemyPlayerBattleHudController.Init( enemy, false, enemyName);
			}

			// When either singleton is missing, the fast forward group and the settings buttons
			// keep whatever state the prefab gave them.
			if (FtueManager.Instance != null && BattleManager.Instance != null)
			{
				// FTUE: Hide fast forward button
				if (FastForwardGroup)
				{
					// Fast forward is shown only outside the tutorial and only in normal fights.
					FastForwardGroup.SetActive(!FtueManager.Instance.InTutorial &&
					                           BattleManager.Instance.GetFightType() == BattleManager.FightType.TYPE_NORMAL);
				}

				// A normal fight shows the standard settings button, the affinity wheel and the
				// wave banner. Other fight types swap in the PVP settings button, hide the banner
				// and leave the affinity wheel as it is.
				if (BattleManager.Instance.GetFightType() == BattleManager.FightType.TYPE_NORMAL)
				{
					PVPSettingsButton.gameObject.SetActive(false);
					SettingsButton.gameObject.SetActive(true);
					AffinityWheelContainer.SetActive(true);
					WaveBannerContainer.SetActive(true);
				}
				else
				{
					SettingsButton.gameObject.SetActive(false);
					PVPSettingsButton.gameObject.SetActive(true);
					WaveBannerContainer.SetActive(false);
				}
			}

			// Set up Fast Forward and AutoPlay text
			UpdateAutoFightText();
			UpdateFastForwardText();

			// Builds every ability button and the next-card preview, and fills _abilityButtons.
			SetUpCardTray();
			ToggleAbilityButtons(false);

			// Init mana pip animators
			UpdateManaPips();

			// init target reticle
			if (_targetReticle == null)
			{
				// The player reticle is made only when none exists yet. A later Init call keeps
				// the first reticle under the actor it was first parented to.
				_targetReticle = UIManager.LoadPrefab("UI/Hud/PlayerTargetUI3D", true, true, AssetStorage.TEMPORARY);
				_targetReticle.transform.SetParent(player.transform, false);
				_targetReticle.transform.localPosition = new Vector3(0, _reticleOffset, 0);
				ToggleGroundReticle(false);
			}

			// init target reticle
			if (enemy != null)
			{
				_enemyPlayerReticle = UIManager.LoadPrefab("UI/Hud/TargetUI3D", true, true, AssetStorage.TEMPORARY);
				_enemyPlayerReticle.transform.SetParent(enemy.transform, false);
				_enemyPlayerReticle.transform.localPosition = new Vector3(0, _reticleOffset, 0);
				ToggleEnemyGroundReticle(false);
			}

			// init mana pips
			for (int i = 0; i < 10; ++i)
			{
				GameObject to = UIManager.LoadPrefab("UI/Hud/ManaPip", true, true, AssetStorage.TEMPORARY);
				to.transform.SetParent(ManaPipsContainer, false);
				_manaPipAnimators.Add(to.GetComponent<Animation>());
			}




			// Runs after the fight-type block, so when popups are off it hides all three buttons
			// whatever the fight type.
			if ( !FtueManager.Instance.ShowPopups )
			{
				SettingsButton.gameObject.SetActive(false);
				PVPSettingsButton.gameObject.SetActive(false);
				AffinityButton.gameObject.SetActive(false);
			}

			if (EmoteSelectController != null)
			{
				// The player's chosen emote plays on the player's own emote display, tagged with
				// the player's character ID.
				EmoteSelectController.RegisterSelectListener((PvPEmotesData data ) =>
				{
					if(PlayerEmoteController != null)
					{
						PlayerEmoteController.PlayEmote(data,_player.CharacterBase.ID);
					}
				});
			}
			
		}

		/// <summary>
		/// Shows only the first hazard. This method turns the group on but never turns it off, so
		/// once shown it stays visible.
		/// </summary>
		public void UpdateHazardDisplay()
		{
			var hazardCalloutController = HazardGroup.GetComponent<HazardCalloutController>();
			if(hazardCalloutController != null && HazardManager.GetFirstHazard() != null)
			{
				hazardCalloutController.SetHazardInfo(HazardManager.GetFirstHazard());
				HazardGroup.SetActive(true);
			}
		}

		/// <summary>
		/// Nothing is refreshed unless MarkDirty was called since the last refresh.
		/// </summary>
		public void Update()
		{
			if (!_dirty) return;

			UpdateHealth();
			UpdateAbilityButtons();
			UpdatePropertyIcons();

			_dirty = false;
		}

		/// <summary>
		/// Returns early when the actor has not changed. Otherwise every tray button and the next
		/// card redraw their power text.
		/// </summary>
		public void UpatePowerToTarget(ActorController a)
		{
			if (a == _target)
			{
				return;	// no change
			}
			_target = a;

			// update power text
			foreach (AbilityButtonBattleController buttonController in _abilityButtons.Values)
			{
				if (buttonController == null) continue;
				buttonController.UpdatePowerText(null);
			}
			if (_nextAbilityButton != null)
			{
				_nextAbilityButton.UpdatePowerText(null);
			}
		}

		/// <summary>
		/// Forwards to the player HUD and, when present, the enemy HUD, so both sides stay in step.
		/// UpdatePropertyIcons below works the same way.
		/// </summary>
		public void UpdateSpecialPips()
		{
			this.PlayerBattleHudController.UpdateSpecialPips();
			if(EnemyPlayerBattleHudController != null)
			{
				EnemyPlayerBattleHudController.UpdateSpecialPips();
			}
		}

		public void UpdatePropertyIcons()
		{
			this.PlayerBattleHudController.UpdatePropertyIcons();
			if(EnemyPlayerBattleHudController != null)
			{
				EnemyPlayerBattleHudController.UpdatePropertyIcons();
			}
		}

		/// <summary>
		/// Looks for a button whose ability has this AbilityBase Id, scanning every key including
		/// innate buttons. During a swap fade the old ability is still a key until the fade
		/// callback runs.
		/// </summary>
		public bool IsAbilitySelectable(string id)
		{
			foreach (AbilityController aCon in _abilityButtons.Keys)
			{
				if (aCon == null || aCon.AbilityBase.Id != id) continue;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns early when the reticle already has the wanted state. This makes the per-refresh
		/// calls from UpdateHealth cheap. ToggleEnemyGroundReticle below follows the same rule.
		/// </summary>
		public void ToggleGroundReticle(bool on)
		{
			if (_targetReticle == null || (on == _targetReticle.activeSelf)) return;

			_targetReticle.SetActive(on);
		}

		public void ToggleEnemyGroundReticle(bool on)
		{
			if (_enemyPlayerReticle == null || (on == _enemyPlayerReticle.activeSelf)) return;

			_enemyPlayerReticle.SetActive(on);
		}

		public void ClearRibbonBar()
		{
			if (RibbonBar == null)
			{
			  return;
			}


		}

		public void SetUpRibbonBar()
		{
			RibbonBar.Init();
		}

		public void RegisterHandlers(IBattleHUDInputListener l)
		{
			OnAbilitySelected += l.OnAbilitySelected;
		}

		public void UnregisterHandlers(IBattleHUDInputListener l)
		{
			OnAbilitySelected -= l.OnAbilitySelected;
		}

		/// <summary>
		/// Stop comes before Play, so a transition that is still running is cut off instead of
		/// blending. The buttons' components are enabled or disabled while their GameObjects stay
		/// active.
		/// </summary>
		public void ToggleDisplay(bool on)
		{
			HudAnimator.Stop();
			if (on) HudAnimator.Play("HUDTransitionIn");
			else HudAnimator.Play("HUDTransitionOut");
			if (SettingsButton != null) SettingsButton.enabled = on;
			if (PVPSettingsButton != null) PVPSettingsButton.enabled = on;
			if(AffinityButton != null) AffinityButton.enabled = on;

			HudVisible = on;
		}

		/// <summary>
		/// While one button is held, every other tray button refuses input, and releasing it
		/// restores input to all of them. The next-card preview is not in the dictionary, so it is
		/// unaffected.
		/// </summary>
		public void OnAbilityButtonHeld(bool held, AbilityButtonBattleController originController)
		{
			foreach (AbilityButtonBattleController button in _abilityButtons.Values)
			{
				if (button == originController) continue;
				button.AllowInput(!held);
			}
		}

		/// <summary>
		/// The event is raised with the ability data ID after SwapInNextAbility has only started
		/// its fade. Listeners therefore still see the old ability as the button's key.
		/// </summary>
		public void OnSelectAbility(AbilityController ability, AbilityButtonBattleController controller)
		{
			AbilityData ability_data = ability.AbilityBase.GetAbilityData();

			// get new ability from battle manager
			if (ability_data.ActivationType == GameplayCommon.ActivationTypes.BATTLE
			    && BattleManager.RandomizeCards
			    )
			{
				// Only battle-activated cards are swapped, and only while card randomization is
				// on. Innate and other types keep their button.
				SwapInNextAbility(ability);
			}

            OnAbilitySelected(ability_data.ID);
		}

		/// <summary>
		/// Opens the HUD options popup, and only while the HUD is visible.
		/// </summary>
		public void QuitBattle()
		{
			if(!HudVisible) return;
			
			 WindowsManager.Instance.OpenWindow("UI/18.0_Options/18.2_HUDOptions", UILayer.POPUP);
		}

		/// <summary>
		/// Plays a received emote on the enemy display, tagged with the enemy's character ID. It is
		/// skipped when no enemy HUD or enemy actor is set.
		/// </summary>
		public void OnEmoteReceived(string emoteId)
		{
			if(EnemyEmoteController != null && EnemyPlayerBattleHudController != null && EnemyPlayerBattleHudController.Player != null)
			{
				EnemyEmoteController.PlayEmote(emoteId, EnemyPlayerBattleHudController.Player.CharacterBase.ID);
			}
		}

		/// <summary>
		/// Reticles are only updated when an enemy HUD exists, so single-side battles refresh
		/// health alone.
		/// </summary>
		private void UpdateHealth()
		{
			this.PlayerBattleHudController.UpdateHealth();
			if(EnemyPlayerBattleHudController != null)
			{
				EnemyPlayerBattleHudController.UpdateHealth();
				ActorController enemy = EnemyPlayerBattleHudController.Player;
				if(enemy != null)
				{
					// In a normal fight a targeted actor shows its reticle only during a turn
					// whose owner ID is "player". In any other fight type, any current turn is
					// enough. For example, a targeted enemy during an opponent turn shows its
					// reticle in PVP but not in a normal fight.
					bool targeted = enemy.Targeted && ActorController.CurrentTurn != null && ActorController.CurrentTurn.OwnerID == "player";
					if(BattleManager.Instance.GetFightType() != BattleManager.FightType.TYPE_NORMAL)
					{
						targeted = enemy.Targeted && ActorController.CurrentTurn != null;
					}
					
					ToggleEnemyGroundReticle(targeted);
				}

				ActorController player = this.PlayerBattleHudController.Player;
				if(player != null)
				{
					bool targeted = player.Targeted && ActorController.CurrentTurn != null && ActorController.CurrentTurn.OwnerID == "player";
					if(BattleManager.Instance.GetFightType() != BattleManager.FightType.TYPE_NORMAL)
					{
						targeted = player.Targeted && ActorController.CurrentTurn != null;
					}
					
					ToggleGroundReticle(targeted);
				}
			}
		}

		public void MarkDirty()
		{
			_dirty = true;
		}

		/// <summary>
		/// Returns early until both the player and the pips exist. The list of animation names is
		/// built first and then applied, and Stop before Play restarts each pip's clip.
		/// </summary>
		public void UpdateManaPips()
		{
			if (_player == null || _manaPipAnimators.Count == 0) return;

			List<string> anims = new List<string>();
			for (int i = 0; i < _manaPipAnimators.Count; ++i)
			{
				// With 10 pips and CurrentMana 3, pips 0 to 2 play ManaBarIdle and pips 3 to 9
				// play ManaBarDeactivated.
				if ((i + 1) <= _player.CurrentMana)
				{
					anims.Add("ManaBarIdle");
				}
				else
				{
					anims.Add("ManaBarDeactivated");
				}
			}
			for (int i = 0; i < _manaPipAnimators.Count; ++i)
			{
				Animation a = _manaPipAnimators[i];
				a.Stop();
				a.Play(anims[i]);
			}

			ManaCount.text = _player.CurrentMana.ToString();
		}

		public void ToggleSelectedButtons(bool selected)
		{
		}

		/// <summary>
		/// Abilities that have no button are ignored.
		/// </summary>
		public void SelectCard(AbilityController ability, bool forceSelect = false)
		{
			if (_abilityButtons.ContainsKey(ability))
			{
				_abilityButtons[ability].SelectCard(forceSelect);
			}
		}

		/// <summary>
		/// Only fires the mana count animator's Notify trigger.
		/// </summary>
		public void ToggleCooldowns()
		{
			ManaCountAnimator.SetTrigger("Notify");
		}

		/// <summary>
		/// Returns when prevAbility has no button. The dictionary is changed inside the fade
		/// callback, so prevAbility stays the key until the fade ends. newAbility must not already
		/// be a key, because Dictionary.Add throws on a duplicate.
		/// </summary>
		public void SwapAbilityCard(AbilityController prevAbility, AbilityController newAbility)
		{
			if (_player == null || newAbility == null || !_abilityButtons.ContainsKey(prevAbility))
			{
				return;
			}
			AbilityButtonBattleController controller = _abilityButtons[prevAbility];
			controller.ToggleFade(() =>
			{
				// The new card starts ACTIVE only when the player can use it and it is the
				// player's turn; otherwise it starts INACTIVE.
				_abilityButtons.Remove(prevAbility);
				_abilityButtons.Add(newAbility, controller);

				controller.Init(
					newAbility, this, _player,
					newAbility.CanUse(_player) && _player == ActorController.CurrentTurn ? AbilityBase.CardStates.ACTIVE : AbilityBase.CardStates.INACTIVE
				);
			});
		}

		/// <summary>
		/// Pairs new abilities with existing buttons in the dictionary's enumeration order. The
		/// first button enumerated takes newAbilities[0], and so on.
		/// </summary>
		public void SwapOutCards(List<AbilityController> newAbilities, AbilityController nextAbility)
		{
			// it is assumed that the new ability list is the same length as the one being replaced
			int index = 0;
			// A new dictionary is built and swapped in at the end, because changing
			// _abilityButtons while enumerating its keys would throw.
			Dictionary<AbilityController, AbilityButtonBattleController> tempButtons = new Dictionary<AbilityController, AbilityButtonBattleController>();
			foreach (AbilityController a in _abilityButtons.Keys)
			{
				AbilityController newAbility = newAbilities[index];
				AbilityButtonBattleController controller = _abilityButtons[a];
				controller.Init(
					newAbility, this, _player,
					newAbility.CanUse(_player) && _player == ActorController.CurrentTurn ? AbilityBase.CardStates.ACTIVE : AbilityBase.CardStates.INACTIVE
				);

				tempButtons.Add(newAbility, controller);
				index++;
			}

			_abilityButtons = tempButtons;
			// The next-card preview is rebound directly, without a fade, and always starts
			// INACTIVE.
			_nextAbilityButton.Init(nextAbility, this, _player, AbilityBase.CardStates.INACTIVE);
		}

		/// <summary>
		/// Does nothing when popups are off, and opens at most one info popup at a time.
		/// </summary>
		public void ShowInfoPopup(ActorController a)
		{
			if(FtueManager.Instance.ShowPopups)
			{
				// A popup that has been closed and destroyed compares equal to null through
				// Equals, so a new one can open.
				if (_infoPopup == null || _infoPopup.Equals(null))
				{
					// Outside normal fights the player's own companions open the companion card
					// view. Every other actor, and every actor in a normal fight, opens the enemy
					// info popup.
					if (BattleManager.Instance.GetFightType() != BattleManager.FightType.TYPE_NORMAL)
					{
						if (a.OwnerID == "player" && a.IsCompanion())
						{
							GameObject gObj = WindowsManager.Instance.OpenWindow("UI/7.0_Abilities/17.3.3_CompanionCardView", UILayer.POPUP);
							CompanionCardPopupController popup = gObj.GetComponent<CompanionCardPopupController>();
							popup.Init(a);
							_infoPopup = popup;
						}
						else
						{
							GameObject obj = WindowsManager.Instance.OpenWindow("UI/1.0_Results/1.3.1_EnemyInfo", UILayer.POPUP);
							CharacterInfoPopupController popup = obj.GetComponent<CharacterInfoPopupController>();
							popup.Init(a);
							_infoPopup = popup;
						}
					}
					else
					{
						GameObject obj = WindowsManager.Instance.OpenWindow("UI/1.0_Results/1.3.1_EnemyInfo", UILayer.POPUP);
						CharacterInfoPopupController popup = obj.GetComponent<CharacterInfoPopupController>();
						popup.Init(a);
						_infoPopup = popup;
					}
				}
			}
		}

		/// <summary>
		/// Skipped until the label and both singletons exist.
		/// </summary>
		public void UpdateFastForwardText()
		{
			if ((FastForwardButtonText == null) || (LocalizationManager.Instance == null) || (BattleManager.Instance == null))
			{
				return;
			}
			// The scale is formatted with "0", so no decimals are shown. A scale of 2 fills the
			// localized pattern with "2".
			FastForwardButtonText.text = string.Format(LocalizationManager.Instance.Localize("ID_BUTTON_FAST_FORWARD_RATE"), BattleManager.Instance.GameTimeScale.ToString("0"));
		}

		/// <summary>
		/// Skipped until the label, localization and player exist.
		/// </summary>
		public void UpdateAutoFightText()
		{
			// check states.
			if ((null == AutoPlayButtonText) || (null == LocalizationManager.Instance) || (null == _player))
			{
				return;
			}

			// The label names the action a press would take: while AI is active it shows the
			// turn-off text.
			string textStringId = ((_player.AIActive) ? ("ID_BUTTON_AUTO_PLAY_OFF") : ("ID_BUTTON_AUTO_PLAY_ON"));
			AutoPlayButtonText.text = LocalizationManager.Instance.Localize(textStringId);

			return;
		}

		/// <summary>
		/// Besides waiting a frame, this removes each glow from its button. From then on a glow no
		/// longer moves with the button.
		/// </summary>
		private IEnumerator MoveGlowsUp()
		{
			// Fix Sibling Issue
			// Because Ability Buttons are created immediately, these are actually later in the
			// hierarchy and are being rendered on top of the Glows in the layout.
			// This will wait until the end of the frame and then retrieve the glow from all ability buttons
			// and make them the first item in the part hierarchy
			yield return new WaitForEndOfFrame();

			// Move glows to parent and "reset" hierarchy
			foreach (KeyValuePair<AbilityController, AbilityButtonBattleController> kvp in _abilityButtons)
			{
				// With worldPositionStays true, the glow keeps its on-screen position under the
				// tray's parent. As first sibling it is drawn before, and so beneath, its
				// siblings.
				kvp.Value.GlowGameObject.transform.SetParent(this.CardTray.parent, true);
				kvp.Value.GlowGameObject.transform.SetAsFirstSibling();
			}

			if(_nextAbilityButton != null && _nextAbilityButton.GlowGameObject != null)
			{
				_nextAbilityButton.GlowGameObject.transform.SetParent(this.CardTray.parent, true);
				_nextAbilityButton.GlowGameObject.transform.SetAsFirstSibling();
			}
		}

		/// <summary>
		/// Two paths. Quick start and automation runs show up to seven abilities in list order.
		/// Normal play shows every innate ability plus one non-innate ability per card slot the
		/// player's level has unlocked. Both paths finish by readying the next card and starting
		/// MoveGlowsUp.
		/// </summary>
		private void SetUpCardTray()
		{
			// Cards are only randomized when we are playing a valid Quick Start Deck
			// or playing an Automated run. Otherwise player sees all equipped abilities, ordered by
			// level-from-right-to-left.
			if(Setup.LoadQuickStart || Setup.LoadAutomation)
			{
			  List<AbilityController> ab = new List<AbilityController>();
			  // With randomization on, the pool is all equipped abilities; otherwise it is the
			  // player's visible abilities.
			  if (BattleManager.RandomizeCards)
			  {
				  ab = _player.EquippedAbilities;
			  }
			  else
			  {
				  ab = _player.GetVisibleAbilities();
			  }
			  // HACK: If less than required number of abilities, do not rand
			  if (ab.Count < 4)
			  {
				  // This clears a static flag, so with fewer than four abilities randomization
				  // stays off for later calls as well, including OnSelectAbility's swap check.
				  BattleManager.RandomizeCards = false;
			  }

			  // create ability buttons
			  for (int i = 0; i < 7; ++i)
			  {
				  // Only the first seven entries get buttons; any later ones are dropped.
				  if (i < ab.Count)
				  {
					  AbilityController cont = ab[i];
					  AbilityData data = cont.AbilityBase.GetAbilityData();

					  PreloadAbilityIcon(cont);

					  GameObject obj = UIManager.LoadPrefab("UI/Hud/AbilityBattleButton", true, true, AssetStorage.TEMPORARY);
					  if (data.ActivationType == GameplayCommon.ActivationTypes.INNATE)
					  {
						obj.transform.SetParent(InnateContainer, false);
					  }
					  else
					  {
						obj.transform.SetParent(CardTray, false);
						// Each new tray button is moved to the front of the tray, so the tray ends
						// up in reverse list order: abilities A, B, C appear as C, B, A.
						obj.transform.SetAsFirstSibling();
					  }

					  AbilityButtonBattleController controller = obj.GetComponent<AbilityButtonBattleController>();
					  controller.Init(
						  cont, this, _player,
						   AbilityBase.CardStates.INACTIVE
					  );
					  if (_abilityButtons.ContainsKey(cont))
					  {
						  _abilityButtons[cont] = controller;
					  }
					  else
					  {
						  _abilityButtons.Add(cont, controller);
					  }
				  }
			  }

			  // setup next button
			  ReadyNextAbility();
			  StartCoroutine(MoveGlowsUp());
			  return;
			}

			// else get player's self. Either all or only those first slot and greater
			List<AbilityController> abs = new List<AbilityController>();
			// Same choice of pool as in the quick start path.
			if (BattleManager.RandomizeCards)
			{
				abs = _player.EquippedAbilities;
			}
			else
			{
				abs = _player.GetVisibleAbilities();
			}

			// listify nonInnate
			List<AbilityController> nonInnates = new List<AbilityController>();
			// Innate abilities always get a button in InnateContainer, whatever the player's
			// level. The rest are kept in order for the slot check below.
			for (int i = 0; i < abs.Count; ++i)
			{
				AbilityController cont = abs[i];
				AbilityData data = cont.AbilityBase.GetAbilityData();
				if (data.ActivationType == GameplayCommon.ActivationTypes.INNATE)
				{
				  GameObject obj = UIManager.LoadPrefab("UI/Hud/AbilityBattleButton", true, true, AssetStorage.TEMPORARY);
				  obj.transform.SetParent(InnateContainer, false);
				  AbilityButtonBattleController controller = obj.GetComponent<AbilityButtonBattleController>();
				  controller.Init(
					  cont, this, _player,
					   AbilityBase.CardStates.INACTIVE
				  );
				  if (_abilityButtons.ContainsKey(cont))
				  {
					  _abilityButtons[cont] = controller;
				  }
				  else
				  {
					  _abilityButtons.Add(cont, controller);
				  }
				}
				else
				{
					nonInnates.Add(cont);
				}
			}

			// gather list of unlock levels
			List<FeatureData> card_slot_unlocks = GamedataManager.Instance.Gamedata.FeatureUnlock.GetAbilitySlotUnlockData();
			// Each slot is checked on its own against the player's level. With unlock levels 1, 1,
			// 5, 10 and a level 6 player, slots 0 to 2 pass, so the first three non-innate
			// abilities get buttons.
			for (int i = 0; i < card_slot_unlocks.Count; ++i)
			{
				// compare c's level with slot unlock level and instantiate accordingly
				if (_player.CharacterBase.Level >= card_slot_unlocks[i].Level)
				{
					// An unlocked slot with no ability left to fill it creates no button.
					if (i < nonInnates.Count)
					{
						// create AbilityButton.
						GameObject obj = UIManager.LoadPrefab("UI/Hud/AbilityBattleButton", true, true, AssetStorage.TEMPORARY);
						obj.transform.SetParent(CardTray, false);
						obj.transform.SetAsFirstSibling();
						AbilityButtonBattleController controller = obj.GetComponent<AbilityButtonBattleController>();
						controller.Init(
							nonInnates[i], this, _player,
							AbilityBase.CardStates.INACTIVE
						);
						if (_abilityButtons.ContainsKey(nonInnates[i]))
						{
							_abilityButtons[nonInnates[i]] = controller;
						}
						else
						{
							_abilityButtons.Add(nonInnates[i], controller);
						}
					}
				}
			}

			ReadyNextAbility();
			StartCoroutine(MoveGlowsUp());
		}

		/// <summary>
		/// Applies to tray and innate buttons only, not the next-card preview.
		/// </summary>
		private void ToggleAbilityButtons(bool active)
		{
			foreach (AbilityButtonBattleController buttonController in _abilityButtons.Values)
			{
				buttonController.SetInteractable(true, active, false);
			}
		}

		/// <summary>
		/// Refreshes each tray button's interactive state. The preview card also redraws its power
		/// text here.
		/// </summary>
		private void UpdateAbilityButtons()
		{
			foreach (AbilityController a in _abilityButtons.Keys)
			{
				AbilityButtonBattleController controller = _abilityButtons[a];
				controller.UpdateInteractiveState();
			}
			if (_nextAbilityButton != null)
			{
				_nextAbilityButton.UpdateInteractiveState();
				_nextAbilityButton.UpdatePowerText(null);
			}
		}

		/// <summary>
		/// Reuses the existing preview button by fading and rebinding it; the first call creates
		/// the button instead. The preview always shows the player's NextAbilityToEquip as read at
		/// rebind time.
		/// </summary>
		private void ReadyNextAbility()
		{
			// instantiate next card
			if (_nextAbilityButton != null)
			{
				// Init runs in the fade callback, but LockInteraction below is set right away, so
				// the preview is locked during the fade as well.
				_nextAbilityButton.ToggleFade(() =>
				{
					_nextAbilityButton.Init(_player.NextAbilityToEquip, this, _player,
					                        AbilityBase.CardStates.INACTIVE);
				});
			}
			else
			{
				GameObject obj = UIManager.LoadPrefab("UI/Hud/AbilityBattleButton", true, true, AssetStorage.TEMPORARY);
				obj.transform.SetParent(NextContainer, false);
				_nextAbilityButton = obj.GetComponent<AbilityButtonBattleController>();
				_nextAbilityButton.Init(_player.NextAbilityToEquip, this, _player, AbilityBase.CardStates.INACTIVE);
			}

			// disable interaction
			if (_nextAbilityButton != null)
			{
				// Lock the interaction for this card since it cannot do anything
				// when it is selected.  This is a precaution to prevent showing
				// invalid UI prematurely.
				_nextAbilityButton.LockInteraction = true;
			}

			// also disable first tutorial component script
			FtueComponent comp = _nextAbilityButton.GetComponent<FtueComponent>();
			if (comp != null)
			{
				comp.enabled = false;
			}
		}

		/// <summary>
		/// prevAbility must have a button, because the dictionary indexer throws for a missing key.
		/// </summary>
		private void SwapInNextAbility(AbilityController prevAbility)
		{
			AbilityButtonBattleController controller = _abilityButtons[prevAbility];

			// The replacement is read before the fade. Even if NextAbilityToEquip changes during
			// the fade, the card becomes the ability that was next at selection, and
			// ReadyNextAbility then shows the newer value.
			AbilityController newAbility = _player.NextAbilityToEquip;

			// fade out
			controller.ToggleFade(() =>
			{
				// after faded, swap ability powers and init
				_abilityButtons.Remove(prevAbility);
				_abilityButtons.Add(newAbility, controller);
				controller.Init(newAbility, this, _player,
				                AbilityBase.CardStates.INACTIVE);

				// re-init nextCard
				ReadyNextAbility();
			});
		}

		/// <summary>
		/// True only when every tracked button can be clicked, and true for an empty tray. One
		/// unclickable button makes it false.
		/// </summary>
		public bool AreAbilitiesReadyToClick()
		{
			foreach (AbilityController a in _abilityButtons.Keys)
			{
				// A destroyed Unity key compares equal to null and is skipped.
				if (a == null) continue;

				AbilityButtonBattleController controller = _abilityButtons[a];
				if (controller == null || !controller.CanClick())
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// False for abilities with no tray or innate button, including the next-card preview's
		/// ability.
		/// </summary>
		public bool IsAbilityReady(AbilityController a)
		{
			// visible abilities only
			if (!_abilityButtons.ContainsKey(a)) return false;

			AbilityButtonBattleController controller = _abilityButtons[a];
			if (controller == null)
			{
				return false;
			}
			return controller.CanClick();
		}

		/// <summary>
		/// Flips the player's AI, reports the new state as 1 for on and 0 for off, then relabels
		/// the button.
		/// </summary>
		public void OnAutoToggleClicked()
		{
			if (_player == null) return;

			// toggle AI to player
			_player.SetAI(!_player.AIActive);
			BattleManager.Instance.ReportBattleInteractionAnalytics(
				"auto",
				_player.AIActive ? 1 : 0
			);
			UpdateAutoFightText();
		}

		/// <summary>
		/// Each click moves to the next entry in BattleTimeScales and wraps to 0 past the end. With
		/// three scales, the index goes 0, 1, 2, 0.
		/// </summary>
		public void OnSpeedClicked()
		{
			if (BattleManager.Instance == null) return;

			_fastForwardIndex++;
			// Fast forward audio is refreshed only for indexes above 0, so it is skipped when
			// wrapping back to the first speed.
			if (_fastForwardIndex >= BattleManager.Instance.BattleTimeScales.Length)
			{
				_fastForwardIndex = 0;
			}
			else
			{
				BattleManager.Instance.RefreshFastForwardAudio(_fastForwardIndex);
			}

			BattleManager.Instance.ReportBattleInteractionAnalytics(
				"speedUp",
				_fastForwardIndex
			);
			// The lock is cleared before the new scale is set and switched on again afterwards for
			// every index except 0.
			BattleManager.Instance.SetTimeScaleLock(false);
			BattleManager.Instance.SetBattleTimeScale(BattleManager.Instance.BattleTimeScales[_fastForwardIndex]);
			BattleManager.Instance.SetTimeScaleLock(_fastForwardIndex != 0);
			UpdateFastForwardText();
		}

		/// <summary>
		/// Resets only the local speed index and both labels; the battle's time scale is not
		/// changed here.
		/// </summary>
		public void OnPlayerKilled()
		{
			_fastForwardIndex = 0;
			UpdateFastForwardText();
			UpdateAutoFightText();
		}

		/// <summary>
		/// Handles only front-position actors that do not belong to the opponent, and only outside
		/// normal fights.
		/// </summary>
		public void OnActorTurnReady(ActorController actor)
		{
			if (actor == null || actor.PositionIndex != 0 || actor.OwnerID == "opponent") return;

			// Don't show turn banner in Quest Mode
			if (BattleManager.Instance == null || BattleManager.Instance.GetFightType() == BattleManager.FightType.TYPE_NORMAL) return;

			// if we don't have one, instantiate
			if (_turnIndicator == null)
			{
				// The turn banner prefab is loaded once and placed on the overlay layer. If
				// loading fails, it is tried again on the next call.
				GameObject obj = UIManager.LoadPrefab("UI/Hud/17.4_TurnAnim", true, true, AssetStorage.TEMPORARY);
				if (obj != null)
				{
					WindowsManager.Instance.AddToCanvas(obj, UILayer.OVERLAY);
					_turnIndicator = obj.GetComponent<TurnIndicationController>();
				}
			}
			// If we have one, update and play.
			if (_turnIndicator != null)
			{
				_turnIndicator.UpdateAndPlay(actor);
			}
		}

		/// <summary>
		/// Buttons are switched off only when the turn has moved away from the player; property
		/// icons are always refreshed.
		/// </summary>
		public void OnPlayerTurnComplete()
		{
			if (ActorController.CurrentTurn != _player)
			{
				ToggleAbilityButtons(false);
			}
			UpdatePropertyIcons();
		}

		/// <summary>
		/// Each queue of the same ability adds one to its count, starting from 1.
		/// </summary>
		public void OnPlayerAbilityQueued(AbilityController a)
		{
			if (a == null) return;
			AbilityData d = a.AbilityBase.GetAbilityData();
			if (_queuedAbilities.ContainsKey(d.ID))
			{
				_queuedAbilities[d.ID]++;
			}
			else
			{
				_queuedAbilities.Add(d.ID, 1);
			}
		}

		/// <summary>
		/// Decrements while the count is above 1, and removes the key otherwise. Removing an ID
		/// that was never queued does nothing.
		/// </summary>
		public void OnPlayerAbilityDequeued(AbilityController a)
		{
			if (a == null) return;
			string id = a.AbilityBase.GetAbilityData().ID;
			// A count of 1 is removed instead of reaching 0, so no zero counts stay in the
			// dictionary.
			if (_queuedAbilities.ContainsKey(id) && _queuedAbilities[id] > 1)
			{
				_queuedAbilities[id]--;
			}
			else
			{
				_queuedAbilities.Remove(id);
			}

		}

		public void OnPlayerAbilityStarted(AbilityController a)
		{
			PlayerBattleHudController.OnAbilityPlayed(a);
		}

		/// <summary>
		/// Loads the card icon sprite into temporary storage ahead of use.
		/// </summary>
		public void PreloadAbilityIcon(AbilityController a)
		{
			if (a == null) return;

			AbilityData data = a.AbilityBase.GetAbilityData();

			string friendlyAffinity = string.Empty;
			if (data != null)
			{
				friendlyAffinity = data.AffinityType.ToString().ToLower();
			}

			string iconName = string.Empty;
			// An ATTACK card gets its lowercased type name, an underscore and its lowercased
			// affinity name. HEAL and SHIELD use the lowercased type name alone.
			switch (data.AbilityType)
			{
				case GameplayCommon.AbilityTypes.ATTACK:
					iconName = data.AbilityType.ToString().ToLower() + "_" + friendlyAffinity;
					break;
				case GameplayCommon.AbilityTypes.HEAL:
				case GameplayCommon.AbilityTypes.SHIELD:
					iconName = data.AbilityType.ToString().ToLower();
					break;
				default:
					// other ability types not implemented
					break;
			}

			UIManager.LoadSprite("UI/CommonIcons/Card/icon_" + iconName, false, AssetStorage.TEMPORARY);
		}

		/// <summary>
		/// In normal fights enemy abilities are shown on the player's HUD. In other fight types
		/// they go to the enemy HUD when one exists.
		/// </summary>
		public void OnEnemyAbilityStarted(AbilityController a)
		{
			if (BattleManager.Instance.GetFightType() == BattleManager.FightType.TYPE_NORMAL)
			{
				PlayerBattleHudController.OnAbilityPlayed(a);
			}
			else if(EnemyPlayerBattleHudController != null)
			{
				EnemyPlayerBattleHudController.OnAbilityPlayed(a);
			}
		}

		/// <summary>
		/// Only marks the HUD dirty; the refresh happens in the next Update.
		/// </summary>
		public void OnPlayerAbilityCompleted(AbilityController a)
		{
			if (a == null) return;

			MarkDirty();
		}

		/// <summary>
		/// Callouts are routed by the actor's owner ID: "player" goes to the player queue and any
		/// other owner to the opponent queue. Entries with empty text are dropped before queuing.
		/// </summary>
		public void OnActorOutputInfo(ActorController a, OutputData outputInfo)
		{
			if (a.OwnerID == "player")
			{
				foreach (CalloutController.CalloutInfo info in CalloutController.CalloutInfo.ConvertOutputInfoToCalloutInfo(outputInfo))
				{
					if (string.IsNullOrEmpty(info.CalloutText)) continue;

					_calloutInfos.Enqueue(info);
				}

				// A drainer that is already running keeps the actor it was started with. Callouts
				// queued meanwhile are shown against that actor, not against a.
				if (!_showRoutineRunning)
				{
					StartCoroutine(this.ShowCallouts(a));
				}

			}
			else
			{
				foreach (CalloutController.CalloutInfo info in CalloutController.CalloutInfo.ConvertOutputInfoToCalloutInfo(outputInfo))
				{
					if (string.IsNullOrEmpty(info.CalloutText)) continue;
					_calloutInfosOpponent.Enqueue(info);
				}
				if (!_showOpponentRoutineRunning)
				{
					StartCoroutine(this.ShowOpponentCallouts(a));
				}
			}
			
			if (_infoPopup != null && !_infoPopup.Equals(null))
			{
				_infoPopup.UpdateStatus();
			}
		}

		/// <summary>
		/// Unlike OnActorOutputInfo, the info is queued without a text check. Null entries are then
		/// skipped by the drainer.
		/// </summary>
		public void OnActorCalloutInfo(ActorController a, CalloutController.CalloutInfo info)
		{
			if (a.OwnerID == "player")
			{
				_calloutInfos.Enqueue(info);
				if (!_showRoutineRunning)
				{
					StartCoroutine(this.ShowCallouts(a));
				}
			}
			else
			{
				_calloutInfosOpponent.Enqueue(info);
				if (!_showOpponentRoutineRunning)
				{
					StartCoroutine(this.ShowOpponentCallouts(a));
				}
			}
			
			if (_infoPopup != null && !_infoPopup.Equals(null))
			{
				_infoPopup.UpdateStatus();
			}
		}

		/// <summary>
		/// Always uses the player queue, whatever a's owner is.
		/// </summary>
		public void OnActorCalloutInfo(ActorController a, string calloutText)
		{
			_calloutInfos.Enqueue(CalloutController.CalloutInfo.TextToCalloutInfo(calloutText));

			if (!_showRoutineRunning)
			{
				StartCoroutine(this.ShowCallouts(a));
			}
			
			if (_infoPopup != null && !_infoPopup.Equals(null))
			{
				_infoPopup.UpdateStatus();
			}
		}

		public void OnPlayerDamaged()
		{
			this.PlayerBattleHudController.OnPlayerDamaged();
		}
		
		public void OnEnemyPlayerDamaged()
		{
			if(EnemyPlayerBattleHudController != null)
			{
				EnemyPlayerBattleHudController.OnPlayerDamaged();
			}
		}

		/// <summary>
		/// Shows one callout at a time. The gap after each callout depends on the one that comes
		/// next. For [A, B quick, C] it shows A, waits 0.23s, shows B, waits 0.38s, shows C, waits
		/// 0.38s and ends. WaitForSeconds uses scaled time, so these gaps follow Time.timeScale.
		/// </summary>
		private IEnumerator ShowCallouts(ActorController a)
		{
			_showRoutineRunning = true;
			while (_calloutInfos.Count > 0)
			{
				// Null entries are discarded. Once the actor is dead, only damage-type callouts
				// are still shown.
				if (_calloutInfos.Peek() == null || (a.Dead && !CalloutController.CalloutInfo.IsDamageType(_calloutInfos.Peek())))
				{
					// short circuit
					_calloutInfos.Dequeue();
					continue;
				}
				else
				{
					CalloutController.ShowCalloutInfo(_calloutInfos.Dequeue(), a);
					// The trailing 0.38s wait after the last item lets callouts queued during it
					// be shown by this same run.
					if (_calloutInfos.Count > 0)
					{
						if (_calloutInfos.Peek() != null && _calloutInfos.Peek().QuickCallout)
						{
							yield return new WaitForSeconds(0.23f);
						}
						else
						{
							yield return new WaitForSeconds(0.38f);
						}
					}
					else
					{
						yield return new WaitForSeconds(0.38f);
					}
				}
			}

			// Nothing yields between the loop's exit and these lines, so the queue is already
			// empty and the flag clears before any new callout can arrive.
			_showRoutineRunning = false;
			_calloutInfos.Clear();
			yield return null;
		}

		/// <summary>
		/// Follows the same skip and timing rules as ShowCallouts on the opponent queue and flag,
		/// so the two sides run independently.
		/// </summary>
		private IEnumerator ShowOpponentCallouts(ActorController a)
		{
			_showOpponentRoutineRunning = true;
			while (_calloutInfosOpponent.Count > 0)
			{
				if (_calloutInfosOpponent.Peek() == null || (a.Dead && !CalloutController.CalloutInfo.IsDamageType(_calloutInfosOpponent.Peek())))
				{
					// short circuit
					_calloutInfosOpponent.Dequeue();
					continue;
				}
				else
				{
					CalloutController.ShowCalloutInfo(_calloutInfosOpponent.Dequeue(), a);
					if (_calloutInfosOpponent.Count > 0)
					{
						if (_calloutInfosOpponent.Peek() != null && _calloutInfosOpponent.Peek().QuickCallout)
						{
							yield return new WaitForSeconds(0.23f);
						}
						else
						{
							yield return new WaitForSeconds(0.38f);
						}
					}
					else
					{
						yield return new WaitForSeconds(0.38f);
					}
				}
			}

			_showOpponentRoutineRunning = false;
			_calloutInfosOpponent.Clear();
			yield return null;
		}

		/// <summary>
		/// Only while the HUD is visible. It calls BattleManager.QuitBattle directly and opens no
		/// window, unlike QuitBattle above.
		/// </summary>
		public void ShowQuitBattleDialogue()
		{
			if(!HudVisible) return;

			if (BattleManager.Instance != null)
			{
				BattleManager.Instance.QuitBattle();
			}

		}

		/// <summary>
		/// Unity's Destroy takes effect at the end of the frame, so the rest of this method still
		/// runs after these calls.
		/// </summary>
		public void CleanUp()
		{
			if (_turnIndicator != null)
			{
				Destroy(_turnIndicator.gameObject);
			}
			if (gameObject != null)
			{
				Destroy(gameObject);
			}
			if (RibbonBar != null)
			{
			}
		}

	}
}
