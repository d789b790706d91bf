/*
 * Drives one ability or companion card's visuals. Init adds mode-specific setup after the base
 * class runs, such as a rarity glow for GACHA or the equipped marker for DONATION_REQUEST.
 * SetUpStaticViewElements and RefreshViewElements override AbilityBase steps that fill in the
 * frame, name, level and progress bar. The refresh picks one of three layouts: locked, in progress
 * or max level. Bar work is handed to AbilityProgressBarController through its UpdateBar
 * coroutine. OnCardUpgrade chains the upgrade, regrow and power count-up animations through
 * callbacks, so each stage starts only after the previous one finishes.
 */
namespace UI
{
    using DG.Tweening;
    using System.Collections;
    using BELNEZA.Client.Model;
    using TMPro;
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// Manages the behavior for an individual Ability
    /// Card that is shown in the lineup card
    /// </summary>
    public class AbilityCardView : AbilityBase
    {
        /// <summary>
        /// Accumulated card count last shown on the progress bar
        /// </summary>
        internal int OldAccumulatedCards;

        /// <summary>
        /// Initialize Ability card
        /// </summary>
        public override void Init(ICard iCardData, CardMode cardMode)
        {
            // The base call comes first; the branches below read _cardMode, which this method
            // never sets itself.
            base.Init(iCardData, cardMode);

            if (_cardMode == CardMode.GACHA)
            {
                // In GACHA mode the state animator is switched off, so the clips the SetCardState
                // methods play are not animated, and the glow is shown tinted by GetRarityColor.
                _uiCardView.StateAnimator.enabled = false;

                if (_uiCardView.GlowImage != null)
                {
                    _uiCardView.GlowImage.enabled = true;
                    _uiCardView.GlowImage.color = GetRarityColor();
                }
            }
            else if (_cardMode == CardMode.DONATION_REQUEST)
            {
                if (iCardData.GetCardType() == ICardType.ABILITY)
                {
                    // An ability card belongs to one character, found by the card's lowercased
                    // Class(). The equipped marker shows when that character's Selected list holds
                    // the card id, and it is left unchanged if no character matches.
                    Character updatedCharacter = CharacterManager.Instance.FindCharacterById(iCardData.Class().ToLower());

                    if (updatedCharacter != null)
                    {
                        _uiCardView.EquippedContainer.SetActive(updatedCharacter.Selected.Contains(iCardData.Id()));
                    }
                }
                else if (iCardData.GetCardType() == ICardType.COMPANION)
                {
                    // A companion counts as equipped if any character lists it in
                    // SelectedCompanions, so the lists of all characters are merged before the
                    // lookup.
                    var allEquipped = new System.Collections.Generic.List<string>();

                    for (int i = 0; i < CharacterManager.Instance.Characters.Count; i++)
                    {
                        allEquipped.AddRange(CharacterManager.Instance.Characters[i].SelectedCompanions);
                    }

                    _uiCardView.EquippedContainer.SetActive(allEquipped.Contains(iCardData.Id()));
                }
            }
        }

        /// <summary>
        /// Set Up the static view elements
        /// </summary>
        protected override void SetUpStaticViewElements()
        {
            // The frame and ring sprites are replaced only when both the image slot and the path
            // exist; otherwise the prefab's sprite stays.
            if (_uiCardView.CardBackground != null && !string.IsNullOrEmpty(_iCardData.CardFramePath()))
            {
                _uiCardView.CardBackground.sprite = UIManager.LoadSprite(_iCardData.CardFramePath(), false, BELNEZA.AssetManager.AssetStorage.TEMPORARY);
            }

            if (_uiCardView.CardRing != null && !string.IsNullOrEmpty(_iCardData.CardRingPath()))
            {
                _uiCardView.CardRing.sprite = UIManager.LoadSprite(_iCardData.CardRingPath(), false, BELNEZA.AssetManager.AssetStorage.TEMPORARY);
            }

            _uiCardView.RarityGem.ToggleGlow(true);
            _uiCardView.CardNameText.text = GetCardName();
            base.SetUpStaticViewElements();
        }

