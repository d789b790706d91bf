/*
 * Fills a character info popup for a battle actor, a bare character or a store offer, choosing a
 * hero or enemy card and tab setup from the character's class type. Init(ActorController) and
 * InitStoreView both lead into InitByCharacterBase, which builds the card and then configures
 * TabsController. This controller is the tabs' listener, so tab changes come back through
 * OnTabBecameActive to refresh the header and the status list. InitStoreView stores the product
 * before the layout switch reads it, and OnClickBuy passes that product to the stored action
 * before closing.
 */
using System;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client.Model;
using BELNEZA.Keystone.UI;
using TMPro;
using UnityEngine;
using Model = BELNEZA.Client.Model;

namespace UI
{
	public class CharacterInfoPopupController : WindowController, IBattleInfoPopup, ITabsControllerListener
	{
		public enum PopupState : int
		{
			Description = 0,
			Stats = 1,
			StatusEffects = 2
		}
		
		public TabsController TabsController;
		
		public StatsDisplayController CharacterStatsDisplayController;
		public CharacterStatScrollview CharacterStatScrollViewController;
		public TextMeshProUGUI TabHeader;
		public TextMeshProUGUI InfoTabDescription;
		public Transform CardContainer;
		
		public GameObject TopBar;

		private ActorController _actorController;
		private Model.Character _character;

		private CharacterData _characterData;

		public RectTransform TabViewsGroup;
		public float BuyLayoutBotOffsetY;

		public GameObject BuyButton;
		public TextMeshProUGUI BuyButtonText;
		public CurrencyBoxWidget CurrencyGroup;

		private IGenericProduct _storeProduct;
		private Action<IGenericProduct> _buyAction;

		#region actorController
		public void Init(ActorController actor)
		{
			if (TopBar != null)
			{
				TopBar.SetActive(false);
			}
			_actorController = actor;
			// _actorController is assigned first because InitByCharacterBase checks it to decide
			// whether the status-effects tab has an actor to show.
			InitByCharacterBase(_actorController.CharacterBase);
		}
		#endregion
		
		public void InitByCharacterBase(Model.Character character)
		{
			_character = character;
			_characterData = _character.GetCharacterData();
			
			SetupCard(_character);

			if(IsHeroCharacter())
			{
				CharacterStatsDisplayController.SetStats((int)_character.Level ,_character.GetStatData().GetStatInfoList());
				InfoTabDescription.text = LocalizationManager.Instance.Localize("ID_CHARACTER_DESC_IN_DEPTH_"+_characterData.ClassType);
				TabsController.Init(this);
				if (_actorController == null)
				{
					// Without a live actor, as in the store or character-only views, there are no
					// status effects to list, so that tab is switched off.
					TabsController.ToggleTab((int)PopupState.StatusEffects, false);
				}
				else
				{
					CharacterStatScrollViewController.SetActorController(_actorController);
				}

				TabsController.ToggleTabsEnabled(true);
			}
			else
			{
				if (_actorController != null)
				{
					CharacterStatScrollViewController.SetActorController(_actorController);
				}
				// Non-hero characters open straight on the status-effects tab, with the tabs
				// disabled.
				TabsController.Init(this, (int)PopupState.StatusEffects);
				TabsController.ToggleTabsEnabled(false);
			}

			
		}

		private void SetupCard(Model.Character character)
		{
			string cardName = string.Empty;
			if(CharacterData.IsHeroCharacter(character.GetCharacterData().ClassType))
			{
				cardName = "UI/0.0_Global/Card_Hero";
			}
			else
			{
				cardName = "UI/ItemCards/EnemyCard";
			} 
			
			if (CardContainer != null)
			{
				// Each call parents a new card instance under CardContainer; nothing here removes
				// an earlier one.
				GameObject card = UIManager.LoadPrefab(cardName, true, true);
				if (card != null)
				{
					card.transform.SetParent(CardContainer, false);

					CharacterCard characterCard = card.GetComponent<CharacterCard>();
					characterCard.Init(character);
				}
			}
		}

		private bool IsHeroCharacter()
		{
			return CharacterData.IsHeroCharacter(_character.GetCharacterData().ClassType);
		}
		
		/// <summary>
		/// Only builds the card: the stored character, its data and the tabs are left as they are,
		/// and a null character does nothing.
		/// </summary>
		public void Init(Model.Character character)
		{
			if (character != null)
			{
				SetupCard(character);
			}
		}

		public void UpdateStatus()
		{
			CharacterStatScrollViewController.UpdateStatus();
		}

		public void OnTabBecameActive(int index)
		{
			// The tab index is cast straight to PopupState, so the tab order must be 0
			// description, 1 stats, 2 status effects.
			PopupState state = (CharacterInfoPopupController.PopupState)index;
			switch (state)
			{
				case PopupState.StatusEffects:
					UpdateStatus();
					break;
			}
			
			TabSelected(state);
		}

		public void OnTabEnterBackground(int index)
		{
		}
		
		private void TabSelected(PopupState state)
		{
			switch(state)
			{
				case PopupState.Description:
					TabHeader.text = _characterData.GetLocalizedName();
					break;
				case PopupState.Stats:
					TabHeader.text = LocalizationManager.Instance.Localize("ID_8_3_3_STATS");
					break;
				case PopupState.StatusEffects:
					TabHeader.text = LocalizationManager.Instance.Localize("ID_17_3_3_POPUP_COMPANION_STATUS_EFFECTS_TITLE");
					break;
				// Indexes outside the enum fall back to the character's name.
				default:
					TabHeader.text = _characterData.GetLocalizedName();
					break;
			}
		}

		public void InitStoreView(Model.Character character, IGenericProduct product, Action<IGenericProduct>  buyAction)
		{
			// Without a product there is nothing to sell, so the popup closes instead of opening.
			if (product == null)
			{
				Close();
				return;
			}

			_storeProduct = product;
			_buyAction = buyAction;
			
			// Runs before the layout switch; unless Init(ActorController) ran earlier,
			// _actorController is null here, so heroes lose the status-effects tab.
			InitByCharacterBase(character);
			
			ChangeToStoreLayout();
		}

		private void ChangeToStoreLayout()
		{
			if (TopBar != null)
			{
				TopBar.SetActive(true);
			}
			
			 if(TabViewsGroup != null)
			 {
				 Vector2 anchorMin = TabViewsGroup.anchorMin;
				 // Raising the bottom anchor to BuyLayoutBotOffsetY shortens the tab views from
				 // below, leaving room for the buy controls.
				 anchorMin.y = BuyLayoutBotOffsetY;
				 TabViewsGroup.anchorMin = anchorMin;
			 }
			
			// The currency box appears only for products priced in an in-game currency.
			if(Consumables.IsCurrency(_storeProduct.GenericProductCurrencyType) && CurrencyGroup!=null)
			{
				CurrencyGroup.gameObject.SetActive(true);
				CurrencyGroup.ShowUserCurrency(_storeProduct.GenericProductCurrencyType);
			}
			 
			if(BuyButton != null)
			{
				BuyButton.SetActive(true);
				if (BuyButtonText != null)
				{
					BuyButtonText.text = ProductsManager.Instance.FormatPrice(_storeProduct);
				}
            }
		}

		public void OnClickBuy()
		{
			// With no buy action the click is ignored and the popup stays open.
			if (_buyAction != null)
			{
				_buyAction.Invoke(_storeProduct);
				Close();
			}
		}
	}
}
