/*
 * Shows one ability card in a popup window. Init instantiates a card view prefab into
 * CardContainer, fills in the description, class name and rarity widgets, and then picks a layout
 * from the card mode: upgrade controls for UPGRADE and PRE_BATTLE, buy buttons for STORE and
 * STORE_POPUP, and a trimmed preview for every other mode. An upgrade goes through PreUpgrade and
 * then an asynchronous LevelUp or LevelUpAll call on the card data. On success, UpgradeCallback
 * chains analytics, an XP callout and an animator trigger into the view's upgrade animation, which
 * finally calls OnCardUpdated to rebuild the buttons and release input. The _upgrading flag, the
 * window input block and the saved _lastState button state are shared along this chain. Shop data
 * is bound after Init through SetProduct, SetPrismProduct or RefreshShopPopup, which store the
 * callbacks that the buy buttons invoke.
 */
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;
using static BELNEZA.AssetManager;
using TMPro;
using BELNEZA.Client;
using BELNEZA.Client.Model;
using BELNEZA.Events;
using BELNEZA.Keystone;
using BELNEZA.Keystone.UI;

namespace UI
{
    public class CardPopupController : WindowController
    {
        public Transform CardContainer;
        public TextMeshProUGUI CardTargetType;
        public TextMeshProUGUI CardRarity;
        public Image CardRarityBanner;
        public AbilityRarityGem CardRarityGem;
        public Animator TransitionAnimator;
        public GameObject CurrencyGroup;
        public TextMeshProUGUI CurrencyAmount;
        public Image CurrencyTypeIcon;
        public TextMeshProUGUI CharacterName;
        public GameObject WarningGroup;
        public TextMeshProUGUI WarningText;
        public TextMeshProUGUI CardDescription;
        public RectTransform DescriptionContainer;
        /// <summary>
        /// Written into DescriptionContainer.anchorMin.y by the preview layout, so it is a
        /// normalized anchor fraction of the parent's height.
        /// </summary>
        public float DescriptionBotOffset;
        /// <summary>
        /// Deactivated by ChangeToPreviewLayout; null entries are skipped, but the array itself
        /// must be assigned or that method throws.
        /// </summary>
        public GameObject[] ObjsToHideInPreview;
        public ButtonBaseController UpgradeButton;
        public TextMeshProUGUI UpgradeButtonText;
        public Animation TextCalloutAnimator;
        public TextMeshProUGUI TextCallout;
        public FXUIOriginController XpFXOrigin;
        public FXUIController PopupFXController;
        public CardPopupButtonsController BottomButtonsController;
        public GameObject BackButton;
        public GameObject TopBar; // Only active when not in batle mode
        public CurrencyBoxWidget CurrencyBox;

        /// <summary>
        /// Loaded in Init only for the UPGRADE and PRE_BATTLE modes.
        /// </summary>
        protected Sprite _softCurrencySprite;
        protected Sprite _pveCurrencySprite;

        /// <summary>
        /// Set by PreUpgrade and cleared either by a failed level-up callback or at the end of
        /// OnCardUpdated; while it is true, OnClickClose returns without closing.
        /// </summary>
        protected bool _upgrading;
        /// <summary>
        /// Set in UpgradeCallback when the player's level after the upgrade is higher than the
        /// level captured before it; it chooses between the XP callout and the team level-up popup.
        /// </summary>
        protected bool _leveledUp; // should animate up or not

        protected ICard _cardData;
        /// <summary>
        /// Invoked with the card in StartCardUpgrade without a null check, so callers of Init must
        /// pass a delegate whenever an upgrade can be started.
        /// </summary>
        protected System.Action<ICard> _onCardDataUpdated;
        protected AbilityCardView _cardController;
        protected string _charLocalizedName;

        protected const string TRIGGER_LEVEL_UP_IN = "LevelUpIn";
        protected const string TRIGGER_LEVEL_UP_OUT = "LevelUpOut";

        /// <summary>
        /// Highest card level reachable right now, as computed by CalculateMaxLevelUpgrade; it
        /// equals the current level when no step is affordable in duplicates.
        /// </summary>
        protected int _maxLevelUpgradeable;
        /// <summary>
        /// Sum of UpgradeEssenceCost for every level between the current level and
        /// _maxLevelUpgradeable; shown on the upgrade-all button and checked against the balance.
        /// </summary>
        protected int _maxLevelUpgradeCost;

        /// <summary>
        /// Save upgrade button state when changing
        /// </summary>
        private ButtonState _lastState;

        /// <summary>
        /// Flag for card popup setup where we do not want to play any animations.
        /// </summary>
        internal bool HideExtras;