        /// <summary>
        /// Refresh view elements that might have changed
        /// </summary>
        protected override void RefreshViewElements()
        {
            base.RefreshViewElements();

            // Hidden cards take the unlocked layout even while locked, showing the level and a
            // special-ability message in place of the bar text.
            if (_isUnlocked || _iCardData.IsHidden())
            {
                int level = _iCardData.Level();
                _uiCardView.LevelText.text = string.Format(LocalizationManager.Instance.Localize("ID_GLOBAL_LEVEL_NUM"), level);

                if (!IsMaxLevel())
                {
                    if (_cardMode == CardMode.STORE_POPUP)
                    {
                        // STORE_POPUP animates from the count shown last time: the bar is set to
                        // OldAccumulatedCards, the field is updated, then the bar grows to the
                        // current count. For example, with 3 shown before and 5 now out of 10
                        // required, the bar jumps to 3/10 and grows to 5/10. The text pulses
                        // because 5 differs from 10, and the next refresh starts from 5.
                        SetBar(OldAccumulatedCards, _requiredDuplicatesForNextLevel);
                        OldAccumulatedCards = _iCardData.Accumulated();
                        StartCoroutine(_uiCardView.AbilityProgressBar.UpdateBar(AbilityProgressBarController.BarOptions.Grow, _iCardData.Accumulated(), _requiredDuplicatesForNextLevel));

                        // if there are more to animate
                        if (_iCardData.Accumulated() != _requiredDuplicatesForNextLevel)
                        {
                            PlayTextPulse();
                        }
                    }
                    else if (_cardMode != CardMode.GACHA)
                    {
                        // GACHA mode does not touch the bar here; the other modes set it at once
                        // to the current count.
                        SetBar(_iCardData.Accumulated(), _requiredDuplicatesForNextLevel);
                    }

                    // The looping pulse follows IsCardUpgradeable in every mode except
                    // STORE_POPUP, where it is left as it is.
                    if (_cardMode != CardMode.STORE_POPUP)
                    {
                        if (IsCardUpgradeable())
                        {
                            _uiCardView.AbilityProgressBar.TogglePulseLoopAnimation(true);
                        }
                        else
                        {
                            _uiCardView.AbilityProgressBar.TogglePulseLoopAnimation(false);
                        }
                    }

                    if (!_iCardData.IsHidden())
                    {
                        _uiCardView.AbilityProgressBar.ToggleTextVisibility(true);
                        _uiCardView.NotFoundTxt.text = string.Empty;
                    }
                    else
                    {
                        _uiCardView.AbilityProgressBar.ToggleTextVisibility(false);
                        _uiCardView.NotFoundTxt.text = LocalizationManager.Instance.Localize("ID_ABILITY_SPECIAL");
                    }
                }
                else
                {
                    // At max level there is no next threshold, so the bar is filled and shows the
                    // raw count as x<count>; STORE_POPUP still pulses the text.
                    _uiCardView.NotFoundTxt.text = string.Empty;
                    _uiCardView.AbilityProgressBar.SetMaxLevel(_iCardData.Accumulated());

                    if (_cardMode == CardMode.STORE_POPUP)
                    {
                        PlayTextPulse();
                    }
                }
            }
            else
            {
                // Locked cards still show collected progress outside GACHA mode, but the count
                // text and level are hidden and the not-found message is shown.
                if (_cardMode != CardMode.GACHA)
                {
                    SetBar(_iCardData.Accumulated(), _requiredDuplicatesForNextLevel);
                }

                _uiCardView.AbilityProgressBar.ToggleTextVisibility(false);
                _uiCardView.LevelText.text = string.Empty;
                _uiCardView.NotFoundTxt.text = LocalizationManager.Instance.Localize("ID_ABILITY_NOT_FOUND");
            }
        }

        /// <summary>
        /// Play text pulse animation
        /// </summary>
        private void PlayTextPulse()
        {
            // Stopping first restarts the add clip even if it is already playing, so each call
            // gives a fresh pulse with its sound.
            AudioManager.Instance.PlayFromAudioBank("ui_fx_progress_bar");
            _uiCardView.AbilityProgressBar.BarTextAnimator.Stop();
            _uiCardView.AbilityProgressBar.BarTextAnimator.Play("ProgressionTextGroupAdd");
        }

        /// <summary>
        /// Sets the progress bar
        /// </summary>
        protected void SetBar(int accumulated, int required)
        {
            // Set mode applies the fill at once; the pulse loop then follows IsCardUpgradeable, so
            // callers need not toggle it again.
            StartCoroutine(_uiCardView.AbilityProgressBar.UpdateBar(AbilityProgressBarController.BarOptions.Set, accumulated, required));

            if (IsCardUpgradeable())
            {
                _uiCardView.AbilityProgressBar.TogglePulseLoopAnimation(true);
            }
            else
            {
                _uiCardView.AbilityProgressBar.TogglePulseLoopAnimation(false);
            }
        }

        public override void Refresh()
        {
            base.Refresh();
        }

        /// <summary>
        /// Each card state maps to one fixed clip on StateAnimator; SetCardStateNew also turns on
        /// the new-card marker through ToggleNewState.
        /// </summary>
        protected override void SetCardStateActive()
        {
            _uiCardView.StateAnimator.Play("AbilityCard01Active");
        }

        protected override void SetCardStateInactive()
        {
            _uiCardView.StateAnimator.Play("AbilityCard01NotObtained");
        }

        protected override void SetCardStateNew()
        {
            ToggleNewState(true);
            _uiCardView.StateAnimator.Play("AbilityCard01New");
        }

        protected override void SetCardStateUpgradeable()
        {
            _uiCardView.StateAnimator.Play("AbilityCard01Upgrade");
        }

