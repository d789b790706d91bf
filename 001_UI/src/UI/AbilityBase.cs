/*
 * Provides the shared base for card widgets that show an ability or companion card. Init creates
 * or reuses a UICard view by card type, fills three status-icon slots under the view's
 * StatusGroup, reads level, unlock and power from the ICard, sets the static visuals, then
 * computes a CardStates value. SetCardState hands that value to one of four abstract methods that
 * subclasses implement, and only when it differs from the last one applied. Refresh repeats the
 * data and state steps without rebuilding the view. OpenPopup opens the matching card window and
 * passes OnCardUpdate back, so edits made in the popup refresh this card.
 */
namespace UI {
    /// <summary>
    /// Subclasses supply the look for each of the four card states; the base decides which one
    /// applies from the card mode and the ICard data.
    /// </summary>
    public abstract class AbilityBase : UnityEngine.MonoBehaviour {
        [UnityEngine.SerializeField]
        protected UIAudioController _AudioController;
        [UnityEngine.SerializeField]
        protected UnityEngine.GameObject _UICardContainer;
        /// <summary>
        /// Spawned card view; it is replaced only when the card type changes.
        /// </summary>
        protected UICard _uiCardView;
        protected ICard _iCardData;
        protected AbilityBase.CardMode _cardMode;
        protected float _heldTime;
        protected int _requiredDuplicatesForNextLevel;
        protected bool _isUnlocked;
        protected int _initialPowerValue;
        protected UnityEngine.GameObject _statusGroup;
        private bool _hideExtrasInPopup;
        protected abstract void SetCardStateActive();
        protected abstract void SetCardStateInactive();
        protected abstract void SetCardStateNew();
        protected abstract void SetCardStateUpgradeable();
        /// <summary>
        /// NONE means no state method has been applied to the current view yet, so the next
        /// SetCardState always runs.
        /// </summary>
        protected AbilityBase.CardStates _currentCardState = AbilityBase.CardStates.NONE;
        protected bool _allowInput = true;
        protected float _actionTime = 0.5f;
        /// <summary>
        /// Three fixed slots for status icons; UpdateStatusGroup fills them in order.
        /// </summary>
        protected StatusIconController[] _statusIconControllers = new StatusIconController[3];
        protected AbilityBase() {
        }
        public static void Preload() {
        }
        /// <summary>
        /// Keeps the current view when the card type matches; otherwise it destroys the view and
        /// builds a new one. The calls at the end run in order: icon slots need _statusGroup, the
        /// power and state logic need the values SetUpProperties reads, and the status icons need
        /// the slots.
        /// </summary>
        public virtual void Init(ICard iCardData, AbilityBase.CardMode cardMode) {
            iCardData.UpdateInfo();
            _iCardData = iCardData;
            _cardMode = cardMode;
            if (_uiCardView == null || iCardData.GetCardType() != _uiCardView.CurrentCardType) {
                if (_uiCardView != null) {
                    UnityEngine.Object.Destroy(_uiCardView.gameObject);
                    _statusGroup = null;
                    _uiCardView = null;
                }
                UnityEngine.GameObject cardObject = UICard.GetCardPrefab(iCardData.GetCardType(), this);
                cardObject.transform.SetParent(_UICardContainer.transform, false);
                _uiCardView = cardObject.GetComponent<UICard>();
                _uiCardView.CurrentCardType = iCardData.GetCardType();
                // The old icons lived under the destroyed view's StatusGroup. Their references are
                // cleared so GenerateStatusIconContainers creates new ones under the new group.
                for (int i = 0; i < _statusIconControllers.Length; i++) {
                    if (_statusIconControllers[i] == null) {
                        continue;
                    }
                    UnityEngine.Object.Destroy(_statusIconControllers[i].gameObject);
                    _statusIconControllers[i] = null;
                }
                // A new view has no state visuals yet, so the remembered state is reset. Otherwise
                // a card keeping the same state would skip SetCardState.
                _currentCardState = AbilityBase.CardStates.NONE;
                _statusGroup = BELNEZA.Keystone.Utils.FindGameObject("StatusGroup", _uiCardView.gameObject, false);
            }
            GenerateStatusIconContainers();
            SetUpProperties();
            SetUpStaticViewElements();
            UpdateCardStateInternal();
            UpdateStatusGroup();
        }
        /// <summary>
        /// Fills only the empty slots, so calling it again after Init loads no more prefabs unless
        /// an icon was cleared.
        /// </summary>
        private void GenerateStatusIconContainers() {
            for (int i = 0; i < _statusIconControllers.Length; i++) {
                if (_statusIconControllers[i] != null) {
                    continue;
                }
                UnityEngine.GameObject iconObject = UIManager.LoadPrefab("UI/Hud/StatusEffectCardIcon", true, true, BELNEZA.AssetManager.AssetStorage.TEMPORARY);
                iconObject.transform.SetParent(_statusGroup.transform);
                iconObject.transform.localPosition = UnityEngine.Vector3.zero;
                iconObject.transform.localScale = UnityEngine.Vector3.one;
                iconObject.transform.localRotation = UnityEngine.Quaternion.Euler(UnityEngine.Vector3.zero);
                _statusIconControllers[i] = iconObject.GetComponent<StatusIconController>();
            }
        }
        public virtual void OnCardUpdate(ICard ability) {
            _iCardData = ability;
            Refresh();
        }
        protected virtual void SetUpProperties() {
            // The requirement is for the next level: a level 3 card stores the duplicates needed
            // for level 4, which HasEnoughDuplicatesToUpgrade compares against Accumulated.
            _requiredDuplicatesForNextLevel = _iCardData.GetRequiredDuplicatesForRarity(_iCardData.Level() + 1);
            _isUnlocked = _iCardData.IsUnlocked();
            _initialPowerValue = _iCardData.Power();
        }
        private void OnEnable() {
            // Before Init there is no card data, so an early enable does nothing.
            if (_iCardData != null) {
                Refresh();
            }
        }
        private void OnDisable() {
            // Forgets the applied state so the Refresh on the next enable applies it to the view
            // again.
            _currentCardState = AbilityBase.CardStates.NONE;
        }
        /// <summary>
        /// Unlike Init, this keeps the sprite, rarity, affinity and status icons and only rereads
        /// properties, the power text and the state.
        /// </summary>
        public virtual void Refresh() {
            SetUpProperties();
            RefreshViewElements();
            UpdateCardStateInternal();
            _uiCardView.GlowImage.SetAllDirty();
        }
        protected virtual void SetUpStaticViewElements() {
            UnityEngine.Sprite abilitySprite = UIManager.LoadSprite(_iCardData.IconPath(), true, BELNEZA.AssetManager.AssetStorage.TEMPORARY);
            // Falls back to a placeholder icon when the card's icon path loads nothing.
            if (abilitySprite == null) {
                abilitySprite = UIManager.LoadSprite("AbilityIcons_Bundle/placeholder_ability_1", true, BELNEZA.AssetManager.AssetStorage.TEMPORARY);
            }
            _uiCardView.AbilityImage.sprite = abilitySprite;
            _uiCardView.RarityGem.Init(_iCardData.Rarity());
            // Companion cards show an affinity icon and hide mana; every other type shows its mana
            // cost and hides affinity. Each part is touched only if the prefab has it.
            if (_iCardData.GetCardType() == ICardType.COMPANION) {
                if (_uiCardView.AffinityObj != null) {
                    _uiCardView.AffinityObj.SetActive(true);
                    _uiCardView.AffinityImage.sprite = UIManager.LoadSprite("UI/CommonIcons/Card/" + AbilityUIHelper.GetSpriteNameByAffinityType(_iCardData.AffinityType()), false, BELNEZA.AssetManager.AssetStorage.TEMPORARY);
                }
                if (_uiCardView.ManaObj != null) {
                    _uiCardView.ManaObj.SetActive(false);
                }
            } else {
                if (_uiCardView.AffinityObj != null) {
                    _uiCardView.AffinityObj.SetActive(false);
                }
                if (_uiCardView.ManaObj != null) {
                    _uiCardView.ManaObj.SetActive(true);
                    _uiCardView.ManaText.text = _iCardData.ManaCost().ToString();
                }
            }
            RefreshViewElements();
            // The in-store banner is updated only outside battle and while neither the store nor
            // the message-of-the-day window is open; otherwise it keeps its current state. It
            // turns on when any prism shop product ID equals the card ID.
            if (GameModeManager.Instance.CurrentModeType != GameModeManager.GameModeType.BattleMode && !BELNEZA.Keystone.UI.WindowsManager.Instance.IsWindowOpen("UI/9.0_Store/9.2_Store") && !BELNEZA.Keystone.UI.WindowsManager.Instance.IsWindowOpen("UI/9.0_Store/22.1_MessageOfTheDay")) {
                bool inStore = false;
                System.Collections.Generic.List<BELNEZA.Client.Model.PrismShopItem> shopItems = ProductsManager.Instance.PrismShop.Products;
                for (int i = 0; i < shopItems.Count; i++) {
                    if (shopItems[i].GetID().Equals(_iCardData.Id())) {
                        inStore = true;
                        break;
                    }
                }
                _uiCardView.InStoreBanner.SetActive(inStore);
            }
        }
        protected virtual void RefreshViewElements() {
            UpdatePowerText(null);
        }
        /// <summary>
        /// A null or empty override falls back to the computed power text.
        /// </summary>
        public void UpdatePowerText(string overrideText = null) {
            if (_uiCardView != null && _uiCardView.PowerText != null) {
                if (string.IsNullOrEmpty(overrideText)) {
                    _uiCardView.PowerText.text = GetPowerText();
                } else {
                    _uiCardView.PowerText.text = overrideText;
                }
            }
        }
        public UnityEngine.Color GetRarityColor() {
            return UIColorsHelper.GetRarityColor(_iCardData.Rarity());
        }
        public string GetPowerIconInlineText() {
            return string.Format("<sprite=\"currency\" index={0}>", _iCardData.PowerInlineIconPath());
        }
        /// <summary>
        /// In battle, if the player actor has this ability and the preview power is non-zero, the
        /// live preview is shown. Otherwise the text is the absolute initial power; when the card
        /// is upgradeable, the gain to the next level is added in green. Example: initial power 120
        /// and next-level power 150 give the icon, "120", then a green "+30".
        /// </summary>
        protected virtual string GetPowerText() {
            if (GameModeManager.Instance.CurrentModeType == GameModeManager.GameModeType.BattleMode && BattleManager.Instance != null) {
                ActorController playerActor = BattleManager.Instance.GetPlayerActor(true);
                if (playerActor != null) {
                    AbilityController ability = playerActor.GetAbility(_iCardData.Id());
                    if (ability != null) {
                        GameplayUtility.AbilityPowerPreviewInfo preview = GameplayUtility.GetAbilityPowerValuePreview(ability);
                        if (preview.OutputPower != 0) {
                            return GetPowerIconInlineText() + " " + preview.OutputPower.ToString();
                        }
                    }
                }
            }
            string powerText = GetPowerIconInlineText() + " " + UnityEngine.Mathf.Abs(_initialPowerValue).ToString();
            if (IsCardUpgradeable()) {
                int powerGain = _iCardData.GetPowerForNextLevel() - _initialPowerValue;
                powerText = powerText + "<#" + BELNEZA.Keystone.UI.ColorUtil.ColorToHex(UnityEngine.Color.green) + "> +" + powerGain + "</color>";
            }
            return powerText;
        }
        /// <summary>
        /// Later checks override earlier ones. The default is INACTIVE. It becomes ACTIVE when
        /// unlocked or in STORE or BATTLE mode. UPGRADEABLE overrides that, without checking the
        /// unlock flag. NEW overrides everything, but only in LOADOUT, GACHA or PRE_BATTLE.
        /// Example: an unlocked, upgradeable, new card in LOADOUT ends as NEW.
        /// </summary>
        protected void UpdateCardStateInternal() {
            AbilityBase.CardStates state = AbilityBase.CardStates.INACTIVE;
            bool isNew = false;
            if (_isUnlocked || _cardMode == AbilityBase.CardMode.STORE || _cardMode == AbilityBase.CardMode.BATTLE) {
                state = AbilityBase.CardStates.ACTIVE;
            }
            if (IsCardUpgradeable()) {
                state = AbilityBase.CardStates.UPGRADEABLE;
            }
            if (IsCardNew()) {
                if (_cardMode == AbilityBase.CardMode.LOADOUT || _cardMode == AbilityBase.CardMode.GACHA || _cardMode == AbilityBase.CardMode.PRE_BATTLE) {
                    state = AbilityBase.CardStates.NEW;
                    isNew = true;
                }
            }
            ToggleNewState(isNew);
            SetCardState(state);
        }
        protected void SetCardState(AbilityBase.CardStates state) {
            // Repeating a state does not call the subclass method again; _currentCardState must be
            // reset to NONE to force it.
            if (state == _currentCardState) {
                return;
            }
            switch (state) {
            case AbilityBase.CardStates.ACTIVE:
                SetCardStateActive();
                break;
            case AbilityBase.CardStates.INACTIVE:
                SetCardStateInactive();
                break;
            case AbilityBase.CardStates.NEW:
                SetCardStateNew();
                break;
            case AbilityBase.CardStates.UPGRADEABLE:
                SetCardStateUpgradeable();
                break;
            }
            _currentCardState = state;
            _uiCardView.GlowImage.SetAllDirty();
        }
        protected bool IsCardNew() {
            return _iCardData.IsNew();
        }
        public bool IsCardUpgradeable() {
            // Upgrades are offered only in LOADOUT or PRE_BATTLE mode, and only when all four
            // conditions hold.
            return (_cardMode == AbilityBase.CardMode.LOADOUT || _cardMode == AbilityBase.CardMode.PRE_BATTLE) && TeamHasEnoughLevelToUpgrade() && HasEnoughDuplicatesToUpgrade() && !IsMaxLevel() && CharacterUnlocked();
        }
        public bool CharacterUnlocked() {
            if (_iCardData.GetCardType() == ICardType.ABILITY) {
                // Takes the part of the ID before the first underscore as the character ID; an ID
                // such as a_b gives a. Ability IDs must contain an underscore, because Substring
                // with the -1 from IndexOf throws.
                string characterId = _iCardData.Id().Substring(0, _iCardData.Id().IndexOf('_'));
                return CharacterManager.Instance.IsCharacterUnlocked(characterId);
            }
            return true;
        }
        public bool TeamHasEnoughLevelToUpgrade() {
            // The next card level must not exceed the player's level: a level 4 card needs player
            // level 5 or more.
            return (BELNEZA.Keystone.SafeInt)(_iCardData.Level() + 1) <= BELNEZA.Client.ClientManager.Instance.UserStat.Level;
        }
        public bool HasEnoughDuplicatesToUpgrade() {
            return _iCardData.Accumulated() >= _requiredDuplicatesForNextLevel;
        }
        public bool IsMaxLevel() {
            return _iCardData.Level() >= _iCardData.MaxLevel();
        }
        protected void ToggleNewState(bool isNew) {
            if (_uiCardView.NewLabelObj != null) {
                // Changes the label only when the wanted visibility differs from the current one.
                if (!isNew && _uiCardView.NewLabelObj.activeSelf) {
                    _uiCardView.NewLabelObj.SetActive(false);
                } else if (isNew && !_uiCardView.NewLabelObj.activeSelf) {
                    _uiCardView.NewLabelObj.SetActive(true);
                }
            }
        }
        public void AllowInput(bool allowInput) {
            _allowInput = allowInput;
        }
        public void HidePopupExtras(bool hide) {
            _hideExtrasInPopup = hide;
        }
        protected virtual void ShowCardPopup() {
            // Does nothing without card data or while the FTUE manager has popups turned off.
            if (_iCardData == null || !BELNEZA.FTE.FtueManager.Instance.ShowPopups) {
                return;
            }
            // Opening a NEW card clears its new flag and recomputes the state before the popup
            // shows.
            if (_currentCardState == AbilityBase.CardStates.NEW) {
                _iCardData.RemoveNewNotification();
                ToggleNewState(false);
                UpdateCardStateInternal();
            }
            BELNEZA.Events.GameEventsManager.Instance.BroadcastMessage("CARD_POPUP_ENABLED");
            OpenPopup();
        }
        protected void OpenPopup() {
            UnityEngine.GameObject popupWindow = null;
            if (_iCardData.GetCardType() == ICardType.ABILITY) {
                popupWindow = BELNEZA.Keystone.UI.WindowsManager.Instance.OpenWindow("UI/7.0_Abilities/7.3.1_CardView", BELNEZA.Keystone.UI.UILayer.POPUP);
            } else {
                popupWindow = BELNEZA.Keystone.UI.WindowsManager.Instance.OpenWindow("UI/7.0_Abilities/17.3.3_CompanionCardView", BELNEZA.Keystone.UI.UILayer.POPUP);
            }
            if (popupWindow == null) {
                return;
            }
            CardPopupController popup = popupWindow.GetComponent<CardPopupController>();
            bool previewOnly = false;
            // These modes open the popup as preview only; the other modes, such as LOADOUT and
            // PRE_BATTLE, open it in full.
            switch (_cardMode) {
            case AbilityBase.CardMode.PREVIEW:
            case AbilityBase.CardMode.BATTLE:
            case AbilityBase.CardMode.STORE:
            case AbilityBase.CardMode.GACHA:
                previewOnly = true;
                break;
            }
            popup.HideExtras = _hideExtrasInPopup;
            popup.Init(_iCardData, previewOnly, new System.Action<ICard>(OnCardUpdate), _cardMode);
        }
        public ICard GetCardData() {
            return _iCardData;
        }
        public bool GetIsUnlocked() {
            return _isUnlocked;
        }
        public string GetCardName() {
            return _iCardData.LocalizedName();
        }
        public int GetRequiredDuplicatesForNextLevel() {
            return _requiredDuplicatesForNextLevel;
        }
        public AbilityBase.CardMode GetCardMode() {
            return _cardMode;
        }
        public void SetCardMode(AbilityBase.CardMode cardMode) {
            _cardMode = cardMode;
        }
        public void ToggleNewBadge(bool on) {
            // Sets the label directly and leaves the card state as it is, unlike the NEW handling
            // in UpdateCardStateInternal.
            _uiCardView.NewLabelObj.SetActive(on);
        }
        /// <summary>
        /// Builds an ordered list of icon names: the element icon when the element type is
        /// non-zero, then family icons from each property, then one crit icon when any property has
        /// crit rate or crit damage above zero and the card_critrate constant is set. The first
        /// three names go into the slots. With no property data it returns and leaves the current
        /// icons as they are.
        /// </summary>
        public virtual void UpdateStatusGroup() {
            if (_statusGroup == null) {
                return;
            }
            System.Collections.Generic.List<string> iconNames = new System.Collections.Generic.List<string>();
            System.Collections.Generic.List<BELNEZA.Client.Gamedata.PropertyData> properties = _iCardData.GetRelativePropertyData();
            if (properties == null) {
                return;
            }
            if (_iCardData.GetRelativeAbilitydata() != null && (int)_iCardData.GetRelativeAbilitydata().ElementType != 0) {
                iconNames.Add("element_" + _iCardData.GetRelativeAbilitydata().ElementType.ToString().ToLower());
            }
            bool hasCrit = false;
            for (int i = 0; i < properties.Count; i++) {
                BELNEZA.Client.Gamedata.PropertyData property = properties[i];
                if (property == null) {
                    continue;
                }
                if (!hasCrit) {
                    if ((int)property.CritRate > 0 || (int)property.CritDamage > 0) {
                        hasCrit = true;
                    }
                }
                if (string.IsNullOrEmpty(property.Family)) {
                    continue;
                }
                // The check compares the family name against icon names already collected, so a
                // property is skipped when its family name is already in the list.
                if (iconNames.Contains(property.Family)) {
                    continue;
                }
                BELNEZA.Client.Gamedata.FamilyData family = property.GetFamilyData();
                if (family == null || family.Icon == null || family.Icon.Count == 0) {
                    continue;
                }
                for (int j = 0; j < family.Icon.Count; j++) {
                    // Blank entries and the literal hide are skipped, so a family can list icons
                    // that never show.
                    if (string.IsNullOrEmpty(family.Icon[j]) || family.Icon[j] == "hide") {
                        continue;
                    }
                    iconNames.Add(family.Icon[j]);
                }
            }
            if (BELNEZA.Client.GamedataManager.Instance != null && hasCrit && BELNEZA.Client.GamedataManager.Instance.Gamedata.Constants.FindByPK("card_critrate") != null) {
                string critIcon = BELNEZA.Client.GamedataManager.Instance.Gamedata.Constants.FindByPK("card_critrate").Value;
                if (!string.IsNullOrEmpty(critIcon)) {
                    iconNames.Add(critIcon);
                }
            }
            // The whole group is hidden when no icon names were collected.
            _statusGroup.SetActive(iconNames.Count > 0);
            for (int slot = 0; slot < 3; slot++) {
                StatusIconController iconController = _statusIconControllers[slot];
                if (iconController == null) {
                    GenerateStatusIconContainers();
                    iconController = _statusIconControllers[slot];
                }
                // A slot is shown only if it has a name. With one name, slot 0 shows it and slots
                // 1 and 2 are hidden; with five names, only the first three appear.
                iconController.gameObject.SetActive(slot <= iconNames.Count - 1);
                if (slot <= iconNames.Count - 1) {
                    iconController.Init(iconNames[slot]);
                }
            }
        }
        /// <summary>
        /// Context the card is shown in; it decides whether upgrades, new badges and full popups
        /// apply.
        /// </summary>
        public enum CardMode : int {
            LOADOUT = 0,
            PREVIEW = 1,
            PRE_BATTLE = 2,
            BATTLE = 3,
            STORE = 4,
            STORE_POPUP = 5,
            GACHA = 6,
            DONATION_REQUEST = 7,
            UPGRADE = 8,
        }
        /// <summary>
        /// NONE is the marker for "no state applied yet", not a visual state.
        /// </summary>
        public enum CardStates : int {
            ACTIVE = 0,
            INACTIVE = 1,
            NEW = 2,
            UPGRADEABLE = 3,
            NONE = 4,
        }
    }
}