        #region Properties

        public AbilityCardView AbilityCardView
        {
            get { return _cardController; }
        }
        #endregion

        /// <summary>
        /// The card data and callback are stored first because the setup methods and UpdatePopup
        /// read them. The card view is created before any layout step, since UpdatePopup and
        /// ChangeToShop query _cardController.
        /// </summary>
        public virtual void Init(ICard cardData,
            bool battleMode,
            System.Action<ICard> onUpdated,
            AbilityBase.CardMode cardMode = AbilityBase.CardMode.PREVIEW)
        {
            _cardData = cardData;
            _onCardDataUpdated = onUpdated;

            // Create the card and attach to the card container
            GameObject cardViewGO = UIManager.LoadPrefab("UI/Hud/AbilityCardView", true, true, AssetStorage.TEMPORARY);
            // Passing false for worldPositionStays keeps the prefab's local layout relative to the
            // container instead of its world placement.
            cardViewGO.transform.SetParent(CardContainer, false);
            _cardController = cardViewGO.GetComponent<AbilityCardView>();
            _cardController.Init(cardData, cardMode);

            SetupCardDescription();
            SetupRarityGroup();

            // The currency group follows the battleMode argument, while the back button and top
            // bar follow whether cardMode is BATTLE.
            if (CurrencyGroup != null) CurrencyGroup.SetActive(!battleMode);
            if (BackButton != null) { BackButton.SetActive(cardMode == AbilityBase.CardMode.BATTLE); }
            if (TopBar != null) { TopBar.SetActive(cardMode != AbilityBase.CardMode.BATTLE); }

            // The HideExtras trigger fires before the mode-specific layout below is applied.
            if (HideExtras)
            {
                AnimateInNoExtras();
            }

            // Only these two modes get live upgrade controls; UpdatePopup writes CurrencyAmount
            // without a null check, so that field must be assigned for these modes.
            if (cardMode == AbilityBase.CardMode.UPGRADE || cardMode == AbilityBase.CardMode.PRE_BATTLE)
            {
                _softCurrencySprite = UIManager.LoadSprite("UI/CommonIcons/Currency/icon_sc", false, AssetStorage.TEMPORARY);
                _pveCurrencySprite = UIManager.LoadSprite("UI/CommonIcons/Currency/icon_energy", false, AssetStorage.TEMPORARY);
                UpdatePopup();
            }
            else
            {
                if (UpgradeButton != null)
                {
                    // In every non-upgrade mode the single upgrade button is disabled before the
                    // mode's own layout runs.
                    UpgradeButton.SetState(ButtonState.DISABLED);
                }
                if (cardMode == AbilityBase.CardMode.STORE || cardMode == AbilityBase.CardMode.STORE_POPUP)
                {
                    // ChangeToShop dereferences UpgradeButton directly. The card view is switched
                    // to STORE_POPUP even when the popup was opened with STORE.
                    ChangeToShop();
                    _cardController.SetCardMode(AbilityBase.CardMode.STORE_POPUP);
                }
                else
                {
                    // Covers PREVIEW, BATTLE and any other mode not handled above.
                    ChangeToPreviewLayout();
                }
            }
        }

        public void AnimateInNoExtras()
        {
            if (TransitionAnimator != null)
            {
                // Only sets the animator trigger; when no animator is assigned nothing happens.
                TransitionAnimator.SetTrigger("HideExtras");
            }
        }
        #region Setup
        protected void SetupCardDescription()
        {
            if (CardTargetType != null)
            {
                CardTargetType.text = _cardData.TargetType();
            }
            if (CardDescription != null)
            {
                CardDescription.text = GameplayUtility.ReplacePowerStringInDescription(_cardData.Id(), _cardData.LocalizedDescription());
            }

            // The card's class id is lowercased before lookup. When no character is found,
            // _charLocalizedName stays null and CharacterName keeps its previous text.
            Character charData = CharacterManager.Instance.FindCharacterById(_cardData.Class().ToLower());
            if (charData != null)
            {
                _charLocalizedName = charData.GetCharacterData().GetLocalizedName();
                if (CharacterName != null)
                {
                    // The inline affinity markup for the class comes first, followed by a space
                    // and the localized name.
                    CharacterName.text = AbilityUIHelper.GetInlineAffinityByClass(charData.GetCharacterData().ClassType) + " " + _charLocalizedName;
                }
            }
        }

        /// <summary>
        /// Called from UpgradeCallback so the description text is rebuilt after the card's level
        /// has changed; the class and target-type labels are left untouched.
        /// </summary>
        private void UpdateCardDescription()
        {
            if (CardDescription != null)
            {
                CardDescription.text = GameplayUtility.ReplacePowerStringInDescription(_cardData.Id(), _cardData.LocalizedDescription());
            }
        }

