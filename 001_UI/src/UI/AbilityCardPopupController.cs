/*
 * Extends the card popup with two tabs: the card description and a list of places the ability can
 * be obtained. A pip shows how many of those places have a free drop. Init resets to the
 * description tab, and in LOADOUT and PRE_BATTLE modes it builds the location list at once so the
 * pip is filled. In other modes the list is built the first time the location tab opens. Each tab
 * switch swaps the visible view, the currency shown (soft currency or PVE energy) and the
 * highlighted button. The preview and shop layouts hide the tab group.
 */
using UnityEngine;
using UnityEngine.UI;
using BELNEZA.Client;
using BELNEZA.Client.Model;
using BELNEZA.Events;
using BELNEZA.Keystone.UI;
using System;
using TMPro;
using static BELNEZA.AssetManager;

namespace UI {
    public class AbilityCardPopupController : CardPopupController {
        public enum PopupState {
            Description,
            Location,
        }

        public GameObject TabButtonsGroup;
        public ButtonBaseController DescriptionTabButton;
        public ButtonBaseController LocationTabButton;
        public GameObject DescriptionView;
        public AbilityCardLocationsController CardLocationsController;
        
        public GameObject PipObject;
        public TextMeshProUGUI PipText;
        
        private PopupState _currentPopupState;
        
        private Ability _ability;
        
        public override void Init(ICard cardData, bool battleMode, Action<ICard> onUpdated, AbilityBase.CardMode cardMode = AbilityBase.CardMode.PREVIEW) {
            _currentPopupState = PopupState.Description;
            // Null when the card is not an Ability, and the location list then receives null.
            _ability = cardData as Ability;
            
            // The highlight is set before base.Init, so the tabs already show the description
            // state during base initialization.
            HighlightSelectedTabButton();
            base.Init(cardData, battleMode, onUpdated, cardMode);
            
            if (cardMode == AbilityBase.CardMode.LOADOUT || cardMode == AbilityBase.CardMode.PRE_BATTLE) {
                CardLocationsController.Init(_ability, this);
            }
        }
        
        public void ToggleTabGroup(bool state) {
            if (TabButtonsGroup != null) {
                TabButtonsGroup.SetActive(state);
            }
        }

        protected override void ChangeToPreviewLayout()
        {
            base.ChangeToPreviewLayout();

            ToggleTabGroup(false);
        }

        public void OnClickTabDescriptionButton() {
            // Clicking the tab that is already active does nothing.
            if (_currentPopupState != PopupState.Description) {
                _currentPopupState = PopupState.Description;

                CardLocationsController.gameObject.SetActive(false);

                CurrencyAmount.text = ClientManager.Instance.UserStat.SoftCurrency.ToString();
                // The icon is swapped only when both it and the soft-currency sprite exist, while
                // the amount text is always updated.
                if (CurrencyTypeIcon != null && _softCurrencySprite != null) {
                    CurrencyTypeIcon.sprite = _softCurrencySprite;
                }

                HighlightSelectedTabButton();

                DescriptionView.SetActive(true);

                RefreshUpgradeButtonState();
            }
        }

        public void OnClickTabLocationButton() {
            if (_currentPopupState != PopupState.Location) {
                _currentPopupState = PopupState.Location;

                DescriptionView.SetActive(false);

                // The first visit builds the list. Later visits mark the ScrollView dirty so its
                // cells refresh.
                if (!CardLocationsController.IsInitialized()) {
                    CardLocationsController.Init(_ability, this);
                }
                else
                {
                    CardLocationsController.ScrollView.SetDirty();
                }

                // This tab shows remaining PVE energy, which is what campaign nodes cost.
                CurrencyAmount.text = ClientManager.Instance.UserStat.PVE.EnergyLeft().ToString();
                if (CurrencyTypeIcon != null && _pveCurrencySprite != null) {
                    CurrencyTypeIcon.sprite = _pveCurrencySprite;
                }

                HighlightSelectedTabButton();

                CardLocationsController.gameObject.SetActive(true);
            }
        }

        void HighlightSelectedTabButton() {
            // Both tab buttons must be assigned, or no highlight is changed.
            if(LocationTabButton == null || DescriptionTabButton == null)
            {
                return;
            }

            if (_currentPopupState == PopupState.Description) {
                LocationTabButton.SetState(ButtonState.IDLE);
                DescriptionTabButton.SetState(ButtonState.SELECTED);
            } else {
                DescriptionTabButton.SetState(ButtonState.IDLE);
                LocationTabButton.SetState(ButtonState.SELECTED);
            }
        }

        public void SetPip(int notificationsCount) {
            if(PipObject != null)
            {
                // Zero or a negative count hides the pip, and a count of 2 shows "2". PipText is
                // written whenever the pip is shown.
                if(notificationsCount <= 0)
                {
                    PipObject.SetActive(false);
                }
                else
                {
                    PipObject.SetActive(true);
                    PipText.text = notificationsCount.ToString();
                }
            }
        }

        protected override void ChangeToShop()
        {
            base.ChangeToShop();

            // The shop layout hides the tabs, as the preview layout does.
            ToggleTabGroup(false);
        }
    }
}
