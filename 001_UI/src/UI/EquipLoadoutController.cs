/*
 * Drives the loadout screen, where each character's abilities and companions are equipped by
 * dragging cards from a book layout onto a tray. SetUpBookLayout must run first: it builds one
 * button per character, creates the BookAbilitiesLayoutController, subscribes to drag and popup
 * events and measures the tray. Selecting a character then loads that character's cards into both
 * the book and the active tray. Two tray controllers, one per EquipMode, are switched by tab, and
 * every tray call is forwarded to whichever one is current. Accept or Shop commits every
 * character's selections through CharacterManager before the game mode changes.
 */
using System.Collections.Generic;
using Facebook.Unity;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client.Model;
using BELNEZA.Events;
using BELNEZA.Keystone.UI;
using static BELNEZA.AssetManager;
using BELNEZA.FTE;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class EquipLoadoutController : BookHudBaseController
    {
        /// <summary>
        /// Per-slot state kept by the tray controllers: the equipped card, whether it is innate
        /// (never a drop target), whether it is unlocked, and its button controller, which is null
        /// for empty frames.
        /// </summary>
        public class SlotConfig
        {
            public ICard Ability;
            public bool IsInnate;
            public bool IsUnlocked;
            public AbilityButtonLoadoutController Controller;
        }

        public enum EquipMode
        {
            Ability,
            Companion
        }

        public Animator HudAnimator;
        public Transform SelectCharacterContainer;
        public ButtonBaseController AcceptButton;
        public ButtonBaseController LeftArrowButton;
        public ButtonBaseController RightArrowButton;
        
        public ButtonBaseController AffinityButton;

        public Image HeroAffinityIcon;
        public TMPro.TextMeshProUGUI HeroNameText;
        public TMPro.TextMeshProUGUI HeroLevelText;
        public TMPro.TextMeshProUGUI HeroMightText;
        public ProgressBarWidgetController ExpProgressBar;
        public GameObject TrayGlow;
        public Animation MightPulse;

        public EquipLoadoutTrayController _abilityTray;
        public EquipLoadoutTrayController _companionTray;
        public ButtonBaseController AbilityTabButton;
        public ButtonBaseController CompanionTabButton;
        public GameObject CompanionWarning;
        public GameObject TabGroupMask;
        
        /// <summary>
        /// Points at _abilityTray or _companionTray. It stays null until SetEquipMode first runs,
        /// which SelectCharacter ensures on the first selection.
        /// </summary>
        private EquipLoadoutTrayController _currentTrayController;
        private BookAbilitiesLayoutController _layoutController;
        private List<AbilityLoadoutCharacterButtonController> _characterButtonControllers = new List<AbilityLoadoutCharacterButtonController>();

        /// <summary>
        /// Compared by reference in SelectCharacter and JumpToCharacter.
        /// </summary>
        protected Character _selectedCharacter;
        /// <summary>
        /// Record whether the selected button sits at the first or last index of
        /// _characterButtonControllers; ValidateArrows uses them to disable the outer arrows.
        /// </summary>
        private bool _firstCharacter;
        private bool _lastCharacter;
        private Rect _trayRect;
        /// <summary>
        /// World-space edges of TrayGlow, captured once in SetUpBookLayout and read by
        /// IsPositionNearTray.
        /// </summary>
        private float _trayLeft;
        private float _trayRight;
        private float _trayTop;

        /// <summary>
        /// True while a card popup is open; a might pulse requested during that time is deferred
        /// until CARD_POPUP_DISABLED.
        /// </summary>
        private bool _cardPopupOpen;
        private EquipMode _currentMode;
        
        public Character SelectedCharacter
        {
            get { return _selectedCharacter; }
        }

        /// <summary>
        /// Only the level-up listener follows enable and disable; the drag and popup listeners are
        /// added in SetUpBookLayout and removed in OnDestroy.
        /// </summary>
        void OnEnable()
        {
            GameEventsManager.Instance.RegisterListener("ON_PLAYER_LEVEL_UP", OnCardUpdateEvent);
        }

        void OnDisable()
        {
            GameEventsManager.Instance.UnregisterListener("ON_PLAYER_LEVEL_UP", OnCardUpdateEvent);
        }

        /// <summary>
        /// After a level-up, the book cards and the current tray's cards are refreshed together.
        /// </summary>
        void OnCardUpdateEvent()
        {
            _layoutController.UpdateBookCards();
            _currentTrayController.UpdateCards();
        }
        
        /// <summary>
        /// Swaps the visible tray, the tab glow and the companion warning to match the mode, and
        /// repoints _currentTrayController. The page-flip sound plays only when the mode actually
        /// changes, so the first call from SelectCharacter with the same mode is silent.
        /// </summary>
        private void SetEquipMode(EquipMode mode)
        {
            if (mode != _currentMode)
            {
                AudioManager.Instance.PlayFromAudioBank("spellbook_page_flip");
            }
            
            _currentMode = mode;
            switch (_currentMode)
            {
                case EquipMode.Ability:
                    _abilityTray.gameObject.SetActive(true);
                    _companionTray.gameObject.SetActive(false);
                    AbilityTabButton.SetState(ButtonState.GLOW);
                    CompanionTabButton.SetState(ButtonState.IDLE);
                    if (CompanionWarning != null)
                    {
                        CompanionWarning.SetActive(false);
                    }

                    _currentTrayController = _abilityTray;
                    break;
                case EquipMode.Companion:
                    _abilityTray.gameObject.SetActive(false);
                    _companionTray.gameObject.SetActive(true);
                    AbilityTabButton.SetState(ButtonState.IDLE);
                    CompanionTabButton.SetState(ButtonState.GLOW);
                    if (CompanionWarning != null)
                    {
                        CompanionWarning.SetActive(true);
                    }

                    _currentTrayController = _companionTray;
                    break;
            }
        }

        /// <summary>
        /// Returns early when already in Ability mode. Otherwise the book is reloaded from the
        /// newly current tray's card list, that tray is rebuilt, and the arrows are re-evaluated
        /// for the new mode.
        /// </summary>
        public void SetEquipAbilityMode()
        {
            if (_currentMode == EquipMode.Ability)
            {
                return;
            }
            
            SetEquipMode(EquipMode.Ability);
            _layoutController.SetUpCards(_currentTrayController.GetICardListForCharacter());
            _currentTrayController.GenerateTrayCards();
            ValidateArrows();
        }

        /// <summary>
        /// Same sequence as SetEquipAbilityMode, but for the companion tray.
        /// </summary>
        public void SetEquipCompanionMode()
        {
            if (_currentMode == EquipMode.Companion)
            {
                return;
            }
            
            SetEquipMode(EquipMode.Companion);
            _layoutController.SetUpCards(_currentTrayController.GetICardListForCharacter());
            _currentTrayController.GenerateTrayCards();
            ValidateArrows();
        }
        
        public override void SetUpBookLayout(System.Action onReady)
        {
            // The initial mode is Ability, but no tray is made current here; the first
            // SelectCharacter call does that.
            _currentMode = EquipMode.Ability;

            // Trays need this back-reference before they generate cards, because AddCardToTray
            // passes it to each button's Init.
            _abilityTray.LoadoutController = this;
            _companionTray.LoadoutController = this;
            
            GameEventsManager.Instance.RegisterListener("ON_CARD_DRAGGED", OnCardDragged);
            GameEventsManager.Instance.RegisterListener("ON_CARD_RELEASED", OnCardReleased);
            GameEventsManager.Instance.RegisterListener("CARD_POPUP_ENABLED", PopupEnabled);
            GameEventsManager.Instance.RegisterListener("CARD_POPUP_DISABLED", PopupDisabled);
            
            // Creates one button per character, in CharacterManager order, so an index in
            // _characterButtonControllers matches the character's index in Characters.
            foreach (var character in CharacterManager.Instance.Characters)
            {
                // Character button
                var characterButtonPrefab = UIManager.LoadPrefab("UI/7.0_Abilities/ButtonCharacterImage");
                characterButtonPrefab.transform.SetParent(SelectCharacterContainer, false);
                var characterButtonController = characterButtonPrefab.GetComponent<AbilityLoadoutCharacterButtonController>();
                characterButtonController.Init(character, this);
                _characterButtonControllers.Add(characterButtonController);
            }

            var layoutPrefab = UIManager.LoadPrefab("UI/7.0_Abilities/AbilitiesLayout");
            // The layout is handed to the book controller before it is initialized with this
            // controller.
            _bookController.SetUpLayout(layoutPrefab);

            _layoutController = layoutPrefab.GetComponent<BookAbilitiesLayoutController>();
            _layoutController.Init(this);

            // set character selected
            for (int iter = 0; iter < _characterButtonControllers.Count; iter++)
            {
                // Matching is by ID, not by reference; only the first matching button is selected,
                // and false is passed to Select.
                if (_characterButtonControllers[iter].LoadoutCharacter.ID.Equals(CharacterManager.Instance.SelectedCharacter.ID))
                {
                    _characterButtonControllers[iter].Select(false);
                    break;
                }
            }

            // Unity's GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so
            // index 1 gives the left edge and the top, and index 2 gives the right edge.
            RectTransform trayTransform = TrayGlow.GetComponent<RectTransform>();
            Vector3[] corners = new Vector3[4];
            trayTransform.GetWorldCorners(corners);

            _trayLeft = corners[1].x;
            _trayRight = corners[2].x;
            _trayTop = corners[1].y;
            _trayRect = trayTransform.rect;

            // onReady runs after the layout and the character buttons exist, but before the
            // companion-tutorial mask check.
            if (onReady != null)
                onReady();
            
            // While FTE is enabled and the companion-unlock tutorial is incomplete, TabGroupMask
            // is hidden.
            if (Setup.FTEEnabled)
            {
                if (!FtueManager.Instance.IsFTEComplete(BELNEZA.Client.GamedataManager.Instance.Gamedata.Constants.GetCompanionUnlockFTEID()))
                {
                    TabGroupMask.SetActive(false);
                }
            }
        }
        
        public override void OnReady()
        {
        }

        /// <summary>
        /// Reselecting the same character does nothing. Otherwise the header is refreshed, every
        /// other button is deselected, the first/last flags are recomputed from the chosen button's
        /// index, and the book and the current tray are reloaded for the new character.
        /// loadLastPage only affects Ability mode; Companion mode refreshes cards without a page
        /// hint.
        /// </summary>
        public void SelectCharacter(Character character, AbilityLoadoutCharacterButtonController controller, bool loadLastPage = false)
        {
            if (_selectedCharacter == character)
            {
                return;
            }
            
            _firstCharacter = false;
            _lastCharacter = false;
            _selectedCharacter = character;
            UpdateCharacterInfo();
            for (int iter = 0; iter < _characterButtonControllers.Count; iter++)
            {
                if (_characterButtonControllers[iter] != controller)
                {
                    _characterButtonControllers[iter].Deselect();
                }
                else
                {
                    // Example: with three buttons, index 0 sets _firstCharacter, index 2 sets
                    // _lastCharacter, and index 1 sets neither.
                    if (iter == 0)
                    {
                        _firstCharacter = true;
                    }
                    else if (iter == _characterButtonControllers.Count - 1)
                    {
                        _lastCharacter = true;
                    }
                }
            }

            // On the first selection, a tray for the current mode is picked before any tray call
            // below.
            if (_currentTrayController == null)
            {
                // No current tray yet
                SetEquipMode(_currentMode);
            }

            if (_currentMode == EquipMode.Ability)
            {
                _layoutController.SetUpCards(_currentTrayController.GetICardListForCharacter(), loadLastPage);
            }
            else
            {
                _layoutController.RefreshCards(_currentTrayController.GetICardListForCharacter());
            }

            _currentTrayController.GenerateTrayCards();
            ValidateArrows();
        }
        
        /// <summary>
        /// Moves one step through CharacterManager.Characters from the selected character and
        /// selects that character's button. Nothing happens at either end of the list.
        /// </summary>
        public void JumpToCharacter(bool next)
        {
            // get next or prev character
            var charList = CharacterManager.Instance.Characters;
            for (int iter = 0; iter < charList.Count; iter++)
            {
                if (charList[iter] == _selectedCharacter)
                {
                    Character loadoutCharacter = null;

                    if (next)
                    {
                        // iter > Count - 2 holds only for the last index; for example, with 4
                        // characters, index 3 has no next.
                        if (iter > charList.Count - 2) return;
                        loadoutCharacter = charList[iter + 1];
                    }
                    else
                    {
                        if (iter < 1) return;
                        loadoutCharacter = charList[iter - 1];
                    }

                    for (int controllerItr = 0; controllerItr < _characterButtonControllers.Count; controllerItr++)
                    {
                        if (loadoutCharacter == _characterButtonControllers[controllerItr].LoadoutCharacter)
                        {
                            // Select receives true only when moving backward.
                            _characterButtonControllers[controllerItr].Select(!next);
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This public overload forwards a drop, with its position and card, to the current tray.
        /// The parameterless private OnCardReleased is the event listener that ends the drag glow
        /// and audio.
        /// </summary>
        public void OnCardReleased(GameObject card, Vector3 position, ICard ability)
        {
            _currentTrayController.OnCardReleased(card, position, ability);
        }

        /// <summary>
        /// Book-to-tray direction: a card changed in the book is reported to the current tray.
        /// </summary>
        public void OnAbilityUpdated(string id, ICard ability, bool upgrade = true)
        {
            _currentTrayController.OnCardUpdated(id, ability, upgrade);
        }
        
        /// <summary>
        /// Tray-to-book direction: a change that starts in the tray is reported to the layout.
        /// </summary>
        public void OnTrayAbilityUpdated(string id, ICard ability, bool upgrade = true)
        {
            _layoutController.OnAbilityUpdated(id, ability, upgrade);
        }

        /// <summary>
        /// While a card button is held, input is locked in the tray, the header and the book; the
        /// holding controller is excluded in the tray.
        /// </summary>
        public void OnAbilityButtonHeld(bool held, AbilityBase originController)
        {
            ToggleAbilityInput(held, originController);
            _layoutController.ToggleAbilitiesInput(held, originController);
        }

        /// <summary>
        /// With held true, this disables every tray slot except originController, every character
        /// button, Accept, both arrows and, if present, the affinity button. With held false, it
        /// re-enables them all.
        /// </summary>
        public void ToggleAbilityInput(bool held, AbilityBase originController)
        {
            _currentTrayController.ToggleSlotInput(held, originController);
            for (int iter = 0; iter < _characterButtonControllers.Count; iter++)
            {
                _characterButtonControllers[iter].CharacterButton.interactable = !held;
            }
            AcceptButton.Button.interactable = !held;
            LeftArrowButton.Button.interactable = !held;
            RightArrowButton.Button.interactable = !held;

            if (AffinityButton != null)
            {
                AffinityButton.Button.interactable = !held;
            }
        }

        public void OnAccept()
        {
            // Selections are submitted for every character, not just the selected one, with error
            // callbacks that do nothing. The mode then returns to the one stored in _modeConfig,
            // and ON_QUIT_LOADOUT is broadcast afterwards.
            for (int charIter = 0; charIter < CharacterManager.Instance.Characters.Count; charIter++)
            {
                CharacterManager.Instance.SelectAbilities(CharacterManager.Instance.Characters[charIter], (err) => { });
                CharacterManager.Instance.SelectCompanions(CharacterManager.Instance.Characters[charIter], err => { });
            }
            
            GameModeManager.Instance.SetMode(_modeConfig.PrevModeType, _modeConfig.PrevModeData);
            GameEventsManager.Instance.BroadcastMessage("ON_QUIT_LOADOUT");
        }

        public void OnPrevPage()
        {
            _layoutController.PrevPage();
            ValidateArrows();
        }

        public void OnNextPage()
        {
            _layoutController.NextPage();
            ValidateArrows();
        }
        
        public void OnNav()
        {
        }

        public void OnFilter()
        {
        }

        public void OnAuto()
        {
        }

        public void OnClickShop()
        {
            // Commits the same per-character selections as OnAccept, but broadcasts
            // ON_QUIT_LOADOUT before switching, then opens the main mode on the store window
            // filtered to Prism.
            for (int charIter = 0; charIter < CharacterManager.Instance.Characters.Count; charIter++)
            {
                CharacterManager.Instance.SelectAbilities( CharacterManager.Instance.Characters[charIter], (err) => { });
                CharacterManager.Instance.SelectCompanions( CharacterManager.Instance.Characters[charIter], err => { });
            }
            
            GameEventsManager.Instance.BroadcastMessage("ON_QUIT_LOADOUT");
            
            MainMode.Config config = new MainMode.Config();
            config.WindowToLoad = "UI/9.0_Store/9.2_Store";
            config.StoreFilter = StoreController.StoreFilter.Prism;
            GameModeManager.Instance.SetMode(GameModeManager.GameModeType.MainMode, config);
        }

        /// <summary>
        /// Handle of the looping drag sound. -1 means no loop is playing, which keeps repeated
        /// ON_CARD_DRAGGED events from starting extra loops.
        /// </summary>
        private int dragAudioInstance = -1;

        private void OnCardDragged()
        {
            TrayGlow.SetActive(true);
            if (dragAudioInstance == -1)
            {
                dragAudioInstance = AudioManager.Instance.PlayFromAudioBank("spellbook_magic_loop");
            }
        }

        /// <summary>
        /// Stops the loop at most once and resets the handle so the next drag can start a new one.
        /// </summary>
        private void StopAnyAudioLoops()
        {
            if (dragAudioInstance != -1)
            {
                AudioManager.Instance.StopFromId(dragAudioInstance);
                dragAudioInstance = -1;
            }
        }

        private void OnCardReleased()
        {
            StopAnyAudioLoops();
            TrayGlow.SetActive(false);
        }

        /// <summary>
        /// In Companion mode the arrows depend only on the page: left is disabled on page 0 and
        /// right on the last page. In Ability mode, left is disabled only on page 0 of the first
        /// character, and right only on the last page of the last character. Example: in Ability
        /// mode with MaxPages 3, CurrentSection 2 and the last character selected, right is
        /// DISABLED and left is IDLE.
        /// </summary>
        private void ValidateArrows()
        {
            // Validate Arrows
            if (_currentMode == EquipMode.Companion)
            {
                if (_layoutController.CurrentSection <= 0)
                {
                    LeftArrowButton.SetState(ButtonState.DISABLED);
                    RightArrowButton.SetState(ButtonState.IDLE);
                }
                else if (_layoutController.CurrentSection >= _layoutController.MaxPages - 1)
                {
                    RightArrowButton.SetState(ButtonState.DISABLED);
                    LeftArrowButton.SetState(ButtonState.IDLE);
                }
                else
                {
                    LeftArrowButton.SetState(ButtonState.IDLE);
                    RightArrowButton.SetState(ButtonState.IDLE);
                }
            }
            else if (_firstCharacter && _layoutController.CurrentSection <= 0)
            {
                LeftArrowButton.SetState(ButtonState.DISABLED);
                RightArrowButton.SetState(ButtonState.IDLE);
            }
            else if (_lastCharacter && _layoutController.CurrentSection >= _layoutController.MaxPages - 1)
            {
                RightArrowButton.SetState(ButtonState.DISABLED);
                LeftArrowButton.SetState(ButtonState.IDLE);
            }
            else
            {
                LeftArrowButton.SetState(ButtonState.IDLE);
                RightArrowButton.SetState(ButtonState.IDLE);
            }
        }
        
        /// <summary>
        /// True when pos lies between the tray's left and right world edges and at or below its top
        /// edge. There is no lower bound, so any point under the top within that width counts.
        /// </summary>
        public bool IsPositionNearTray(Vector3 pos)
        {
            bool condition = false;
            if (pos.x >= _trayLeft)
            {
                if (pos.x <= _trayRight)
                {
                    if (pos.y <= _trayTop)
                    {
                        // below
                        condition = true;
                    }
                }
            }

            return condition;
        }

        // Ability Node hover hit test
        public void PreviewEquip(Vector3 pos)
        {
            _currentTrayController.PreviewEquip(pos);
        }

        /// <summary>
        /// Plays the placement sound and refreshes the book, the XP bar and might; the might pulse
        /// plays only when upgrade is true.
        /// </summary>
        public void UpdateCharacter(bool upgrade = true)
        {
            AudioManager.Instance.PlayFromAudioBank("spellbook_card_place");
            _layoutController.OnCharacterUpdated();
            UpdatePlayerXP();
            UpdateCharacterMight(upgrade);
        }

        /// <summary>
        /// Fills the header for _selectedCharacter. The icon path appends the lower-cased affinity
        /// name, so an affinity named Foo loads icon_attack_foo. Null widgets and a missing sprite
        /// are skipped.
        /// </summary>
        private void UpdateCharacterInfo()
        {
            Sprite affinity = UIManager.LoadSprite("UI/CommonIcons/Card/icon_attack_" + _selectedCharacter.GetCharacterData().AffinityType.ToString().ToLower());
            if (HeroAffinityIcon != null && affinity != null) HeroAffinityIcon.sprite = affinity;
            if (HeroNameText != null) HeroNameText.text = _selectedCharacter.GetCharacterData().GetLocalizedName();

            UpdatePlayerXP();
            UpdateCharacterMight();
        }

        private void UpdatePlayerXP()
        {
            // Level and XP come from the user's stats, not from the selected character.
            int level = (int) ClientManager.Instance.UserStat.Level;
            int xp = (int) ClientManager.Instance.UserStat.XP;
            
            if (HeroLevelText != null) HeroLevelText.text = level.ToString();

            int levelCap = GameplayUtility.ParseConstant("grow_lvl_cap", 100);
            
            if (ExpProgressBar != null)
            {
                // At the level cap the bar is shown full with a max-level label; otherwise
                // progress is measured against the XP requirement for level + 1.
                if (level == levelCap)
                {
                    ExpProgressBar.Set(1, LocalizationManager.Instance.Localize("ID_TOPBAR_MAX_LEVEL"));
                }
                else
                {
                    var expData = BELNEZA.Client.GamedataManager.Instance.Gamedata.PlayerExperience.FindByPK(level + 1);
                    float expReq = expData.XpReq;
                    // expReq is a float, so the division is done in floating point. For example,
                    // xp 250 with a requirement of 1000 sets 0.25 and the label 250/1000.
                    ExpProgressBar.Set(xp/expReq, xp + "/" + expReq);
                }
            }
        }

        /// <summary>
        /// The might text updates whenever the widget exists; the pulse is optional. If a card
        /// popup is open, the pulse is deferred by subscribing PlayMightPulse to
        /// CARD_POPUP_DISABLED.
        /// </summary>
        private void UpdateCharacterMight(bool playPulse = false)
        {
            if (HeroMightText != null)
            {
                HeroMightText.text = GameplayUtility
                    .CalculateActorMight(_selectedCharacter)
                    .ToString();
            }

            if (playPulse && MightPulse != null)
            {
                if (_cardPopupOpen)
                {
                    GameEventsManager.Instance.RegisterListener("CARD_POPUP_DISABLED", PlayMightPulse);
                }
                else
                {
                    PlayMightPulse();
                }
            }
        }

        /// <summary>
        /// Plays the pulse only in Ability mode, restarting it if it is already playing. It always
        /// unsubscribes itself, so a deferred pulse fires once; OnDestroy also removes it if the
        /// popup never closes.
        /// </summary>
        private void PlayMightPulse()
        {
            if (_currentMode == EquipMode.Ability)
            {
                if (MightPulse.isPlaying)
                {
                    MightPulse.Stop();
                }

                MightPulse.Play();
            }
            GameEventsManager.Instance.UnregisterListener("CARD_POPUP_DISABLED", PlayMightPulse);
        }

        private void PopupEnabled()
        {
            // A null origin excludes no slot, so every tray slot with a controller loses input,
            // and the layout is told the same.
            _cardPopupOpen = true;
            ToggleAbilityInput(true, null);
            _layoutController.ToggleAbilitiesInput(true, null);
        }

        private void PopupDisabled()
        {
            // Clears the flag and restores input; a deferred PlayMightPulse can run on this same
            // event.
            _cardPopupOpen = false;
            ToggleAbilityInput(false, null);
            _layoutController.ToggleAbilitiesInput(false, null);
        }

        /// <summary>
        /// Equip queries are answered by whichever tray matches the current mode.
        /// </summary>
        public bool IsAbilityEquippable(ICard card)
        {
            return _currentTrayController.IsAbilityEquippable(card);
        }

        public bool IsAbilityEquipped(ICard card)
        {
            return _currentTrayController.IsAbilityEquipped(card);
        }

        public EquipMode GetCurrentEquipMode()
        {
            return _currentMode;
        }

        /// <summary>
        /// Stops any drag loop still playing and removes every listener added in SetUpBookLayout,
        /// plus any deferred PlayMightPulse subscription.
        /// </summary>
        private void OnDestroy()
        {
            StopAnyAudioLoops();
            GameEventsManager.Instance.UnregisterListener("ON_CARD_DRAGGED", OnCardDragged);
            GameEventsManager.Instance.UnregisterListener("ON_CARD_RELEASED", OnCardReleased);
            GameEventsManager.Instance.UnregisterListener("CARD_POPUP_ENABLED", PopupEnabled);
            GameEventsManager.Instance.UnregisterListener("CARD_POPUP_DISABLED", PopupDisabled);
            GameEventsManager.Instance.UnregisterListener("CARD_POPUP_DISABLED", PlayMightPulse);
        }
    }
}