        private void SetupRarityGroup()
        {
            // Set rarity meta - textmesh, banner, gem
            string localizeId = AbilityUIHelper.GetLocalizedRarity(_cardData.Rarity(), _cardData.GetCardType());
            if (CardRarity != null)
            {
                CardRarity.text = LocalizationManager.Instance.Localize(localizeId);
            }
            if (CardRarityGem != null)
            {
                CardRarityGem.Init(_cardData.Rarity());
            }
            if (CardRarityBanner != null)
            {
                // The path appends the rarity number to "banner_rarity_0", so rarity 3 loads
                // banner_rarity_03.
                Sprite cardBannerSprite = UIManager.LoadSprite("UI/CommonIcons/Card/banner_rarity_0" + _cardData.Rarity(), false, AssetStorage.TEMPORARY);
                CardRarityBanner.sprite = cardBannerSprite;
            }
        }
        #endregion Setup

        #region Upgrade
        /// <summary>
        /// Rebuilds the balance label, upgrade buttons and warnings from the current card and user
        /// state; Init calls it, and OnCardUpdated calls it after every upgrade. There are three
        /// outcomes: a locked card gets a disabled single button; an upgradeable card with more
        /// than one reachable level gets the two-button bar; otherwise a single button is shown,
        /// idle or disabled.
        /// </summary>
        protected virtual void UpdatePopup()
        {
            int softCurrency = (int)ClientManager.Instance.UserStat.SoftCurrency;
            CurrencyAmount.text = softCurrency.ToString();

            if (!_cardData.IsUnlocked())
            {
                if (UpgradeButton != null)
                {
                    UpgradeButton.SetState(ButtonState.DISABLED);
                    _lastState = ButtonState.DISABLED;
                    UpgradeButtonText.text = LocalizationManager.Instance.Localize("ID_BUTTON_UPGRADE");
                }
                if (BottomButtonsController != null)
                {
                    BottomButtonsController.gameObject.SetActive(false);
                }
            }
            else
            {
                // Cost of the next level only; shown on the single button and on the right-hand
                // button of the pair.
                int requiredCurrency = _cardData.UpgradeEssenceCost(_cardData.Level() + 1);

                // Must run before CanUpgradeMultiple, which reads the _maxLevelUpgradeable value
                // computed here.
                CalculateMaxLevelUpgrade();

                if (_cardController.IsCardUpgradeable())
                {
                    if (CanUpgradeMultiple())
                    {
                        if (BottomButtonsController != null)
                        {
                            BottomButtonsController.gameObject.SetActive(true);
                            // The left button shows how many levels the upgrade-all would add, for
                            // example level 4 with a reachable maximum of 7 gives "x3", together
                            // with the summed cost.
                            CardPopupButtonsController.ButtonConfig leftButton = new CardPopupButtonsController.ButtonConfig
                            {
                                topText = LocalizationManager.Instance.Localize("ID_BUTTON_UPGRADE") + " x"+(_maxLevelUpgradeable - _cardData.Level()),
                                botText = string.Format("<sprite=\"currency\" index={0}>", (int)BELNEZA.Client.Constants.ECurrency.LOCAL) + " " + _maxLevelUpgradeCost
                            };
                            CardPopupButtonsController.ButtonConfig rightButton = new CardPopupButtonsController.ButtonConfig
                            {
                                topText = LocalizationManager.Instance.Localize("ID_BUTTON_UPGRADE"),
                                botText = string.Format("<sprite=\"currency\" index={0}>", (int)BELNEZA.Client.Constants.ECurrency.LOCAL) + " " + (int)requiredCurrency
                            };
                            BottomButtonsController.ShowMultiUpgrade(leftButton, rightButton);
                        }
                        if (UpgradeButton != null)
                        {
                            // While the two-button bar is shown, the single upgrade button is
                            // hidden rather than disabled.
                            UpgradeButton.gameObject.SetActive(false);
                        }
                    }
                    else
                    {
                        if (BottomButtonsController != null)
                        {
                            BottomButtonsController.gameObject.SetActive(false);
                        }
                        if (UpgradeButton != null)
                        {
                            UpgradeButton.gameObject.SetActive(true);
                            // The label chosen here depends on character unlock, team level and
                            // max level, not only on the cost.
                            SetUpgradeButtonText((int)requiredCurrency);

                            UpgradeButton.SetState(ButtonState.IDLE);
                            _lastState = ButtonState.IDLE;
                        }
                    }
                }
                else
                {
                    if (BottomButtonsController != null)
                    {
                        BottomButtonsController.gameObject.SetActive(false);
                    }

                    if (UpgradeButton != null)
                    {
                        UpgradeButton.gameObject.SetActive(true);
                        SetUpgradeButtonText((int)requiredCurrency);

                        // The button passes through IDLE before DISABLED, the same reset-then-set
                        // pattern that RefreshUpgradeButtonState uses.
                        UpgradeButton.SetState(ButtonState.IDLE);
                        UpgradeButton.SetState(ButtonState.DISABLED);
                        _lastState = ButtonState.DISABLED;
                    }
                }
            }

            // The character-lock warning takes precedence over the team-level warning; both
            // messages are formatted with the next level number.
            if (!_cardController.CharacterUnlocked())
            {
                WarningGroup.SetActive(true);
                if (WarningText != null)
                {
                    WarningText.text = string.Format(LocalizationManager.Instance.Localize("ID_7_3_1_CHARACTER_UNLOCK_WARNING"), _cardData.Level() + 1);
                }
            }
            else if (_cardController.HasEnoughDuplicatesToUpgrade() && !_cardController.TeamHasEnoughLevelToUpgrade())
            {
                // This warning appears only when enough duplicates exist but the team level is too
                // low, so duplicates, not currency, are what make it relevant.
                if (WarningGroup != null)
                {
                    WarningGroup.SetActive(true);
                    if (WarningText != null)
                    {
                        WarningText.text = string.Format(LocalizationManager.Instance.Localize("ID_7_3_1_LEVEL_WARNING"), _cardData.Level() + 1);
                    }
                }
            }
        }

