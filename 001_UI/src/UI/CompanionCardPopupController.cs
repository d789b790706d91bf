/*
 * Shows a companion card popup with tabs for abilities, stats and status effects, whose tab
 * indexes are the PopupState values 0, 1 and 2. The card overload of Init fills abilities and
 * stats from the companion and hides the status-effects tab. The actor overload, used in battle,
 * resolves a companion from the actor, runs base setup in battle mode, shows that tab and fills
 * lists from the live actor. Tab callbacks set _currentState and the header title, and hide or
 * restore buttons while the status-effects tab is active.
 */
using UnityEngine;
using BELNEZA.Keystone.UI;
using TMPro;
using BELNEZA.Client.Model;
using UnityEngine.UI;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;

namespace UI
{
	public class CompanionCardPopupController : CardPopupController, IBattleInfoPopup, ITabsControllerListener
	{
		// Components
		public TabsController TabsController;
		public CharacterStatScrollview CompanionScrollViewController;
		public CompanionAbilitiesScrollView CompanionAbilityScrollViewController;
		public StatsDisplayController CompanionStatsDiplayController;
		public RectTransform StatsRectTransform;
		public GameObject[] HideInStatusEffectTab;

		// Model
		private Companion _companion;

		// Local Variables
		private PopupState _currentState;

		public enum PopupState
		{
			Description,
			Stats,
			StatusEffects
		}

		public override void Init(ICard cardData, bool battleMode, System.Action<ICard> onUpdated, AbilityBase.CardMode cardMode = AbilityBase.CardMode.PREVIEW)
		{
			// Set before base Init and SetupPopup, since SetupPopup reads _companion through
			// UpdateCompanionPopup.
			_companion = cardData as Companion;
			base.Init(cardData, battleMode, onUpdated, cardMode);
			this.SetupPopup();

			int selectedTab = 0;
			// Example: an upgradeable card opens on index 1, the Stats tab; otherwise on index 0,
			// Description.
			if (_cardController.IsCardUpgradeable())
			{
				// Select the stats tab by default if the character is upgradeable
				selectedTab = 1;
			}
			
			if (this.TabsController != null)
			{
				this.TabsController.Init(this, selectedTab);
			}
		}

		public void Init(ActorController actorController)
		{
			// Only the exact owner ID "player" looks up the player's own companion; any other
			// owner gets a companion built from the actor's character at its current level.
			bool ownedByPlayer = actorController.OwnerID == "player";
			if (ownedByPlayer)
			{
				_companion = CharacterManager.Instance.GetPlayerCompanionById(actorController.CharacterBase.GetCharacterData().ID);
			}
			else
			{
				// Get the latest information of the companion
				_companion = Companion.CreateCompanionFromCharacter(actorController.CharacterBase, (int)actorController.CharacterBase.Level);
			}
			// A null companion from either path returns before any base setup or tab
			// initialization.
			if (_companion == null)
			{
				return;
			}
			base.Init(_companion, true, null, AbilityBase.CardMode.BATTLE);
			this.BattleSetup(actorController);

			if (this.TabsController != null)
			{
				this.TabsController.Init(this, 0);
			}

			if (!ownedByPlayer)
			{
				this.SetEnemyCompanion();
			}

			// Description is selected explicitly after the enemy-specific changes are applied.
			this.TabsController.SelectTab( (int)PopupState.Description );
		}
		
		private void BattleSetup(ActorController actorController)
		{
			if (actorController == null)
			{
				return;
			}
			_currentState = PopupState.Description;
			
			// -1 is passed to SetStats as the rarity when the companion has no data.
			int companionRarity = -1;
			if (_companion.GetCompanionData() != null)
			{
				companionRarity = _companion.GetCompanionData().Rarity;
			}

			// Battle popups show the status-effects tab, whereas SetupPopup hides it.
			this.ToggleStatusEffectsTab(true);
			CompanionAbilityScrollViewController.Init(actorController);
			// Stats come from the live actor's character at its current level, with next level 0.
			this.CompanionStatsDiplayController.SetStats((int)actorController.CharacterBase.Level, actorController.CharacterBase.GetStatData().GetStatInfoList(), null, null, 0, companionRarity);
			this.CompanionScrollViewController.SetActorController(actorController);
		}

		private void SetEnemyCompanion()
		{
			_cardController.SetHiddenProgressBarView();
		}

		#region IBattleInfoPopup
		void IBattleInfoPopup.UpdateStatus()
		{
			// Refreshes only while the status-effects tab is current; calls made on other tabs do
			// nothing.
			if (_currentState == PopupState.StatusEffects)
			{
				CompanionScrollViewController.UpdateStatus();
			}
		}
		#endregion

		private void SetupPopup()
		{
			this._currentState = PopupState.Description;
			this.ToggleStatusEffectsTab(false);
			// Update UI for Companion
			UpdateCompanionPopup();
		}

