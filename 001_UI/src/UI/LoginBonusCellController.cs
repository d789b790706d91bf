/*
 * Renders one login-bonus tier as a card. Init stores a Config, picks one of four looks
 * (claimable, in progress, claimed, locked) and rebuilds the reward card prefab beneath it. The
 * component serves both the daily window's bonus card and the reward-list popup's cells. In the
 * daily window, showDelta shows remaining days and PlayDayUpAnimation steps the count up by one.
 * SetText picks between the progress box, the delta group and the claim text, so only one of them
 * is active.
 */
using System.Collections;
using System.Collections.Generic;
using static BELNEZA.AssetManager;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client.Model;
using BELNEZA.Keystone;
using BELNEZA.Keystone.UI;
using TMPro;
using UnityEngine;

namespace UI
{
    public class LoginBonusCellController : ScrollViewCell
    {
        #region Serialized Fields
        [SerializeField]
        private TextMeshProUGUI _LoginBonusHeader;
        [SerializeField]
        private Transform _CardContainer;
        [SerializeField]
        private TextMeshProUGUI _DaysRequiredText;
        [SerializeField]
        private GameObject _IconLock;
        [SerializeField]
        private TextMeshProUGUI _ProgressText;
        [SerializeField]
        private TextMeshProUGUI _ClaimText;
        [SerializeField]
        private GameObject _ClaimableGlow;
        [SerializeField]
        private GameObject _CurrentBackground;
        [SerializeField] 
        private GameObject _DeltaGroup;
        [SerializeField]
        private TextMeshProUGUI _DeltaText;
        [SerializeField]
        private Animation _DayTextAnimator;
        #endregion

        /// <summary>
        /// Instance of the reward card prefab; destroyed and recreated on every non-null Init, and
        /// destroyed on a null Init.
        /// </summary>
        private GameObject _cardObject;

        /// <summary>
        /// Last non-null config passed to Init; a null Init leaves it unchanged, so IsClaimable and
        /// ToggleInput keep using it.
        /// </summary>
        private Config _currentConfig;

        /// <summary>
        /// Config saved by ResetForDayUpAnimation and restored when the day-up animation ends.
        /// </summary>
        private Config _originalConfig;

        /// <summary>
        /// Stored by Init and reused when the animation re-inits, so the delta display carries
        /// through.
        /// </summary>
        private bool _showDelta;

        /// <summary>
        /// Shows the card as it was a day earlier: same reward and requirement, CurrentDay one
        /// lower and no claim, so 6/7 becomes 5/7. Only the current reward tier is rewound.
        /// </summary>
        private void ResetForDayUpAnimation(){
            _originalConfig = _currentConfig; 
            if(_originalConfig != null && _originalConfig.CurrentReward){
                var config = new Config();
                config.Item = _originalConfig.Item;
                config.CurrentDay = _originalConfig.CurrentDay - 1;
                config.RequiredDays = _originalConfig.RequiredDays;
                config.CurrentReward = _originalConfig.CurrentReward;
                config.ShowClaim = false;

                Init(config, _showDelta);
            }
        }

        public void PlayDayUpAnimation(){
            ResetForDayUpAnimation();
            StartCoroutine(DayUpRoutine());
        }

        private IEnumerator DayUpRoutine(){
            // After a one-second delay the original config is restored, after the day-text
            // animation finishes if one is assigned, so the count visibly steps up.
            yield return new WaitForSeconds(1.0f);
       
            if(_DayTextAnimator != null){
                StartCoroutine(_DayTextAnimator.PlayWithCallback(() => {
                    Init(_originalConfig, _showDelta);
                }));
            }
            else{
                Init(_originalConfig, _showDelta);
            }
        }