        /// <summary>
        /// Re-applies the saved _lastState only while the button is visible in the hierarchy,
        /// passing through IDLE first; UpgradeButton must be assigned.
        /// </summary>
        protected void RefreshUpgradeButtonState()
        {
            if (UpgradeButton.gameObject.activeInHierarchy)
            {
                UpgradeButton.SetState(ButtonState.IDLE);
                UpgradeButton.SetState(_lastState);
            }
        }

        /// <summary>
        /// Label priority: a hero-required text when the character is locked, the cost when the
        /// team level suffices and the card is below max, and otherwise the max-level text, which
        /// therefore also covers an insufficient team level.
        /// </summary>
        private void SetUpgradeButtonText(int currencyRequired)
        {
            if (!_cardController.CharacterUnlocked())
            {
                if (UpgradeButtonText != null) UpgradeButtonText.text = LocalizationManager.Instance.Localize("ID_7_3_1_HERO_REQUIRED");
            }
            else if (_cardController.TeamHasEnoughLevelToUpgrade() && !_cardController.IsMaxLevel())
            {
                ShowUpgradeCurrencyAmount(currencyRequired);
            }
            else
            {
                ShowMaxLevelReached();
            }
        }

        private void ShowMaxLevelReached()
        {
            if (UpgradeButtonText != null) UpgradeButtonText.text = LocalizationManager.Instance.Localize("ID_GLOBAL_MAX_LEVEL");
        }

        private void ShowUpgradeCurrencyAmount(int currencyRequired)
        {
            if (UpgradeButtonText != null)
            {
                // The currency sprite tag uses the LOCAL currency index, followed by the numeric
                // amount.
                UpgradeButtonText.text = LocalizationManager.Instance.Localize("ID_BUTTON_UPGRADE") + " "
                + string.Format("<sprite=\"currency\" index={0}>", (int)BELNEZA.Client.Constants.ECurrency.LOCAL) + " " + currencyRequired;
            }
        }
        #endregion Upgrade

        #region Layout
        /// <summary>
        /// Upgrade button and warning text used when previewing or just clicked
        /// </summary>
        protected virtual void ChangeToPreviewLayout()
        {
            // The array must be assigned, because Length is read without a null check.
            for (int i = 0; i < ObjsToHideInPreview.Length; i++)
            {
                if (ObjsToHideInPreview[i] != null)
                {
                    ObjsToHideInPreview[i].SetActive(false);
                }
            }

            if (DescriptionContainer != null)
            {
                // Only the y of anchorMin changes, so the description container's bottom edge
                // moves while its horizontal anchors stay put.
                Vector2 anchor = DescriptionContainer.anchorMin;
                anchor.y = DescriptionBotOffset;
                DescriptionContainer.anchorMin = anchor;
            }
        }
        #endregion Layout