		protected override void OnCardUpdated()
		{
			base.OnCardUpdated();

			// Update UI for Companion
			UpdateCompanionPopup(true);
			// After a card update the popup switches to the Stats tab.
			this.TabsController.SelectTab( (int)PopupState.Stats );
		}

		private void UpdateCompanionPopup(bool animate = false)
		{
			CompanionAbilityScrollViewController.Init(_companion);
			// If no character can be built, the ability list is still refreshed but stats are not
			// set.
			Character characterCompanion = Companion.CreateCompanionCharacter(_companion);
			if (characterCompanion != null)
			{
				int nextLevel = 0;

				if ( _cardController.IsCardUpgradeable() )
				{
					// Example: an upgradeable companion at level 4 passes nextLevel 5; otherwise 0
					// is passed.
					nextLevel = (int) ( _companion.Level + 1 );
				}

				int companionRarity = -1;
				if (_companion.GetCompanionData() != null)
				{
					companionRarity = _companion.GetCompanionData().Rarity;
				}
				CompanionStatsDiplayController.SetStats((int)_companion.Level, characterCompanion.GetStatData().GetStatInfoList(), null, null, nextLevel: nextLevel, rarity: companionRarity, animate: animate);
			}
		}

		private void ToggleStatusEffectsTab(bool visible)
		{
			this.TabsController.ToggleTab( (int)PopupState.StatusEffects, visible );
		}

		#region ITabsControllerListener
		void ITabsControllerListener.OnTabBecameActive(int index)
		{
			// The index is cast straight to PopupState, so tab order must match the enum: 0
			// Description, 1 Stats, 2 StatusEffects; any other index gets the default abilities
			// title.
			TabSelected( (PopupState)index );
		}

		void ITabsControllerListener.OnTabEnterBackground(int index)
		{
			if ( index == (int)PopupState.StatusEffects )
			{
				// When the Tab is going to become hidden due to another tab becoming active
				// Toggle the objs to visible again, as the next tab selected might be status effect tab
				ToggleObjsHiddenInStatusEffectTab(true);
			}
		}
		#endregion

		private void TabSelected(PopupState state)
		{
			_currentState = state;
			switch (state)
			{
				case PopupState.Description:
					this.CharacterName.text = LocalizationManager.Instance.Localize("ID_17_3_3_POPUP_COMPANION_ABILITIES_TITLE");
					break;
				case PopupState.Stats:
					this.CharacterName.text = LocalizationManager.Instance.Localize("ID_17_3_3_POPUP_COMPANION_STATS_TITLE");
					break;
				case PopupState.StatusEffects:
					this.CharacterName.text = LocalizationManager.Instance.Localize("ID_17_3_3_POPUP_COMPANION_STATUS_EFFECTS_TITLE");
					// Hide Buttons
					ToggleObjsHiddenInStatusEffectTab(false);
					this.CompanionScrollViewController.UpdateStatus();
					break;
				default:
					this.CharacterName.text = LocalizationManager.Instance.Localize("ID_17_3_3_POPUP_COMPANION_ABILITIES_TITLE");
					break;
			}
		}

		private void ToggleObjsHiddenInStatusEffectTab(bool visible)
		{
			for (int i = 0; i < HideInStatusEffectTab.Length; i++)
			{
				HideInStatusEffectTab[i].SetActive(visible);
			}
			// In PREVIEW or PRE_BATTLE mode the bottom button bar is toggled when multiple
			// upgrades are possible, else the single upgrade button; in any other mode both stay
			// hidden whatever visible is.
			if (this._cardController.GetCardMode() == AbilityBase.CardMode.PREVIEW || _cardController.GetCardMode() == AbilityBase.CardMode.PRE_BATTLE)
			{
				if (this.CanUpgradeMultiple())
				{
					if (BottomButtonsController != null)
					{
						BottomButtonsController.gameObject.SetActive(visible);
					}
				}
				else
				{
					UpgradeButton.gameObject.SetActive(visible);
				}
			}
			else
			{
				UpgradeButton.gameObject.SetActive(false);
				if (BottomButtonsController != null)
				{
					BottomButtonsController.gameObject.SetActive(false);
				}
			}
		}

		protected override void ChangeToPreviewLayout()
		{
			base.ChangeToPreviewLayout();

			if ( this.StatsRectTransform != null )
			{
				var stats_anchor_min = this.StatsRectTransform.anchorMin;
				stats_anchor_min.y = this.DescriptionBotOffset; // Note: Description's bottom offset
				this.StatsRectTransform.anchorMin = stats_anchor_min;
			}
		}

		public override void OnClickClose()
		{
			// Resetting to Description makes UpdateStatus skip status-effect refreshes after the
			// popup closes.
			this._currentState = PopupState.Description;
			base.OnClickClose();
		}
    }
}
