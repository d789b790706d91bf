/*
 * Init creates one button per unlocked hero, picks the starting hero and tab, and then
 * SelectCharacter drives everything else. It stores the hero in SelectedCharacter, marks the
 * buttons, calls the mode's callback and then Refresh. Refresh redraws the buttons and info and
 * dispatches on _currentTab to the evolve panel or a tab controller, which reads SelectedCharacter
 * back from this controller. The evolve flow checks CanEvolve, calls the server and refreshes,
 * then hands a show-summary action to the mode callback, or runs it at once when there is none.
 */
using System;
using System.Collections.Generic;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client.Model;
using BELNEZA.Keystone.UI;
using TMPro;
using UnityEngine;
using static BELNEZA.AssetManager;

namespace UI
{
    /// <summary>
    /// HUD of the hero screen: one button per unlocked hero along the side, and the tabs that act
    /// on the selected hero (evolve, talents, gems, skins). The mode controller is told when the
    /// selection changes or the hero evolves, so it can swap the 3D model.
    /// </summary>
    public class CharacterManagementController : WindowController, ITabsControllerListener
    {
        /// <summary>
        /// Values are tab indices of TabsController, so the order must match the prefab.
        /// </summary>
        public enum Tabs : int
        {
            Evolve = 0,
            Skills = 1,
            Gems = 2,
            Skins = 3
        }

        public TabsController TabsController;
        public Transform CharacterButtonsContainer;
        public CharacterDisplayInfoController CharacterInfo;

        [Header("Evolve")]
        public ButtonBaseController EvolveButton;
        public TextMeshProUGUI EvolveLevelRequired;
        public GameObject MaxEvolution;

        [Header("Tabs")]
        public CharacterManagementSkillController SkillsTab;
        public CharacterManagementGemsController GemsTab;
        public CharacterManagementSkinsController SkinsTab;

        /// <summary>
        /// The tab controllers read this property from the controller passed to their Init. It
        /// stays null only when no hero is unlocked.
        /// </summary>
        public Character SelectedCharacter { get; private set; }

        /// <summary>
        /// The player's inventory as last received from the server.
        /// </summary>
        public Inventory UserInventory
        {
            get { return InventoryManager.Instance.Inventory; }
        }

        private CharacterManagementMode.Config _config;
        private Action<Character> _onCharacterSelected;
        private Action<Character, Action> _onCharacterEvolved;
        /// <summary>
        /// Starts from the config and is updated by OnTabBecameActive. Every Refresh redraws only
        /// the tab it names.
        /// </summary>
        private Tabs _currentTab;
        /// <summary>
        /// Holds the buttons in CharacterManager order, only for the prefabs that loaded.
        /// </summary>
        private List<CharacterManagementSelectCharacterController> _characterButtons = new List<CharacterManagementSelectCharacterController>();

        /// <summary>
        /// Starts on the hero the player last selected (or the first unlocked one) and on the tab
        /// the mode config asks for.
        /// </summary>
        public void Init(CharacterManagementMode.Config config, Action<Character> onCharacterSelected, Action<Character, Action> onCharacterEvolved)
        {
            _config = config;
            _onCharacterSelected = onCharacterSelected;
            _onCharacterEvolved = onCharacterEvolved;
            _currentTab = config.TabToOpen;

            Character first = null;
            foreach (Character character in CharacterManager.Instance.Characters)
            {
                if (!character.Unlocked)
                {
                    continue;
                }

                // When the prefab fails to load, the button is skipped but the hero still counts
                // as first. It can then be selected without a button.
                GameObject button = UIManager.LoadPrefab("UI/8.0_Character/CharacterManagementCharacterButton", true, true, AssetStorage.TEMPORARY);
                if (button != null)
                {
                    button.transform.SetParent(CharacterButtonsContainer, false);
                    CharacterManagementSelectCharacterController cell = button.GetComponent<CharacterManagementSelectCharacterController>();
                    cell.Init(this, character);
                    _characterButtons.Add(cell);
                }

                if (first == null)
                {
                    first = character;
                }
            }

            Character selected = CharacterManager.Instance.SelectedCharacter;
            // A remembered hero that is null or locked falls back to the first unlocked hero.
            if (selected == null || !selected.Unlocked)
            {
                selected = first;
            }

            // With no unlocked hero nothing is selected, and Refresh later returns early.
            if (selected != null)
            {
                SelectCharacter(selected);
            }

            TabsController.Init(this, (int)_config.TabToOpen);
        }

        /// <summary>
        /// Makes the hero the selected one everywhere (also for battles) and redraws the open tab.
        /// </summary>
        public void SelectCharacter(Character character)
        {
            SelectedCharacter = character;
            // Persists the choice in CharacterManager, so the next Init starts on this hero.
            CharacterManager.Instance.SelectCharacterById(character.ID);

            for (int i = 0; i < _characterButtons.Count; i++)
            {
                // Matches by reference. Only the button built for this exact Character object is
                // shown as selected.
                if (_characterButtons[i].Character == character)
                {
                    _characterButtons[i].ButtonController.SetState(ButtonState.SELECTED);
                }
                else
                {
                    _characterButtons[i].Deselect();
                }
            }

            if (_onCharacterSelected != null)
            {
                // The mode is told before Refresh, so the model can swap while the HUD redraws.
                _onCharacterSelected(character);
            }

            Refresh();
        }

