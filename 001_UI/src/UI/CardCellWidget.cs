/*
 * A scroll-list cell that shows a card's rarity gem, icon, frame and either its level or a
 * quantity, and on click opens the ability or companion popup for that card. Init stores the card
 * and options that OnClick later reads, so it must run before any click.
 */
using UnityEngine;
using UnityEngine.UI;
using static BELNEZA.AssetManager;
using BELNEZA.Keystone.UI;

namespace UI
{
	public class CardCellWidget : ScrollViewCell
	{
		public AbilityRarityGem RarityGem;

		public Image Icon;

		public Image Frame;

        public TMPro.TextMeshProUGUI LevelText;

        public GameObject LabelGroup;

		ICard _data = null;
		Button _button = null;

		private bool _showProgress;

		/// <summary>
		/// A quantity of zero or less shows the localized level; a positive one shows a count, e.g.
		/// quantity 3 displays x3.
		/// </summary>
		public void Init(ICard data, bool showProgress = true, int quantity = -1)
		{
			_showProgress = showProgress;
			_button = GetComponent<Button>();
			_data = data;

			RarityGem.Init(_data.Rarity());
			Icon.sprite = UIManager.LoadSprite(_data.IconPath(), true, AssetStorage.TEMPORARY);
            if (Frame != null)
            {
                Frame.sprite = UIManager.LoadSprite(_data.ButtonFramePath(), false, AssetStorage.TEMPORARY);
            }
            if (LevelText != null) {
                if (quantity <= 0) { //show level
                    LevelText.text = string.Format(LocalizationManager.Instance.Localize("ID_GLOBAL_LEVEL_NUM"), _data.Level());
                } else {
                    LevelText.text = "x" + quantity;
                }
            }
		}

        public void ToggleLabel(bool visible) {
            if (LabelGroup != null) {
                LabelGroup.SetActive(visible);
            }
        }

        public void SetInteractable(bool interactable)
        {
            if(_button != null)
            {
                _button.interactable = interactable;
            }
        }

		/// <summary>
		/// Card types other than ABILITY open the companion view; the popup is always told the card
		/// is owned and gets OnUpdated as its refresh callback.
		/// </summary>
		public void OnClick()
		{
			GameObject window = null;
			if (_data.GetCardType() == ICardType.ABILITY)
			{
                window = WindowsManager.Instance.OpenWindow("UI/7.0_Abilities/7.3.1_CardView", UILayer.POPUP);
            }
			else
			{
                window = WindowsManager.Instance.OpenWindow("UI/7.0_Abilities/17.3.3_CompanionCardView", UILayer.POPUP);
            }

            CardPopupController controller = window.GetComponent<CardPopupController>();

            bool isAlreadyOwned = true;
            bool showTabGroup = false;

            controller.Init(_data, isAlreadyOwned, OnUpdated, AbilityBase.CardMode.BATTLE);
            AbilityCardPopupController cardController = (controller as AbilityCardPopupController);
            if (cardController != null) {
                cardController.ToggleTabGroup(showTabGroup);
            }
            if (_showProgress == false)
            {
                controller.AbilityCardView.SetHiddenProgressBarView();
            }
		}

		/// <summary>
		/// Re-runs Init with default arguments, so after an update the cell shows progress again
		/// and displays the level even if it first showed a quantity.
		/// </summary>
		private void OnUpdated(ICard card)
		{
			Init(card);
		}
	}
}