        #region On click
        /// <summary>
        /// Upgrades directly when the balance covers the next level's cost. Otherwise, if the card
        /// is upgradeable, it opens the upsell popup with UpgradeOnce as its continuation. When the
        /// card is not upgradeable, the click does nothing.
        /// </summary>
        public void OnClickUpgradeButton()
        {
            int currentBalance = (int)ClientManager.Instance.UserStat.SoftCurrency;
            int upgradeCost = _cardData.UpgradeEssenceCost(_cardData.Level() + 1);

            // For example, a balance of 500 against a cost of 600 goes to the upsell branch, which
            // is passed the cost of 600.
            if (currentBalance >= upgradeCost && _cardController.IsCardUpgradeable())
            {
                UpgradeOnce();
            }
            else if (_cardController.IsCardUpgradeable())
            {
                UpsellPopupController popUp = WindowsManager.Instance.OpenWindow("UI/9.0_Store/9.5.3_Upsell", UILayer.POPUP).GetComponent<UpsellPopupController>();
                popUp.Init(UpsellPopupController.UpsellState.UseOtherCurrency, false, upgradeCost, UpgradeOnce);
            }
        }

        /// <summary>
        /// Returns true if more than one upgrade can happen
        /// </summary>
        protected bool CanUpgradeMultiple()
        {
            // With the card at level 4, a reachable maximum of 5 gives 5 < 5, which is false, so a
            // single button is used; a maximum of 6 returns true.
            return (_cardData.Level() + 1) < _maxLevelUpgradeable;
        }

        /// <summary>
        /// Mirrors OnClickUpgradeButton, but compares against the total cost cached by the last
        /// CalculateMaxLevelUpgrade run and continues with UpgradeAll.
        /// </summary>
        public void OnClickUpgradeAllButton()
        {
            int currentBalance = (int)ClientManager.Instance.UserStat.SoftCurrency;
            int upgradeCost = _maxLevelUpgradeCost;

            if (currentBalance >= upgradeCost && CanUpgradeMultiple())
            {
                UpgradeAll();
            }
            else if (CanUpgradeMultiple())
            {
                UpsellPopupController popUp = WindowsManager.Instance.OpenWindow("UI/9.0_Store/9.5.3_Upsell", UILayer.POPUP).GetComponent<UpsellPopupController>();
                popUp.Init(UpsellPopupController.UpsellState.UseOtherCurrency, false, upgradeCost, UpgradeAll);
            }
        }

        #endregion On click

        #region Actual upgrade
        /// <summary>
        /// Blocks window input, disables the button and raises _upgrading before any level-up
        /// request, so a second click or a close cannot interleave with the pending call.
        /// </summary>
        private void PreUpgrade()
        {
            WindowsManager.Instance.ToggleInputBlock(true);
            if (UpgradeButton != null)
            {
                UpgradeButton.SetState(ButtonState.DISABLED);
            }

            // OnClickClose ignores clicks while this flag is set. OnCardUpdated or a server error clears it.
            _upgrading = true; // Prevent exiting while card is upgrading

            _leveledUp = false; // card can level up only once at a time
            // The character and team-config snapshots are taken while the card is still at its old
            // level.
            CharacterManager.Instance.StoreCurrentCharacters();
            CharacterManager.Instance.StoreOldTeamConfig();
        }

        private void UpgradeAll()
        {
            PreUpgrade();

            // Player and card levels are captured before the request so UpgradeCallback can
            // compute the level delta and detect a player level-up.
            int oldPlayerLevel = (int)ClientManager.Instance.UserStat.Level;
            int oldCardLevel = _cardData.Level();

            WindowsManager.ShowThrobber("default_throbber", true);
            _cardData.LevelUpAll((err) =>
            {
                if (err == null)
                {
                    // On success the input block is re-asserted; it stays on until OnCardUpdated
                    // or the LevelUpOut callback releases it.
                    WindowsManager.Instance.ToggleInputBlock(true);
                    UpgradeCallback(oldCardLevel, oldPlayerLevel);
                }
                else
                {
                    // On error, input is released, the flag is cleared and the button returns to
                    // the state saved by the last UpdatePopup, leaving the popup as it was before
                    // the click.
                    WindowsManager.Instance.ToggleInputBlock(false);
                    _upgrading = false;
                    if (UpgradeButton != null)
                    {
                        UpgradeButton.SetState(_lastState);
                    }
                }

                // The throbber is hidden on both the success and error paths.
                WindowsManager.HideThrobber("default_throbber", true);
            });
        }