        /// <summary>
        /// The upgrade runs as a callback chain. The bar plays its upgrade clip and drains, then
        /// onUpgradeComplete runs. Next the bar grows to the next threshold, or fills at max level.
        /// Finally the card is updated, onCardUpdated runs and the power number counts up from the
        /// previous level's value. If the card has no progress bar, nothing happens and neither
        /// callback runs.
        /// </summary>
        public void OnCardUpgrade(ICard ability, System.Action onUpgradeComplete, System.Action onCardUpdated)
        {
            if (_uiCardView.AbilityProgressBar != null)
            {
                StartCoroutine(_uiCardView.AbilityProgressBar.UpdateBar(AbilityProgressBarController.BarOptions.Upgrade, ability.Accumulated(), ability.GetRequiredDuplicatesForRarity(ability.Level() + 1), () =>
                {
                    onUpgradeComplete();

                    if (!IsMaxLevel())
                    {
                        // These arguments are read when the drain finishes, after
                        // onUpgradeComplete, so the required count uses whatever Level() returns
                        // at that point.
                        StartCoroutine(_uiCardView.AbilityProgressBar.UpdateBar(AbilityProgressBarController.BarOptions.Grow, ability.Accumulated(), ability.GetRequiredDuplicatesForRarity(ability.Level() + 1), () =>
                        {
                            OnCardUpdate(ability);
                            onCardUpdated();
                            StartCoroutine(AnimatePowerValue(_iCardData.GetPowerForPreviousLevel(), _initialPowerValue));
                        }));
                    }
                    else
                    {
                        // Max-level branch: the message is cleared and the bar filled, showing
                        // x<count> instead of a threshold.
                        _uiCardView.NotFoundTxt.text = string.Empty;

                        _uiCardView.AbilityProgressBar.GrowToMaxLevel(_iCardData.Accumulated(), () =>
                        {
                            OnCardUpdate(ability);
                            onCardUpdated();
                            StartCoroutine(AnimatePowerValue(_iCardData.GetPowerForPreviousLevel(), _initialPowerValue));
                        });
                    }
                }));
            }
        }

        /// <summary>
        /// Animate the power value. 
        /// </summary>
        /// <remarks>Cant animate value text for type, so not using timer.</remarks>
        private IEnumerator AnimatePowerValue(int startAmount, int targetAmount)
        {
            // The returned int is used as the index inside the currency sprite tag written below.
            int abilityTypeIcon = _iCardData.PowerInlineIconPath();
            float difference = targetAmount - startAmount;
            int multiplier = 1;

            // Caps the count-up at about 30 steps. From 100 to 250 the difference is 150, so the
            // value rises by 5 per step over 30 steps; gaps of 30 or less step by 1.
            if (difference > 30f)
            {
                multiplier = Mathf.CeilToInt(difference / 30f);
            }

            while (startAmount < targetAmount)
            {
                startAmount += multiplier;
                startAmount = Mathf.Clamp(startAmount, 0, targetAmount);

                if (_uiCardView.PowerText != null)
                {
                    _uiCardView.PowerText.text = string.Format("<sprite=\"currency\" index={0}>", abilityTypeIcon) + " " + Mathf.Abs(startAmount).ToString();
                }

                // Each step waits 1/difference seconds whatever the step size. In the 150-point
                // example each step waits about 1/150 s, while a 10-point gap takes 10 steps of
                // 0.1 s.
                yield return new WaitForSeconds(1.0f / difference);
            }

            // After the loop, the final text comes from UpdatePowerText rather than the last
            // formatted value.
            UpdatePowerText(null);
        }

        /// <summary>
        /// Replaces the bar with HideProgressBarObj, forces the active state clip and writes the
        /// level; any bar piece that is missing is skipped.
        /// </summary>
        public void SetHiddenProgressBarView()
        {
            if (_uiCardView.AbilityProgressBar != null)
            {
                _uiCardView.AbilityProgressBar.ArrowIcon.gameObject.SetActive(false);
                _uiCardView.AbilityProgressBar.gameObject.SetActive(false);
            }

            if (_uiCardView.HideProgressBarObj != null)
            {
                _uiCardView.HideProgressBarObj.SetActive(true);
            }

            SetCardStateActive();
            _uiCardView.LevelText.text = string.Format(LocalizationManager.Instance.Localize("ID_GLOBAL_LEVEL_NUM"), _iCardData.Level());
        }

        public AbilityProgressBarController GetAbilityProgressBar()
        {
            return _uiCardView.AbilityProgressBar;
        }

        /// <summary>
        /// Shows the inventory badge as x&lt;amount&gt;; either the container or the text may be
        /// absent.
        /// </summary>
        public void ShowInventoryCount(int amount)
        {
            if (_uiCardView.InventoryCountObj != null)
            {
                _uiCardView.InventoryCountObj.SetActive(true);
            }

            if (_uiCardView.InventoryCountTxt != null)
            {
                _uiCardView.InventoryCountTxt.text = "x" + amount.ToString();
            }
        }

        public void OverridePowerText(string text) { }
    }
}