        public override void Refresh()
        {
            base.Refresh();

            if (SelectedCharacter == null)
            {
                return;
            }

            for (int i = 0; i < _characterButtons.Count; i++)
            {
                _characterButtons[i].Refresh();
            }

            CharacterInfo.Init(SelectedCharacter);
            RefreshTab();
        }

        public void OnTabBecameActive(int index)
        {
            // An index outside 0 to 3 matches no case in RefreshTab, so nothing is redrawn.
            _currentTab = (Tabs)index;
            RefreshTab();
        }

        public void OnTabEnterBackground(int index)
        {
        }

        public void OnClickBack()
        {
            GameModeManager.Instance.SetMode(_config.PrevModeType, _config.PrevModeData, null, false);
        }

        /// <summary>
        /// Evolves the selected hero when it meets the next step's level and items; the summary
        /// popup opens once the mode controller has played the evolution.
        /// </summary>
        public void OnClickEvolve()
        {
            Character character = SelectedCharacter;
            // Stops here without a server call when requirements are unmet, e.g. Level 14 against
            // LevelRequired 15.
            if (character == null || !CanEvolve(character))
            {
                return;
            }

            // Built before the server call, so the summary popup receives the hero's state from
            // before evolving as its old state.
            Character oldCharacter = new Character(character);

            WindowsManager.ShowThrobber();
            CharacterManager.Instance.EvolveCharacter(character, (err) =>
            {
                // The throbber is hidden on both the error and the success path.
                WindowsManager.HideThrobber();
                if (err != null)
                {
                    // On error nothing is refreshed and no popup opens.
                    return;
                }

                Action showSummary = () =>
                {
                    GameObject popup = WindowsManager.Instance.OpenWindow("UI/8.0_Character/0.3_EvoSummary", UILayer.POPUP);
                    EvoUpPopupController summary = popup.GetComponent<EvoUpPopupController>();
                    // The popup gets the new evolution level, the before and after heroes, and
                    // Refresh to run when it is done.
                    summary.Init((int)character.GetEvolutionData().Level, oldCharacter, character, Refresh);
                };

                // Refreshes before the mode callback, so the HUD already shows the new evolution
                // while the mode plays it.
                Refresh();

                if (_onCharacterEvolved != null)
                {
                    // The mode controller runs showSummary when its own sequence ends. Without a
                    // callback the popup opens at once.
                    _onCharacterEvolved(character, showSummary);
                }
                else
                {
                    showSummary();
                }
            });
        }

        private void RefreshTab()
        {
            switch (_currentTab)
            {
                case Tabs.Evolve:
                    RefreshEvolve();
                    break;
                case Tabs.Skills:
                    SkillsTab.Init(this);
                    break;
                case Tabs.Gems:
                    GemsTab.Init(this);
                    break;
                case Tabs.Skins:
                    SkinsTab.Init(this);
                    break;
            }
        }

        private void RefreshEvolve()
        {
            EvolutionData next = GetNextEvolution(SelectedCharacter);

            // No next evolution means the hero is at max, so the marker is shown and the level
            // text is cleared.
            MaxEvolution.SetActive(next == null);
            EvolveLevelRequired.text = next != null ? next.LevelRequired.ToString() : string.Empty;
            // Stays disabled when there is no next step or when CanEvolve fails.
            EvolveButton.SetState(next != null && CanEvolve(SelectedCharacter) ? ButtonState.IDLE : ButtonState.DISABLED);
        }

        private static EvolutionData GetNextEvolution(Character character)
        {
            EvolutionData current = character.GetEvolutionData();
            // Null when the hero has no current evolution data, which CanEvolve and RefreshEvolve
            // treat as max.
            return current != null ? current.GetNextEvoData() : null;
        }

        /// <summary>
        /// Currencies are counted from the player's stats, every other item from the inventory.
        /// </summary>
        private static bool CanEvolve(Character character)
        {
            EvolutionData next = GetNextEvolution(character);
            // Example: Level 14 against LevelRequired 15 returns false before any item is checked.
            if (next == null || (int)character.Level < (int)next.LevelRequired)
            {
                return false;
            }

            if (next.CharacterRequiredItems != null)
            {
                foreach (GamedataKeyValueStringInteger item in next.CharacterRequiredItems)
                {
                    IConsumable consumable = Consumables.FindItemByKey(item.Key);
                    // Currencies are read from UserStat by consumable type. Anything else,
                    // including a key Consumables cannot find, is counted in the inventory by key.
                    int owned = (consumable != null && Consumables.IsCurrency(consumable))
                        ? ClientManager.Instance.UserStat.GetCurrency((int)consumable.ConsumableType())
                        : InventoryManager.Instance.GetQuantity(item.Key);

                    // Every item must be met, and the first shortfall returns false. Example:
                    // needing 30 of a key while owning 25 fails.
                    if (owned < item.GetValue())
                    {
                        return false;
                    }
                }
            }

            return true;
        }
    }
}