        public void Init(Config config, bool showDelta = false)
        {
            _showDelta = showDelta;

			if(_DaysRequiredText != null){
				// The days-required text is shown only for a real config.
				_DaysRequiredText.gameObject.SetActive(!(config == null));
			}

            // A null config shows the claimed look with the generic header and no card.
            if(config == null){
                SetClaimed();
                if(_LoginBonusHeader != null){
                    _LoginBonusHeader.text = LocalizationManager.Instance.Localize("ID_24_DAILYLOGIN_LOGINBONUS");
                }
                if(_cardObject != null){
                    Destroy(_cardObject);
                }
                return;
            }

            _currentConfig = config;

			if(_LoginBonusHeader != null){
				_LoginBonusHeader.text = string.Format(LocalizationManager.Instance.Localize("ID_24_DAILYLOGIN_BONUS_HEADER"), config.RequiredDays);
			}            

            if(_DaysRequiredText != null){
                _DaysRequiredText.text = string.Format(LocalizationManager.Instance.Localize("ID_24_DAILYLOGIN_DAYS_REQUIRED"), config.RequiredDays);
            }

            // The current tier is claimable or in progress regardless of counts. Other tiers are
            // claimed once CurrentDay reaches RequiredDays and locked otherwise; with 10 days, a
            // 7-day tier is claimed and a 14-day tier is locked.
            if (_currentConfig.CurrentReward && _currentConfig.ShowClaim)
            {
                SetClaimable();
            }
            else if (_currentConfig.CurrentReward && !_currentConfig.ShowClaim)
            {
                SetInProgress();
            }
            else if (_currentConfig.CurrentDay >= _currentConfig.RequiredDays)
            {
                SetClaimed();
            }
            else
            {
                SetLocked();
            }

            // The card is rebuilt after the state so SetupCard reads the new _currentConfig.
            SetupCard();
        }

        private void SetClaimable(){
            ShowGlow(true);
            ShowLock(false);
            ToggleCurrentBackground(true);
            SetText(LocalizationManager.Instance.Localize("ID_24_DAILYLOGIN_READYTOCLAIM"), false);
        }

        private void SetClaimed(){
            ShowGlow(false);
            ShowLock(false);
            ToggleCurrentBackground(false);
			SetText(LocalizationManager.Instance.Localize("ID_24_3_CLAIMED_TEXT"), false);
        }

        private void SetInProgress(){
            ShowGlow(false);
            ShowLock(false);
            ToggleCurrentBackground(true);

            var text = string.Empty;
            if(_showDelta){
                // Example: RequiredDays 7 and CurrentDay 5 give "2" with delta on and "5/7"
                // without.
                text = (_currentConfig.RequiredDays - _currentConfig.CurrentDay).ToString();
            }
            else{
                text = _currentConfig.CurrentDay + "/" + _currentConfig.RequiredDays;
            }
            SetText(text, false);
        }

        private void SetLocked(){
            ShowGlow(false);
            ShowLock(true);
            ToggleCurrentBackground(false);
            SetText(string.Format(LocalizationManager.Instance.Localize("ID_24_DAILYLOGIN_DAYS"), _currentConfig.RequiredDays), true);
        }

        private void ToggleTextObject(TextMeshProUGUI textMesh, bool enable){
            if(textMesh != null){
                textMesh.gameObject.SetActive(enable);
            }
        }

        private void SetText(string text, bool useProgressBox){
            // Set progress text
            if(useProgressBox){
                if(_DeltaGroup != null){
                    _DeltaGroup.SetActive(false);
                }
                ToggleTextObject(_ProgressText, true);
                ToggleTextObject(_ClaimText, false);
                if(_ProgressText != null){
                    _ProgressText.text = text;
                }
            }
                // Set claim text and turn progress off, or do delta.
            else{
                // The delta group is used only while days remain; at zero or below, as on a
                // ready-to-claim tier, the claim text shows instead.
                if(_currentConfig != null && _showDelta && (_currentConfig.RequiredDays - _currentConfig.CurrentDay) > 0){
                    if(_DeltaGroup != null){
                        _DeltaGroup.SetActive(true);
                    }
                    ToggleTextObject(_ProgressText, false);
                    ToggleTextObject(_ClaimText, false);
                    if(_DeltaText != null){
                        _DeltaText.text = text;
                    }
                }
                else{
                    if(_DeltaGroup != null){
                        _DeltaGroup.SetActive(false);
                    }
                    ToggleTextObject(_ProgressText, false);
                    ToggleTextObject(_ClaimText, true);
                    if(_ClaimText != null){
                        _ClaimText.text = text;
                    }
                }
            }
        }

        private void ShowLock(bool show){
            if(_IconLock != null){
                _IconLock.SetActive(show);
            }
        }

        private void ShowGlow(bool show){
            if(_ClaimableGlow != null){
                _ClaimableGlow.SetActive(show);
            }
        }

        public bool IsClaimable(){
            if(_currentConfig != null){
                // True only for the current tier with ShowClaim set; false before any config
                // arrives.
                return _currentConfig.CurrentReward && _currentConfig.ShowClaim;
            }
            return false;
        }

        public void Claim(){
            // Changes only the visuals; the stored config, and so IsClaimable, stays as it was.
            SetClaimed();
        }

        public void ToggleCurrentBackground(bool visible)
        {
            if(_CurrentBackground != null){
                _CurrentBackground.SetActive(visible);
            }
        }

