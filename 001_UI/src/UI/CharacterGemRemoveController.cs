/*
 * Drives the window that removes a gem from a character. Init shows the gem as a card along with
 * the localized removal cost. RemoveGem sends the removal directly when the player has enough soft
 * currency; otherwise it opens an upsell popup that runs the same removal on confirm. The request
 * shows a throbber and closes the window when the answer arrives.
 */
namespace UI
{
	using System;
	using BELNEZA.Client;
	using BELNEZA.Client.Gamedata;
	using BELNEZA.Keystone.UI;
	using UnityEngine;

	public class CharacterGemRemoveController : WindowController
	{
		[UnityEngine.SerializeField] public ButtonBaseController RemoveButton;
		[UnityEngine.SerializeField] public TMPro.TextMeshProUGUI Cost;
		[UnityEngine.SerializeField] public Transform CardContainer;

		private BELNEZA.Client.Model.Character _character;
		private GemData _gem;
		private Action _onRemove;

		public void Init(BELNEZA.Client.Model.Character character, GemData gem, Action onRemove)
		{
			_character = character;
			_gem = gem;
			_onRemove = onRemove;
			
			// Gem Card
			GameObject cardPrefab = UIManager.LoadPrefab(CardPrefabsHelper.GetCardPrefabPathForConsumable(_gem.ConsumableType(), _gem.GetID()));

			if(cardPrefab != null)
			{
				cardPrefab.transform.SetParent(CardContainer.transform, false);
				TreasureSummaryWidgetController widget = cardPrefab.GetComponent<TreasureSummaryWidgetController>();

				if(widget != null)
				{
					widget.Init(new TreasureSummaryController.TreasureConfig(_gem));
				}
			}
			
			// Cost of removing
			Cost.text = string.Format(LocalizationManager.Instance.Localize("ID_BUTTON_REMOVEGEM"), gem.RemoveCost);
		}

		public void RemoveGem()
		{
			// Only soft currency is checked: a cost of 500 with 300 owned goes to the upsell path.
			if(ClientManager.Instance.UserStat.SoftCurrency >= _gem.RemoveCost)
			{
				RemoveSelectedGem();
			}
			else
			{
				// The popup receives RemoveCost cast to int, and its confirm callback runs the
				// same removal request.
				UpsellPopupController popUp = WindowsManager.Instance.OpenWindow("UI/9.0_Store/9.5.3_Upsell", UILayer.POPUP).GetComponent<UpsellPopupController>();
				popUp.Init(UpsellPopupController.UpsellState.UseOtherCurrency, false, (int)_gem.RemoveCost, () =>
				{
					// Remove gem
					RemoveSelectedGem();
				});
			}
		}

		private void RemoveSelectedGem()
		{
			WindowsManager.ShowThrobber();
			// The window closes and the throbber hides on both success and error. _onRemove runs
			// only when err is null.
			CharacterManager.Instance.RemoveGem(_character, _gem.ID, (err) =>
			{
				Close();
				WindowsManager.HideThrobber();

				if(err == null)
				{
					if(_onRemove != null)
					{
						_onRemove();
					}
				}
			});
		}
	}
}