        /// <summary>
        /// Same flow as UpgradeAll, but requests a single level through LevelUp.
        /// </summary>
        private void UpgradeOnce()
        {
            PreUpgrade();

            int oldPlayerLevel = (int)ClientManager.Instance.UserStat.Level;
            int oldCardLevel = _cardData.Level();

            WindowsManager.ShowThrobber("default_throbber", true);
            _cardData.LevelUp((err) =>
            {
                if (err == null)
                {
                    WindowsManager.Instance.ToggleInputBlock(true);
                    UpgradeCallback(oldCardLevel, oldPlayerLevel);
                }
                else
                {
                    WindowsManager.Instance.ToggleInputBlock(false);
                    _upgrading = false;
                    if (UpgradeButton != null)
                    {
                        UpgradeButton.SetState(_lastState);
                    }
                }

                WindowsManager.HideThrobber("default_throbber", true);
            });
        }

        private void UpgradeCallback(int oldCardLevel, int oldPlayerLevel)
        {
            // Reports the new level and the number of levels gained, so an upgrade from 4 to 7
            // reports 3.
            AnalyticsManager.Instance.ReportProgressionEvent("ability", _cardData.Level(), 0, _cardData.Level() - oldCardLevel, 0, _cardData.Id());
            // Check if the player leveled up. If so, open the player level up popup after the animation
            if ((int)ClientManager.Instance.UserStat.Level > oldPlayerLevel)
            {
                _leveledUp = true;
            }

            GameEventsManager.Instance.BroadcastMessage("ABILITY_CARD_UPDATED");
            // Must run after _leveledUp is decided, because the XP callout is skipped when the
            // player leveled up.
            OnUpdateExperience(oldCardLevel);
            UpdateCardDescription();
            // The card view upgrade animation starts only after the LevelUpIn transition reports
            // completion.
            StartCoroutine(TransitionAnimator.TriggerWithCallback(TRIGGER_LEVEL_UP_IN, StartCardUpgrade));
        }

        /// <summary>
        /// Notifies the owner with the updated card, then runs the view's upgrade animation. The
        /// first callback starts the popup FX, whose completion fires LevelUpOut through
        /// OnFXComplete; OnCardUpdated is passed as the second callback.
        /// </summary>
        private void StartCardUpgrade()
        {
            _onCardDataUpdated(_cardData);
            _cardController.OnCardUpgrade(_cardData, () =>
            {
                if (PopupFXController != null)
                {
                    PopupFXController.RegisterCallback(OnFXComplete);
                    PopupFXController.PlayEC();
                    AudioManager.Instance.PlayFromAudioBank("ui_fx_player_levelup_open");
                }
            }, OnCardUpdated);
        }
        #endregion Actual upgrade

        #region Animation
        private void OnUpdateExperience(int oldCardLevel)
        {
            // Level-ups by themselves, no need to fly xp text
            if (!_leveledUp)
            {
                // XP is summed over every level gained, so a multi-level upgrade shows the
                // combined amount.
                int xpGained = CalculateXpGained(oldCardLevel, _cardData.Level());

                if (xpGained > 0)
                {
                    TextCallout.text = string.Format(LocalizationManager.Instance.Localize("ID_PLAYER_XP_CALLOUT"), xpGained);
                    TextCalloutAnimator.Play();

                    // The flying XP effect starts from XpFXOrigin together with the text callout.
                    FXUIManager.Instance.PlayFlyingFX(FXFlyingType.PLAYER_XP, XpFXOrigin);
                }
            }
        }

        private void OnFXComplete()
        {
            TransitionAnimator.SetTrigger(TRIGGER_LEVEL_UP_OUT);
        }

        /// <summary>
        /// Refreshes the buttons and broadcasts the reveal event. After a player level-up it stops
        /// the FX and plays LevelUpOut, then opens the team level-up popup and releases input
        /// inside that callback; otherwise input is released at once. _upgrading is cleared right
        /// after the coroutine starts, before its callback has run.
        /// </summary>
        protected virtual void OnCardUpdated()
        {
            UpdatePopup();

            GameEventsManager.Instance.BroadcastMessage("FTE_UPGRADECARD_ON_REVEAL");

            if (_leveledUp)
            {
                if (PopupFXController != null)
                {
                    PopupFXController.StopEC();
                }

                StartCoroutine(TransitionAnimator.TriggerWithCallback(TRIGGER_LEVEL_UP_OUT,
                    () =>
                    {
                        GameObject popupGO = WindowsManager.Instance.OpenWindow("UI/1.0_Results/0.3_TeamLevelUp", UILayer.POPUP);
                        LevelUpPopupController popup = popupGO.GetComponent<LevelUpPopupController>();
                        popup.Init((int)ClientManager.Instance.UserStat.Level, null, null);

                        WindowsManager.Instance.ToggleInputBlock(false);
                    }));
            }
            else
            {

                WindowsManager.Instance.ToggleInputBlock(false);
            }
            _upgrading = false;
        }
        #endregion