        public void ToggleInput(bool allowInput)
        {
			// Reads _currentConfig.Item and _cardObject directly, so it expects SetupCard to have
			// run. Ability and companion cards use AbilityCardButton, and other types use the
			// treasure widget.
			Consumables.Types consumableType = _currentConfig.Item.ConsumableType();
			if(consumableType == Consumables.Types.Ability || consumableType == Consumables.Types.Companion){
                var cardButton = _cardObject.GetComponent<AbilityCardButton>();
                cardButton.AllowInput(allowInput);
            }
            else{
                var treasureController = _cardObject.GetComponent<TreasureSummaryWidgetController>();
                treasureController.SetInteractable(allowInput);
            }
        }

        /// <summary>
        /// Loads the card prefab for the item's consumable type and ID into temporary asset
        /// storage, and parents it keeping its local layout.
        /// </summary>
        private void SetupCard(){
            if(_cardObject != null){
                Destroy(_cardObject);
            }

            Consumables.Types consumableType = _currentConfig.Item.ConsumableType();
			_cardObject = UIManager.LoadPrefab(CardPrefabsHelper.GetCardPrefabPathForConsumable(consumableType, _currentConfig.Item.GetID()), true, true, AssetStorage.TEMPORARY);
			_cardObject.transform.SetParent(_CardContainer, false);

			if (consumableType == Consumables.Types.Ability)
            {
                var cardButton = _cardObject.GetComponent<AbilityCardButton>();
                // Uses the player's own ability when owned, otherwise a new one carrying just the
                // ID.
                var ca = CharacterManager.Instance.GetAbilityFromCharacterById(_currentConfig.Item.GetID());
                if(ca == null){
                    ca = new Ability();
                    ca.Id = _currentConfig.Item.GetID();
                }

                // For the current tier, the card shows a value rebuilt at the same level with the
                // count before this reward: accumulated 12 and quantity 5 show 7, while
                // accumulated 3 and quantity 5 clamp to 0.
                if (_currentConfig.CurrentReward){
                    var raw = Ability.ValueOf(ca.GetAbilityData(), (int) ca.Level);
                    raw.Accumulated = ca.Accumulated - _currentConfig.Item.GetQuantity();
                    if(raw.Accumulated < 0){
                        raw.Accumulated = 0;
                    }
                    ca = raw;
                }

                cardButton.HidePopupExtras(true);
                cardButton.Init(ca, AbilityBase.CardMode.BATTLE);
                cardButton.ShowInventoryCount(_currentConfig.Item.GetQuantity());
            } 
			else if(consumableType == Consumables.Types.Companion)
			{
				var cardButton = _cardObject.GetComponent<AbilityCardButton>();
				var ca = CharacterManager.Instance.GetPlayerCompanionById(_currentConfig.Item.GetID());
				if(ca == null){
					ca = new Companion();
					ca.ID = _currentConfig.Item.GetID();
				}

				// Companions follow the same before-reward adjustment as abilities.
				if (_currentConfig.CurrentReward){
					var raw = Companion.ValueOf(ca.GetCompanionData(), (int) ca.Level);
					raw.Accumulated = ca.Accumulated - _currentConfig.Item.GetQuantity();
					if(raw.Accumulated < 0){
						raw.Accumulated = 0;
					}
					ca = raw;
				}

				cardButton.HidePopupExtras(true);
				cardButton.Init(ca, AbilityBase.CardMode.BATTLE);
				cardButton.ShowInventoryCount(_currentConfig.Item.GetQuantity());
				
			}
            else
            {
                // Other consumable types use the treasure summary widget, whose built-in amount
                // object is hidden in favour of ShowQuantity.
                var treasureController = _cardObject.GetComponent<TreasureSummaryWidgetController>();
                treasureController.AmountObject.SetActive(false);
                var config = new TreasureSummaryController.TreasureConfig();
                config.Treasure = _currentConfig.Item;
                config.Count = _currentConfig.Item.GetQuantity();
                treasureController.Init(config);
                treasureController.SetSmallDescriptionText();
                treasureController.ShowQuantity(true);
                treasureController.SetInteractable(true);
                treasureController.PopupHideExtras = true;
            }
        }

        /// <summary>
        /// Item is the tier's first reward consumable, CurrentDay holds the user's total logins,
        /// CurrentReward marks the highlighted tier and ShowClaim makes it claimable.
        /// </summary>
        public class Config
        {
            public IConsumable Item;
            public int CurrentDay;
            public int RequiredDays;
            public bool CurrentReward;
            public bool ShowClaim;
        }
    }
}