        #region Shop relate
        /// <summary>
        /// Hides the single upgrade button and shows the bottom bar; UpgradeButton must be
        /// assigned.
        /// </summary>
        protected virtual void ChangeToShop()
        {
            UpgradeButton.gameObject.SetActive(false);
            if (BottomButtonsController != null)
            {
                BottomButtonsController.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Shared by both shop setups; whether this holds a PrismShopItem decides which button
        /// layout UpdateShopButtons builds.
        /// </summary>
        private IGenericProduct _storeProduct;
        private System.Action<IGenericProduct> _genericBuyCallback;
        private int _storeProductQuantity;

        /// <summary>
        /// Path for generic products; quantity defaults to 1, and only values above 1 add an "xN"
        /// label.
        /// </summary>
        public void SetProduct(IGenericProduct genericProduct, System.Action<IGenericProduct> genericBuyCallback, int quantity = 1)
        {
            _storeProduct = genericProduct;
            _genericBuyCallback = genericBuyCallback;
            _storeProductQuantity = quantity;
            UpdateShopButtons();
        }

        public string GetProductId()
        {
            if(_storeProduct != null)
            {
                return _storeProduct.GenericProductID;
            }
            // Returns an empty string when no product has been bound.
            return string.Empty;
        }

        public IGenericProduct GetProduct()
        {
            return _storeProduct;
        }

        public PrismShopItem GetPrismShopItem()
        {
            // Null when no product is bound or when the bound product is not a PrismShopItem.
            return _storeProduct as PrismShopItem;
        }

        private System.Action<PrismShopItem> _onPurchase;
        private System.Action<PrismShopItem> _onPurchaseMultiple;
        public void SetPrismProduct(PrismShopItem shopItem, System.Action<PrismShopItem> onPurchase, System.Action<PrismShopItem> onPurchaseMultiple)
        {
            _storeProduct = shopItem;
            _onPurchase = onPurchase;
            _onPurchaseMultiple = onPurchaseMultiple;
            // Copies the card's current accumulated count into the view's OldAccumulatedCards;
            // requires Init to have created the view.
            _cardController.OldAccumulatedCards = _cardData.Accumulated();
            UpdateShopButtons();
        }

        /// <summary>
        /// Rebinds the product and callbacks and pushes updatedAbility into the view only;
        /// _cardData itself is not replaced.
        /// </summary>
        public void RefreshShopPopup(ICard updatedAbility, PrismShopItem shopItem, System.Action<PrismShopItem> onPurchase, System.Action<PrismShopItem> onPurchaseMultiple)
        {
            _storeProduct = shopItem;
            _onPurchase = onPurchase;
            _onPurchaseMultiple = onPurchaseMultiple;
            _cardController.OnCardUpdate(updatedAbility);
            UpdateShopButtons();
        }

        /// <summary>
        /// Either shows single buy button, or one buy and one buy multiple (by x amount)
        /// </summary>
        protected void UpdateShopButtons()
        {
            // A prism item gets the two-button multi-buy layout, and any other product gets the
            // single buy button.
            PrismShopItem shopItem = GetPrismShopItem();

            if (BottomButtonsController != null)
            {
                if (shopItem != null)
                {
                    // Show multi buy button
                    int buyMultipleAmount = GamedataManager.Instance.Gamedata.Constants.GetPrismShopBuyMultipleAmount();
                    // The multi-buy price comes from the item, while the multiplier shown in the
                    // label comes from the game data constants.
                    int multiBuyPrice = shopItem.PriceMulti;
                    CardPopupButtonsController.ButtonConfig leftButton = new CardPopupButtonsController.ButtonConfig
                    {
                        topText = string.Format(LocalizationManager.Instance.Localize("ID_BUTTON_BUY_WITH_CURRENCY"), " x" + buyMultipleAmount),
                        botText = string.Format("<sprite=\"currency\" index={0}>", (int)BELNEZA.Client.Constants.ECurrency.LOCAL) + " " + multiBuyPrice
                    };

                    CardPopupButtonsController.ButtonConfig rightButton = new CardPopupButtonsController.ButtonConfig
                    {
                        topText = string.Format(LocalizationManager.Instance.Localize("ID_BUTTON_BUY_WITH_CURRENCY"), " x" + 1),
                        botText = string.Format("<sprite=\"currency\" index={0}>", (int)BELNEZA.Client.Constants.ECurrency.LOCAL) + " " + shopItem.Price
                    };

                    BottomButtonsController.ShowMultiBuy(leftButton, rightButton);
                }
                else
                {
                    // Base label "buy"; with a quantity of 3 it becomes the buy-with-currency
                    // format filled with "x3". The formatted price is appended in both cases.
                    string buttonPriceText = LocalizationManager.Instance.Localize("ID_BUTTON_BUY");
                    if (_storeProductQuantity > 1)
                    {
                        string quantity = "x" + _storeProductQuantity.ToString();
                        buttonPriceText = string.Format(LocalizationManager.Instance.Localize("ID_BUTTON_BUY_WITH_CURRENCY"), quantity);
                    }
                    // _storeProduct is used without a null check here, so a non-prism product must
                    // already be bound.
                    buttonPriceText += ProductsManager.Instance.FormatPrice(_storeProduct);

                    if (CurrencyBox != null)
                    {
                        CurrencyBox.gameObject.SetActive(true);
                        // Shows the user's balance in the product's own currency type.
                        CurrencyBox.ShowUserCurrency(_storeProduct.GenericProductCurrencyType);
                    }
                    BottomButtonsController.ShowSingleBuy(buttonPriceText);
                }
            }
        }

        // For TC products only
        public void OnClickBuyProduct()
        {
            // The generic path closes the popup after invoking the callback, and closes it even
            // when no callback was set; the prism buy handlers below leave the popup open.
            if (_genericBuyCallback != null)
            {
                _genericBuyCallback(_storeProduct);
            }
            Close();
        }

        // For prism products - Buy button
        public void OnClickBuy()
        {
            if (_onPurchase != null)
            {
                _onPurchase(GetPrismShopItem());
            }
        }

        // For prism products - Buy multiple button
        public void OnClickBuyMultiple()
        {
            if (_onPurchaseMultiple != null)
            {
                _onPurchaseMultiple(GetPrismShopItem());
            }
        }
        #endregion Shop relate

        /// <summary>
        /// Calculates new experience per level as if the user upgraded the card multiple times
        /// </summary>
        private int CalculateXpGained(int oldLevel, int newLevel)
        {
            // Sums the XP for levels oldLevel+1 through newLevel, so going from 4 to 6 adds
            // UpgradeXpReceived(5) and UpgradeXpReceived(6); equal levels give 0.
            int xpGained = 0;
            for (int i = oldLevel + 1; i <= newLevel; i++)
            {
                xpGained += _cardData.UpgradeXpReceived((i));
            }
            return xpGained;
        }

        /// <summary>
        /// The level cap is the lower of the card's max level and the player's level. It then walks
        /// level by level, spending accumulated duplicates until one level's requirement isn't met.
        /// Example: at level 3 with 10 duplicates and requirements of 4, 5 and 6 for levels 4 to 6,
        /// it reaches level 5 (10-4-5 leaves 1) with cost(4)+cost(5). Currency is only summed here,
        /// not checked.
        /// </summary>
        private void CalculateMaxLevelUpgrade()
        {
            int maxLevel = _cardData.MaxLevel();
            if ((int)ClientManager.Instance.UserStat.Level < maxLevel)
            {
                maxLevel = (int)ClientManager.Instance.UserStat.Level;
            }

            int accumulated = _cardData.Accumulated();
            int origLevel = _cardData.Level();
            // Starts at the current level, so when no step is affordable the result is the current
            // level with a cost of 0.
            int levelsUpgradeable = origLevel;
            int levelsUpgradeableCost = 0;

            for (int level = origLevel + 1; level <= maxLevel; level++)
            {
                int levelRequiredDuplicates = _cardData.GetRequiredDuplicatesForRarity(level);

                if (accumulated >= levelRequiredDuplicates)
                {
                    levelsUpgradeable = level;
                    levelsUpgradeableCost += _cardData.UpgradeEssenceCost(level);
                    accumulated -= levelRequiredDuplicates;
                }
                else
                {
                    break;
                }
            }

            _maxLevelUpgradeable = levelsUpgradeable;
            _maxLevelUpgradeCost = levelsUpgradeableCost;
        }

        virtual public void OnClickClose()
        {
            // Clicks during an upgrade are ignored until the flag is cleared.
            if (_upgrading)
            {
                return;
            }

            Close();
        }

        #region Cleanup
        /// <summary>
        /// Clears the sprite references on the currency icon and rarity banner, then broadcasts
        /// that the card popup is gone.
        /// </summary>
        private void OnDestroy()
        {
            if (CurrencyTypeIcon != null)
            {
                CurrencyTypeIcon.sprite = null;
            }

            if (CardRarityBanner != null)
            {
                CardRarityBanner.sprite = null;
            }
            GameEventsManager.Instance.BroadcastMessage("CARD_POPUP_DISABLED");
        }
        #endregion
    }
}
