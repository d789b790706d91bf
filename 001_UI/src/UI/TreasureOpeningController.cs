/*
 * Plays a one-at-a-time reveal of a list of rewards in this window, then opens a summary window or
 * closes. Init copies or sorts the rewards, adds up the quantity of each ability, companion and
 * item id across the whole list, and starts the PlayReveal coroutine. For each reward,
 * ShowTreasure builds the card and shows the state from before that reward by subtracting the
 * still-unrevealed tally from the player's current totals. RevealAnimations then animates to the
 * state after the reward and lowers the tally. Taps set a shared flag that PlayReveal polls,
 * either to jump to the end state through SkipReveal or to move to the next reward. OnPressSkip
 * abandons the sequence early.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BELNEZA;
using static BELNEZA.AssetManager;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client.Model;
using BELNEZA.Events;
using BELNEZA.FTE;
using BELNEZA.Keystone;
using BELNEZA.Keystone.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Character = BELNEZA.Client.Model.Character;
using Consumables = BELNEZA.Client.Consumables;

namespace UI
{
    /// <summary>
    /// Window that drives the reveal sequence. Init must be called exactly once, with a config that
    /// has a non-null Treasures list, before any tap or skip handler runs, because those handlers
    /// read _config and _treasures.
    /// </summary>
    public class TreasureOpeningController : WindowController
    {
        /// <summary>
        /// Resource path under which this window is opened.
        /// </summary>
        public const string TREASURE_OPENING_PATH = "UI/9.0_Store/9.3_TreasureOpening";

        #region UI Variables
        [Header("UI Screens")]
        public ButtonBaseController SkipButton;

        /// <summary>
        /// The reveal animator gates the flow. Its "Play" trigger plays the card reveal, and taps
        /// during the FX wait are honoured only while layer 0 is in the "Play" state.
        /// </summary>
        [Header("Gacha Reveals")]
        public Transform TreasureContainer;
        public Animator RevealAnimator;
        public TextMeshProUGUI OpeningHeaderText;

        /// <summary>
        /// Animated counter of the rewards still to be revealed, updated twice per reward in
        /// PlayReveal.
        /// </summary>
        public Animator PullCountAnimator;
        public TextMeshProUGUI PullCountText;

        [Header("Ability")]
        public GameObject AbilityLayout;
        public TextMeshProUGUI AbilityAffinityText;
        public TextMeshProUGUI AbilityRarityText;
        public Image AbilityRarityBanner;
        public AbilityRarityGem AbilityRarityGem;
        public TextMeshProUGUI AbilityTargetTypeText;
        public TextMeshProUGUI AbilityDescriptionText;

        [Header("Item")]
        public GameObject ItemLayout;
        public Image ItemIcon;
        public TextMeshProUGUI ItemCount;
        public Animator ItemCountAnimator;

        /// <summary>
        /// Shown only for TeamXP rewards. It holds the level number and a bar whose text reads
        /// "xp/required xp for the next level".
        /// </summary>
        [Header("Team XP")]
        public GameObject TeamXpLayout;
        public TextMeshProUGUI TeamXpLvlText;
        public ProgressBarWidgetController TeamXpBar;

        /// <summary>
        /// Hidden in Init and in CheckTreasuresReceived under several conditions. Nothing here
        /// shows it again once it is hidden.
        /// </summary>
        [Header("Skip All Button")]
        public GameObject SkipAllButton;
        #endregion

        #region Private Members
        /// <summary>
        /// Set once by Init and read by every later step for the callbacks and flags.
        /// </summary>
        private TreasureOpeningConfig _config;
        /// <summary>
        /// Reveal order. It is either the sorted list built by SortTreasures or a plain copy of
        /// config.Treasures. It is also passed to the summary window.
        /// </summary>
        private List<TreasureSummaryController.TreasureConfig> _treasures;
        /// <summary>
        /// Reward currently on screen. ShowTreasure, RevealAnimations, SkipReveal and the text
        /// helpers all read it.
        /// </summary>
        private TreasureSummaryController.TreasureConfig _currentTreasure;

        /// <summary>
        /// Card view of the current ability or companion. ShowTreasure resets it to null for other
        /// types, and RevealAnimations checks that null to pick its branch.
        /// </summary>
        private AbilityCardView _currentAbilityController;
        private FXTreasureListener _fxListener;

        /// <summary>
        /// Handshake flags between coroutines and input. _waitForAnim is true while a count or bar
        /// animation runs. _isNewAbility records whether the current card was absent before the
        /// pull. _screenTapped is set by OnTapScreen and cleared by PlayReveal after each use.
        /// </summary>
        private bool _waitForAnim, _isNewAbility, _screenTapped;
        /// <summary>
        /// Cleared by the callback of the "Play" trigger started in ShowTreasure, or by a tap that
        /// skips. PlayReveal sets it back to true for every reward.
        /// </summary>
        private bool _waitForFX = true;
        private bool _initialized = false;

        /// <summary>
        /// Prefix for the dictionary key of rewards that have no id. For example, a soft currency
        /// reward gets the key prefix + "SoftCurrency". The same key is built in
        /// CheckTreasuresReceived, ShowTreasure, RevealAnimations and SkipReveal, so all four find
        /// the same entry.
        /// </summary>
        private const string TREASURE_CURRENCY_PREFIX = "belneza_currency_";

        /// <summary>
        /// Remaining received quantity per id, still to be revealed. Filled in
        /// CheckTreasuresReceived and lowered by the quantity of each reward once it has been
        /// shown, so subtracting the tally from a current total gives the count before the reward
        /// on screen.
        /// </summary>
        private Dictionary<string, int> _abilitiesReceivedById;
        private Dictionary<string, int> _companionsReceivedById;
        /// <summary>
        /// Like the two tallies above, for every other type. It also keeps Original, the starting
        /// count that ShowTreasure displays and that RevealAnimations counts up from.
        /// </summary>
        private Dictionary<string, ItemQuantity> _itemsReceivedById;

        /// <summary>
        /// Duration in seconds of the item count-up, because it is compared with a sum of
        /// Time.deltaTime.
        /// </summary>
        private float _totalAnimTimeForItemCount = 0.5f;

        /// <summary>
        /// Handles kept so that SkipReveal and OnPressSkip can stop these specific coroutines.
        /// </summary>
        private IEnumerator UpdateTreasureUpdateBarRoutine;
        private IEnumerator GrowTeamXpBarRoutine;
        private IEnumerator AnimateInventoryNumbersRoutine;
        private IEnumerator FXRoutine;
        private IEnumerator RevealAnimationsRoutine;
        #endregion

        #region Public Methods
        /// <summary>
        /// Options for one opening. Treasures is required. OnReveal receives each reward with its
        /// index, or -1 for an ability absent from the previous characters. OnComplete runs once
        /// the summary finishes, or when the window closes without a summary.
        /// </summary>
        public class TreasureOpeningConfig
        {
            public List<TreasureSummaryController.TreasureConfig> Treasures;
            public Action<TreasureSummaryController.TreasureConfig, int> OnReveal;
            public Action OnComplete;
            public bool ShowTreasureSummary = true;
            public bool PlayFXForEachReward = false;
            public bool AutoPlayFirstReward = false;
            public bool SortTreasures = true;
        }

        /// <summary>
        /// Starts the sequence. A second call, or a null config, returns at once. The dictionaries
        /// must exist before CheckTreasuresReceived fills them, and that tally must be complete
        /// before PlayReveal's first ShowTreasure subtracts from it.
        /// </summary>
        public void Init(TreasureOpeningConfig config)
        {
            if (_initialized || config == null)
            {
                return;
            }

            _config = config;

            if (SkipAllButton != null)
            {
                // Skip-all is pointless for a single reward and is withheld during the tutorial.
                // CheckTreasuresReceived can hide it further.
                if (FtueManager.Instance.InTutorial || _config.Treasures.Count <= 1)
                {
                    SkipAllButton.SetActive(false);
                }
            }

            // Set before the list is built, so a second Init cannot re-enter even while this call
            // is still running.
            _initialized = true;

            if (_config.SortTreasures)
            {
                SortTreasures(_config.Treasures);
            }
            else
            {
                // A copy rather than the caller's list, so this window's list holds only the
                // entries present at Init.
                _treasures = new List<TreasureSummaryController.TreasureConfig>();
                _treasures.AddRange(_config.Treasures);
            }

            gameObject.AddComponent<FXTreasureListener>();

            _abilitiesReceivedById = new Dictionary<string, int>();
            _companionsReceivedById = new Dictionary<string, int>();
            _itemsReceivedById = new Dictionary<string, ItemQuantity>();

            CheckTreasuresReceived();
            StartCoroutine(PlayReveal());
        }

        /// <summary>
        /// One pass over the list that sums quantities per id into three tallies. Duplicate ids
        /// accumulate: two ability rewards with the same id and quantities 2 and 3 store 5. The
        /// pass also hides skip-all when any ability or companion has gamedata rarity 5 or more, or
        /// when any reward is a Character.
        /// </summary>
        private void CheckTreasuresReceived()
        {
            for (int i = 0; i < _treasures.Count; ++i)
            {
                TreasureSummaryController.TreasureConfig config = _treasures[i];
                string id = config.Treasure.GetID();

                if (config.Treasure.ConsumableType() == Consumables.Types.Ability)
                {
                    if (_abilitiesReceivedById.ContainsKey(id))
                    {
                        _abilitiesReceivedById[id] += config.Treasure.GetQuantity();
                    }
                    else
                    {
                        _abilitiesReceivedById.Add(id, config.Treasure.GetQuantity());
                    }
                    // A missing gamedata row leaves the button as it is, because the rarity check
                    // is skipped.
                    AbilityData ability = GamedataManager.Instance.Gamedata.Abilities.FindByPK(id);
                    if (ability != null)
                    {
                        int rarity = ability.Rarity;
                        if (rarity >= 5)
                        {
                            if (SkipAllButton != null) SkipAllButton.SetActive(false);
                        }
                    }
                }
                else if (config.Treasure.ConsumableType() == Consumables.Types.Companion)
                {
                    if (_companionsReceivedById.ContainsKey(id))
                    {
                        _companionsReceivedById[id] += config.Treasure.GetQuantity();
                    }
                    else
                    {
                        _companionsReceivedById.Add(id, config.Treasure.GetQuantity());
                    }
                    CompanionData companion = GamedataManager.Instance.Gamedata.Companions.FindByPK(id);
                    if (companion != null)
                    {
                        int rarity = companion.Rarity;
                        if (rarity >= 5)
                        {
                            if (SkipAllButton != null) SkipAllButton.SetActive(false);
                        }
                    }
                }
                else
                {
                    if (config.Treasure.ConsumableType() == Consumables.Types.Character)
                    {
                        if (SkipAllButton != null) SkipAllButton.SetActive(false);
                    }
                    // Currencies have no id, so they are keyed by type. This matches the keys
                    // built later.
                    if (string.IsNullOrEmpty(id))
                    {
                        id = TREASURE_CURRENCY_PREFIX + config.Treasure.ConsumableType().ToString();
                    }
                    // ItemQuantity is a class, so this increments the stored object in place.
                    if (_itemsReceivedById.ContainsKey(id))
                    {
                        _itemsReceivedById[id].Received += config.Treasure.GetQuantity();
                    }
                    else
                    {
                        _itemsReceivedById.Add(id, new ItemQuantity() {Received = config.Treasure.GetQuantity()});
                    }
                }
            }
        }

        /// <summary>
        /// Abandons the reveal at any point. It stops the running coroutines, applies the RateMyApp
        /// check that per-card reveals would otherwise have triggered, and either opens the summary
        /// (then shows the team level-up popup if the level rose) or completes and closes directly.
        /// In the direct path, OnComplete runs before Close.
        /// </summary>
        public void OnPressSkip()
        {
            StopAllCoroutines();

            if (UpdateTreasureUpdateBarRoutine != null)
            {
                StopCoroutine(UpdateTreasureUpdateBarRoutine);
            }
            if (GrowTeamXpBarRoutine != null)
            {
                StopCoroutine(GrowTeamXpBarRoutine);
            }
            if (AnimateInventoryNumbersRoutine != null)
            {
                StopCoroutine(AnimateInventoryNumbersRoutine);
            }
            if (FXRoutine != null)
            {
                StopCoroutine(FXRoutine);
            }
            if (RevealAnimationsRoutine != null)
            {
                StopCoroutine(RevealAnimationsRoutine);
            }

            // Skipped cards never reach SetTreasureLocalizedText, so the flag for new high-rarity
            // cards is evaluated over the whole list here.
            CheckRMAConditions();

            if (_config.ShowTreasureSummary)
            {
                // The delegate runs after the summary window's load attempt, whether or not that
                // window loaded.
                ShowTreasureSummary(delegate
                {
                    // Compares the team level stored before the pull with the current level. For
                    // example, an old level of 7 and a current level of 8 opens the popup for
                    // level 8.
                    if (CharacterManager.Instance.GetPreviousTeamConfig() != null && CharacterManager.Instance.GetPreviousTeamConfig().OldTeamLevel < (int)ClientManager.Instance.UserStat.Level)
                    {
                        GameObject win = WindowsManager.Instance.OpenWindow("UI/1.0_Results/0.3_TeamLevelUp", UILayer.POPUP);
                        LevelUpPopupController popup = win.GetComponent<LevelUpPopupController>();
                        popup.Init((int)ClientManager.Instance.UserStat.Level, null, null);
                    }
                });
            }
            else
            {
                if (_config.OnComplete != null)
                {
                    _config.OnComplete();
                }
                Close();
            }
        }

        /// <summary>
        /// Opens the summary asynchronously and passes it the reveal list. OnComplete is forwarded
        /// to the summary's own completion, so it fires only when the summary finishes, not here.
        /// This window closes as soon as the summary is set up. onOpen runs in every case, even
        /// when the load returned no screen.
        /// </summary>
        private void ShowTreasureSummary(Action onOpen = null)
        {
            WindowsManager.Instance.OpenWindowAsync("UI/2.0_Campaign/2.2.4.2_TreasureSummary", delegate(GameObject screen)
            {
                if (screen != null)
                {
                    TreasureSummaryController treasureSummaryController = screen.GetComponent<TreasureSummaryController>();
                    if (treasureSummaryController != null)
                    {
                        treasureSummaryController.Init(_treasures, delegate
                        {
                            if (_config.OnComplete != null)
                            {
                                _config.OnComplete();
                            }
                        });

                        Close();
                    }
                }
                if (onOpen != null)
                {
                    onOpen();
                }
            }, UILayer.POPUP);
        }

        /// <summary>
        /// Called from screen input. It only raises a flag, and PlayReveal decides whether the tap
        /// skips, advances or is ignored.
        /// </summary>
        public void OnTapScreen()
        {
            _screenTapped = true;
        }
        #endregion

        #region Protected Methods

        /// <summary>
        /// Rebuilds _treasures in display order: all other types (currencies, companions, team XP
        /// and the like) first, then recipes, then gems, then abilities in ascending gamedata
        /// rarity, and characters last. Entries that are null, or whose Treasure is null, are
        /// dropped.
        /// </summary>
        private void SortTreasures(List<TreasureSummaryController.TreasureConfig> treasures)
        {
            _treasures = new List<TreasureSummaryController.TreasureConfig>();
            List<TreasureSummaryController.TreasureConfig> crystals = new List<TreasureSummaryController.TreasureConfig>();
            List<TreasureSummaryController.TreasureConfig> recipe = new List<TreasureSummaryController.TreasureConfig>();
            List<TreasureSummaryController.TreasureConfig> abilities = new List<TreasureSummaryController.TreasureConfig>();
            List<TreasureSummaryController.TreasureConfig> treasureCurrencies = new List<TreasureSummaryController.TreasureConfig>();

            List<TreasureSummaryController.TreasureConfig> chars = new List<TreasureSummaryController.TreasureConfig>();

            //Iterate through the treasure we got and organize them by:
            // Treasure Currency (Ex. Gold)
            // Ingredients
            // Crystals
            // Abilities
            // Heroes
            for (int i = 0; i < treasures.Count; ++i)
            {
                // Null entries are left out, so they never reach the reveal loop.
                if (treasures[i] == null || treasures[i].Treasure == null)
                {
                    continue;
                }

                if (treasures[i].Treasure.ConsumableType() == Consumables.Types.Gem)
                {
                    crystals.Add(treasures[i]);
                }
                else if (treasures[i].Treasure.ConsumableType() == Consumables.Types.Recipe)
                {
                    recipe.Add(treasures[i]);
                }
                else if (treasures[i].Treasure.ConsumableType() == Consumables.Types.Ability)
                {
                    abilities.Add(treasures[i]);
                }
                else if (treasures[i].Treasure.ConsumableType() == Consumables.Types.Character)
                {
                    chars.Add(treasures[i]);
                }
                else
                {
                    // Catch-all bucket, which includes Companion and TeamXP, so those types show
                    // before recipes.
                    treasureCurrencies.Add(treasures[i]);
                }
            }

            //Add the other consumable treasure types first.
            _treasures.AddRange(treasureCurrencies);
            _treasures.AddRange(recipe);
            _treasures.AddRange(crystals);

            //Sort the abilities by rarity. Low to high.
            abilities.Sort(delegate(TreasureSummaryController.TreasureConfig a, TreasureSummaryController.TreasureConfig b)
            {
                // List.Sort is not stable, so abilities of equal rarity may not keep their input
                // order.
                AbilityData aAbility = GamedataManager.Instance.Gamedata.Abilities.FindByPK(a.Treasure.GetID());
                AbilityData bAbility = GamedataManager.Instance.Gamedata.Abilities.FindByPK(b.Treasure.GetID());
                return aAbility.Rarity.CompareTo(bAbility.Rarity);
            });
            _treasures.AddRange(abilities);

            //Add the character/hero
            _treasures.AddRange(chars);
        }

        #region Coroutines
        /// <summary>
        /// Main loop, one pass per reward. It resets the container and layouts, reports the reward
        /// through OnReveal, shows the card, and waits for the reveal FX; a valid tap there skips
        /// to the end state. It then runs the follow-up animations and waits on them, where a tap
        /// also skips, and finally waits for a tap to advance. After the last reward it opens the
        /// summary, or closes and then invokes OnComplete.
        /// </summary>
        private IEnumerator PlayReveal()
        {
            // Get previous character abilities
            Dictionary<string, string> previousAbilities = new Dictionary<string, string>();
            for (int a = 0; a < CharacterManager.Instance.PreviousCharacters.Count; a++)
            {
                Character prevChar = CharacterManager.Instance.PreviousCharacters[a];
                for (int j = 0; j < prevChar.Abilities.Count; j++)
                {
                    // Builds a set of ability ids owned before the pull, used below to decide the
                    // OnReveal index. Only the keys matter.
                    previousAbilities.Add(prevChar.Abilities[j].Id, null);
                }
            }

            for (int i = 0; i < _treasures.Count; ++i)
            {
                // Drops any tap left over from the previous reward, so it cannot skip or advance
                // this one.
                _screenTapped = false;
                for (int c = 0; c < TreasureContainer.childCount; ++c)
                {
                    // Clears the previous card. Destroy is deferred to the end of the frame, so
                    // childCount stays valid inside this loop.
                    Destroy(TreasureContainer.GetChild(c).gameObject);
                }
                AbilityLayout.SetActive(false);
                ItemLayout.SetActive(false);
                TeamXpLayout.SetActive(false);

                // Shows the count including the current reward. For example, 5 rewards at i = 0
                // show "5" here and "4" after the pull animation is triggered below.
                PullCountText.text = (_treasures.Count - i).ToString();
                _currentTreasure = _treasures[i];

                if (_config.OnReveal != null)
                {
                    // Need to check if ability is previously obtained. Ability with rarity of ultra rare (or higher) shows its own animation. If it's shown, and the logic requires to show reward per animation, we should skip showing the reward.
                    if (_currentTreasure.Treasure.ConsumableType().Equals(Consumables.Types.Ability))
                    {
                        // Abilities absent from the previous characters report -1 instead of their
                        // index, which lets the receiver tell new abilities apart.
                        if (!previousAbilities.ContainsKey(_currentTreasure.Treasure.GetID()))
                        {
                            _config.OnReveal(_currentTreasure, -1);
                        }
                        else
                        {
                            _config.OnReveal(_currentTreasure, i);
                        }
                    }
                    else
                    {
                        _config.OnReveal(_currentTreasure, i);
                    }
                }

                // ShowTreasure runs here for every reward except the first, unless
                // AutoPlayFirstReward is set; with PlayFXForEachReward it never runs here. In the
                // cases where it does not run, the FX wait below ends through the tap path or
                // through anything else that clears _waitForFX.
                if (!_config.PlayFXForEachReward)
                {
                    if (i >= 1 || _config.AutoPlayFirstReward)
                    {
                        ShowTreasure();
                    }
                }

                PullCountAnimator.SetTrigger("Play");
                PullCountText.text = (_treasures.Count - (i + 1)).ToString();

                bool skipReveal = false;
                _waitForFX = true;

                // Waits for the "Play" trigger callback. A tap outside the "Play" state is
                // consumed and ignored, so an early tap cannot skip a card that has not started
                // revealing.
                while (_waitForFX)
                {
                    if (_screenTapped)
                    {
                        //Only recognize tapping if its in the correct state
                        if (RevealAnimator.GetCurrentAnimatorStateInfo(0).IsName("Play"))
                        {
                            SkipReveal();
                            _waitForFX = false;
                            _waitForAnim = false;
                            // Skipping already applied the end state, so RevealAnimations is not
                            // started, which keeps the tally from being reduced twice.
                            skipReveal = true;
                        }
                        _screenTapped = false;
                    }

                    yield return null;
                }

                _screenTapped = false;
                if (!skipReveal)
                {
                    // StartCoroutine runs the routine up to its first yield at once, so
                    // _waitForAnim is already true by the next line whenever an animation was
                    // started.
                    RevealAnimationsRoutine = RevealAnimations();
                    StartCoroutine(RevealAnimationsRoutine);
                }

                // A tap during a count or bar animation jumps straight to its end values.
                while (_waitForAnim)
                {
                    if (_screenTapped)
                    {
                        SkipReveal();
                        _waitForAnim = false;
                        _screenTapped = false;
                    }

                    yield return null;
                }

                // The event fires once, after the last reward has settled and before the final
                // tap.
                if (i == _treasures.Count - 1)
                {
                    GameEventsManager.Instance.BroadcastMessage("FTE_GACHA_ON_REVEAL");
                }
                _screenTapped = false;
                // Holds on the finished card until the player taps, then resets the animator for
                // the next reward.
                while (!_screenTapped)
                {
                    yield return null;
                }
                _screenTapped = false;
                RevealAnimator.SetTrigger("Refresh");
            }

            if (_config.ShowTreasureSummary)
            {
                ShowTreasureSummary();
            }
            else
            {
                Close();
                if (_config.OnComplete != null)
                {
                    _config.OnComplete();
                }
            }
        }

        /// <summary>
        /// Builds the card for _currentTreasure and sets the side panel to the state before this
        /// reward, then fires the "Play" trigger whose callback releases PlayReveal's FX wait.
        /// Before-state values are current totals minus the still-unrevealed tally from
        /// CheckTreasuresReceived. For example, 10 gold now with 7 gold still to reveal shows 3.
        /// </summary>
        private void ShowTreasure()
        {
            if (_currentTreasure == null)
            {
                return;
            }

            // Reset so that RevealAnimations takes the card branch only for abilities and
            // companions.
            _currentAbilityController = null;

            int quantity = _currentTreasure.Treasure.GetQuantity();
            string consumableID = _currentTreasure.Treasure.GetID();
            Consumables.Types consumableType = _currentTreasure.Treasure.ConsumableType();

            GameObject treasure = UIManager.LoadPrefab(CardPrefabsHelper.GetCardPrefabPathForConsumable(consumableType, consumableID), true, true, AssetStorage.TEMPORARY);
            // Passing false keeps the prefab's local layout instead of its world position.
            treasure.transform.SetParent(TreasureContainer, false);

            AudioManager.Instance.PlayFromAudioBank("ui_fx_cardreveal");

            switch (consumableType)
            {
                case Consumables.Types.Character:
                    CharacterCard tCharCard = treasure.GetComponent<CharacterCard>();
                    tCharCard.SetShimmer();

                    Character tCharacter = CharacterManager.Instance.GetCharacterByID(consumableID);
                    // Marks the character as unlocked in the data passed to the card before the
                    // card is initialised.
                    tCharacter.Unlocked = true;
                    tCharCard.Init(tCharacter);

                    AbilityLayout.SetActive(true);
                    if (AbilityRarityGem != null)
                    {
                        // Characters use a fixed rarity of 5 for the gem, the banner and, in
                        // SetCharacterLocalizedText, the rarity label.
                        AbilityRarityGem.Init(5);
                    }
                    if (AbilityRarityBanner != null)
                    {
                        Sprite bannerSprite = UIManager.LoadSprite("UI/CommonIcons/Card/banner_rarity_0" + 5, false, AssetStorage.TEMPORARY);
                        AbilityRarityBanner.sprite = bannerSprite;
                    }
                    SetCharacterLocalizedText(tCharacter);

                    AudioManager.Instance.PlayFromAudioBank("ui_fx_newability");
                    break;
                case Consumables.Types.Ability:
                case Consumables.Types.Companion:
                    _currentAbilityController = treasure.GetComponent<AbilityCardView>();

                    ICard abilityData = null;
                    if (consumableType == Consumables.Types.Ability)
                    {
                        // The lookups against previous characters and companions only decide
                        // newness: a null result means the card was not owned before the pull.
                        abilityData = CharacterManager.Instance.GetAbilityFromPreviousCharacterById(consumableID);
                    }
                    else
                    {
                        abilityData = CharacterManager.Instance.GetPreviousCompanionById(consumableID);
                    }
                    _isNewAbility = abilityData == null;

                    if (consumableType == Consumables.Types.Ability)
                    {
                        // The current data, which already includes this pull, is what the card
                        // displays.
                        abilityData = CharacterManager.Instance.GetAbilityFromCharacterById(consumableID);
                    }
                    else
                    {
                        abilityData = CharacterManager.Instance.GetPlayerCompanionById(consumableID);
                    }

                    _currentAbilityController.Init(abilityData, AbilityBase.CardMode.GACHA);
                    _currentAbilityController.AllowInput(false);
                    _currentAbilityController.ShowInventoryCount(quantity);

                    if (!_isNewAbility)
                    {
                        _currentAbilityController.ToggleNewBadge(false);
                    }

                    AbilityLayout.SetActive(true);

                    Color rarityColor = _currentAbilityController.GetRarityColor();

                    if (_isNewAbility)
                    {
                        AudioManager.Instance.PlayFromAudioBank("ui_fx_newability");
                    }

                    SetTreasureLocalizedText(_isNewAbility, abilityData, rarityColor);
                    int acc;
                    if(consumableType == Consumables.Types.Ability)
                    {
                      // Accumulated already counts every copy in this pull, so subtracting the
                      // unrevealed tally gives the level before this reward. For example, 12
                      // accumulated with 5 still pending shows 7.
                      acc = abilityData.Accumulated() - _abilitiesReceivedById[consumableID];
                    } else {
                      acc = abilityData.Accumulated() - _companionsReceivedById[consumableID];
                    }
                    // Sets the bar to the before-state. RevealAnimations later grows it by this
                    // reward's quantity.
                    StartCoroutine(_currentAbilityController.GetAbilityProgressBar().UpdateBar(AbilityProgressBarController.BarOptions.Set, acc, _currentAbilityController.GetRequiredDuplicatesForNextLevel())); //Show previous state of bar
                    if (AbilityRarityGem != null)
                    {
                        AbilityRarityGem.Init(abilityData.Rarity());
                    }

                    if (AbilityRarityBanner != null)
                    {
                        // The rarity is appended to the path. For example, rarity 3 loads
                        // ".../banner_rarity_03".
                        Sprite bannerSprite = UIManager.LoadSprite("UI/CommonIcons/Card/banner_rarity_0" + abilityData.Rarity(), false, AssetStorage.TEMPORARY);
                        AbilityRarityBanner.sprite = bannerSprite;
                    }
                    break;
                case Consumables.Types.Recipe:
                    TreasureSummaryWidgetController recipeController = treasure.GetComponent<TreasureSummaryWidgetController>();
                    recipeController.AmountObject.SetActive(true);
                    recipeController.Init(_currentTreasure);

                    ItemLayout.SetActive(true);
                    ItemIcon.sprite = recipeController.Icon.sprite;

                    // The before-count is clamped at zero in case the inventory reports fewer than
                    // the pending tally. The result is stored in Original as the starting point
                    // for RevealAnimations' count-up.
                    int originalRecipeQty = InventoryManager.Instance.Inventory.GetItemQuantity(consumableID) - _itemsReceivedById[consumableID].Received;
                    if (originalRecipeQty < 0)
                    {
                        originalRecipeQty = 0;
                    }
                    _itemsReceivedById[consumableID].Original = originalRecipeQty;
                    ItemCount.text = originalRecipeQty.ToString();
                    OpeningHeaderText.text = LocalizationManager.Instance.Localize("ID_GACHA_TREASURE");
                    break;
                case Consumables.Types.TeamXP:
                    TreasureSummaryWidgetController teamXpController = treasure.GetComponent<TreasureSummaryWidgetController>();
                    teamXpController.AmountObject.SetActive(true);
                    teamXpController.Init(_currentTreasure);

                    TeamXpLayout.SetActive(true);
                    OpeningHeaderText.text = LocalizationManager.Instance.Localize("ID_GACHA_TREASURE");

                    // The before-state comes from the team snapshot taken before the pull, unless
                    // that snapshot is missing or was already at the level cap, in which case the
                    // current level is shown.
                    CharacterManager.TeamConfig config = CharacterManager.Instance.GetPreviousTeamConfig();
                    int maxLevel = GameplayUtility.ParseConstant("grow_lvl_cap", 100, false);
                    if (config != null && config.OldTeamLevel != maxLevel)
                    {
                        //Uses the CompletedLevelPercentage because there is no guarantee the XP requirement of the current level is fixed. 
                        float oldPercentage = GamedataManager.Instance.Gamedata.PlayerExperience.CompletedLevelPercentage(config.OldTeamLevel, config.OldTeamXp);
                        TeamXpLvlText.text = config.OldTeamLevel.ToString();
                        // The text reads old XP over the XP required for the next level, that is,
                        // the row for level + 1.
                        TeamXpBar.Text.text = config.OldTeamXp + "/" + GamedataManager.Instance.Gamedata.PlayerExperience.FindByPK(config.OldTeamLevel + 1).XpReq;
                        TeamXpBar.Set(oldPercentage);
                    }
                    else
                    {
                        TeamXpLvlText.text = ClientManager.Instance.UserStat.Level.ToString();
                        if (ClientManager.Instance.UserStat.Level == maxLevel)
                        {
                            TeamXpBar.Text.text = LocalizationManager.Instance.Localize("ID_TOPBAR_MAX_LEVEL");
                            TeamXpBar.Set(1);
                        }
                        else
                        {
                            int xp = (int)ClientManager.Instance.UserStat.XP;
                            float percentage = GamedataManager.Instance.Gamedata.PlayerExperience.CompletedLevelPercentage((int)ClientManager.Instance.UserStat.Level, xp);
                            TeamXpBar.Text.text = xp + "/" + GamedataManager.Instance.Gamedata.PlayerExperience.FindByPK((int)ClientManager.Instance.UserStat.Level + 1).XpReq;
                            TeamXpBar.Set(percentage);
                        }
                    }
                    break;
                default:
                    TreasureSummaryWidgetController treasureController = treasure.GetComponent<TreasureSummaryWidgetController>();
                    treasureController.AmountObject.SetActive(true);
                    treasureController.Init(_currentTreasure);

                    ItemLayout.SetActive(true);
                    ItemIcon.sprite = treasureController.Icon.sprite;

                    int originalQty = 0;
                    // Same key rule as in CheckTreasuresReceived, so the tally lookup below finds
                    // the entry.
                    if (string.IsNullOrEmpty(consumableID))
                    {
                        consumableID = TREASURE_CURRENCY_PREFIX + consumableType.ToString();
                    }
                    if (Consumables.IsCurrency(consumableType))
                    {
                        OpeningHeaderText.text = LocalizationManager.Instance.Localize("ID_GACHA_CURRENCY");
                        // Each currency is read from its own user stat. Currency types outside
                        // these three leave the count at 0.
                        switch (_currentTreasure.Treasure.ConsumableType())
                        {
                            case Consumables.Types.SoftCurrency:
                                originalQty = (int)(ClientManager.Instance.UserStat.SoftCurrency - _itemsReceivedById[consumableID].Received);
                                break;
                            case Consumables.Types.HardCurrency:
                                originalQty = ClientManager.Instance.UserStat.TotalPremiumCurrency - _itemsReceivedById[consumableID].Received;
                                break;
                            case Consumables.Types.PrismCurrency:
                                originalQty = (int)(ClientManager.Instance.UserStat.PrismCurrency - _itemsReceivedById[consumableID].Received);
                                break;
                            default:
                                break;
                        }
                    }
                    else
                    {
                        originalQty = InventoryManager.Instance.Inventory.GetItemQuantity(consumableID) - _itemsReceivedById[consumableID].Received;
                        OpeningHeaderText.text = LocalizationManager.Instance.Localize("ID_GACHA_TREASURE");
                    }
                    if (originalQty < 0)
                    {
                        originalQty = 0;
                    }
                    ItemCount.text = originalQty.ToString();
                    _itemsReceivedById[consumableID].Original = originalQty;

                    break;
            }
            // FXRoutine is kept so that OnPressSkip can stop it. Its callback is what ends
            // PlayReveal's FX wait in the normal, untapped path.
            FXRoutine = RevealAnimator.TriggerWithCallback("Play",
                delegate
                {
                    _waitForFX = false;
                });

            StartCoroutine(FXRoutine);
        }

        /// <summary>
        /// Animates from the before-state set by ShowTreasure to the after-state, and sets
        /// _waitForAnim while doing so, so PlayReveal waits. Cards animate their progress bar, team
        /// XP grows its bar and may show a level-up popup, and items count up. Each branch lowers
        /// the matching tally by this reward's quantity when it finishes.
        /// </summary>
        private IEnumerator RevealAnimations()
        {
            if (_currentAbilityController != null)
            {
                AnimateReceivedAbility();
            }
            else if (_currentTreasure.Treasure.ConsumableType() == Consumables.Types.TeamXP)
            {
                int userLevel = (int)ClientManager.Instance.UserStat.Level;
                int userXp = (int)ClientManager.Instance.UserStat.XP;

                CharacterManager.TeamConfig prevConfig = CharacterManager.Instance.GetPreviousTeamConfig();
                int maxLevel = GameplayUtility.ParseConstant("grow_lvl_cap", 100, false);

                // With no team snapshot, or no level-up at the cap, _waitForAnim is never set, so
                // PlayReveal continues at once.
                if (prevConfig != null)
                {
                    //Grow bar to max
                    if (userLevel > prevConfig.OldTeamLevel)
                    {
                        _waitForAnim = true;
                        int maxXp = GamedataManager.Instance.Gamedata.PlayerExperience.FindByPK(prevConfig.OldTeamLevel + 1).XpReq;
                        string originalText = prevConfig.OldTeamXp + "/" + maxXp;
                        string maxXpText = maxXp + "/" + maxXp;
                        TeamXpBar.Text.text = originalText;
                        TMProExtension.Animate(TeamXpBar.Text, maxXpText, TeamXpBar.AnimConstantTime, false);
                        TeamXpBar.Grow(1,
                            delegate
                            {
                                TeamXpLvlText.text = userLevel.ToString();
                                if (userLevel == maxLevel)
                                {
                                    // At the cap there is no next level to grow into, so the bar
                                    // is pinned full, the max-level text is shown, and the popup
                                    // opens straight away.
                                    TeamXpBar.Set(1);
                                    TeamXpBar.Text.text = LocalizationManager.Instance.Localize("ID_TOPBAR_MAX_LEVEL");
                                    GameObject win = WindowsManager.Instance.OpenWindow("UI/1.0_Results/0.3_TeamLevelUp", UILayer.POPUP);
                                    LevelUpPopupController popup = win.GetComponent<LevelUpPopupController>();
                                    popup.Init(userLevel, null, null);
                                    _waitForAnim = false;
                                    // Called after every level-up popup here and in SkipReveal.
                                    CharacterManager.Instance.StoreOldTeamConfig();
                                }
                                else
                                {
                                    //Reset to 0
                                    TeamXpBar.Set(0);
                                    int newMaxXp = GamedataManager.Instance.Gamedata.PlayerExperience.FindByPK(userLevel + 1).XpReq;
                                    string newOriginalText = 0 + "/" + newMaxXp;
                                    string newCurrentXpText = userXp + "/" + newMaxXp;
                                    TeamXpBar.Text.text = newOriginalText;
                                    TMProExtension.Animate(TeamXpBar.Text, newCurrentXpText, TeamXpBar.AnimConstantTime, false);
                                    float completedPercentage = GamedataManager.Instance.Gamedata.PlayerExperience.CompletedLevelPercentage(userLevel, userXp);
                                    TeamXpBar.Grow(completedPercentage,
                                        delegate
                                        {
                                            GameObject win = WindowsManager.Instance.OpenWindow("UI/1.0_Results/0.3_TeamLevelUp", UILayer.POPUP);
                                            LevelUpPopupController popup = win.GetComponent<LevelUpPopupController>();
                                            popup.Init(userLevel, null, null);

                                            TeamXpBar.Text.text = userXp + "/" + GamedataManager.Instance.Gamedata.PlayerExperience.FindByPK(userLevel + 1).XpReq;
                                            _waitForAnim = false;
                                            CharacterManager.Instance.StoreOldTeamConfig();
                                        });
                                }
                            });
                    }
                    else if (userLevel < maxLevel)
                    {
                        // Same-level gain. The bar grows from its current fill to the new
                        // fraction, and the text animates from the old XP to the current XP.
                        float completedPercentage = GamedataManager.Instance.Gamedata.PlayerExperience.CompletedLevelPercentage(userLevel, userXp);
                        _waitForAnim = true;
                        int maxXp = GamedataManager.Instance.Gamedata.PlayerExperience.FindByPK(userLevel + 1).XpReq;
                        string originalText = prevConfig.OldTeamXp + "/" + maxXp;
                        string currentXpText = userXp + "/" + maxXp;
                        TeamXpBar.Text.text = originalText;
                        TMProExtension.Animate(TeamXpBar.Text, currentXpText, TeamXpBar.AnimConstantTime, false);
                        TeamXpBar.Grow(completedPercentage,
                            delegate
                            {
                                TeamXpLvlText.text = userLevel.ToString();
                                TeamXpBar.Text.text = userXp + "/" + GamedataManager.Instance.Gamedata.PlayerExperience.FindByPK(userLevel + 1).XpReq;
                                _waitForAnim = false;
                            });
                    }    
                }
            }
            else
            {
                string treasureId = _currentTreasure.Treasure.GetID();
                if (string.IsNullOrEmpty(treasureId))
                {
                    treasureId = TREASURE_CURRENCY_PREFIX + _currentTreasure.Treasure.ConsumableType().ToString();
                }
                if (_itemsReceivedById.ContainsKey(treasureId))
                {
                    int oldAccumulated = _itemsReceivedById[treasureId].Original;
                    // Counts from Original up by this reward's quantity. For example, 3 with
                    // quantity 4 counts to 7.
                    AnimateInventoryNumbersRoutine = AnimateIventoryNumbers(oldAccumulated, oldAccumulated + _currentTreasure.Treasure.GetQuantity());
                    yield return StartCoroutine(AnimateInventoryNumbersRoutine);
                    // Runs only after the count-up finishes. SkipReveal stops this routine before
                    // it gets here, so the tally is not lowered twice.
                    _itemsReceivedById[treasureId].Received -= _currentTreasure.Treasure.GetQuantity();
                }
            }
        }

        /// <summary>
        /// Grows the card's progress bar from the pre-reward accumulation by this reward's
        /// quantity. The matching tally is lowered in the bar's completion callback, so a stop
        /// before completion leaves the lowering to SkipReveal.
        /// </summary>
        private void AnimateReceivedAbility()
        {
            if (_currentAbilityController != null)
            {
                string id = _currentTreasure.Treasure.GetID();
                ICard abilityData = _currentAbilityController.GetCardData() as ICard;
                int cardAcc = abilityData.Accumulated();

                if (_currentAbilityController.GetCardData().GetCardType() == ICardType.ABILITY)
                {
                    if (_abilitiesReceivedById.ContainsKey(id))
                    {
                        // Example: Accumulated 12 with 5 pending starts the bar at 7 and grows it
                        // by this reward's quantity.
                        cardAcc = cardAcc - _abilitiesReceivedById[id]; //It already contains the levels we received so we should minus to get the original level
                        int quantity = _currentTreasure.Treasure.GetQuantity();
                        _waitForAnim = true;
                        UpdateTreasureUpdateBarRoutine = _currentAbilityController.GetAbilityProgressBar().TreasureUpdateBar(
                                        cardAcc,
                                        quantity,
                                        _currentAbilityController.GetRequiredDuplicatesForNextLevel(),
                                        delegate
                                        {
                                            _waitForAnim = false;
                                            _abilitiesReceivedById[id] -= quantity;
                                        });

                        StartCoroutine(UpdateTreasureUpdateBarRoutine);
                    }
                }
                else
                {
                    if (_companionsReceivedById.ContainsKey(id))
                    {
                        cardAcc = cardAcc - _companionsReceivedById[id]; //It already contains the levels we received so we should minus to get the original level
                        int quantity = _currentTreasure.Treasure.GetQuantity();
                        _waitForAnim = true;
                        UpdateTreasureUpdateBarRoutine = _currentAbilityController.GetAbilityProgressBar().TreasureUpdateBar(
                                        cardAcc,
                                        quantity,
                                        _currentAbilityController.GetRequiredDuplicatesForNextLevel(),
                                        delegate
                                        {
                                            _waitForAnim = false;
                                            _companionsReceivedById[id] -= quantity;
                                        });

                        StartCoroutine(UpdateTreasureUpdateBarRoutine);
                    }
                }
            }
        }

        /// <summary>
        /// Counts ItemCount from startAmount to targetAmount over _totalAnimTimeForItemCount
        /// seconds, with a pulse and a sound each time the shown integer changes. Mathf.Lerp clamps
        /// t to 1 and the loop runs one frame past the duration, so the last value shown is
        /// targetAmount. The int cast truncates: 3 to 6 at the halfway point shows 4 (from 4.5).
        /// With equal amounts it only plays the done sound.
        /// </summary>
        private IEnumerator AnimateIventoryNumbers(int startAmount, int targetAmount)
        {
            float time = 0;
            // Set inside the routine, which is already running by the time PlayReveal checks the
            // flag, because StartCoroutine runs up to the first yield immediately.
            _waitForAnim = true;
            int lastAmount = startAmount;
            int currAmount = startAmount;
            while (time <= _totalAnimTimeForItemCount)
            {
                time += Time.deltaTime;
                currAmount = (int)Mathf.Lerp(startAmount, targetAmount, time / _totalAnimTimeForItemCount);
                if (ItemCountAnimator != null && currAmount != lastAmount)
                {
                    AudioManager.Instance.PlayFromAudioBank("ui_fx_inventory_inc");
                    ItemCountAnimator.SetTrigger("Pulse");
                }
                ItemCount.text = currAmount.ToString();
                lastAmount = currAmount;
                yield return null;
            }
            AudioManager.Instance.PlayFromAudioBank("ui_fx_inventory_done");
            _waitForAnim = false;
        }
        #endregion

        /// <summary>
        /// Fills the side panel for an ability or companion card and raises the RateMyApp flag when
        /// a new card has rarity 4 or more. The header uses one of four localisation keys, chosen
        /// by card type and newness and formatted with the uppercased rarity name.
        /// </summary>
        private void SetTreasureLocalizedText(bool isNewAbility, ICard cardData, Color rarityColor)
        {
            if (isNewAbility && cardData.Rarity() >= 4)
            {
                RMAConditionMet();
            }

            if (AbilityAffinityText != null)
            {
                // The card's class id, lowercased, is looked up as a character. With no match, for
                // example a companion, the companion header text is shown instead.
                Character character = CharacterManager.Instance.FindCharacterById(cardData.Class().ToLower());
                string characterName = string.Empty;
                if (character != null)
                {
                    characterName = AbilityUIHelper.GetInlineAffinityByClass(character.GetCharacterData().ClassType) + " " + character.GetCharacterData().GetLocalizedName();
                }
                else
                {
                    characterName = LocalizationManager.Instance.Localize("ID_17_3_3_SELECTCOMPANION_HEADER");
                }
                AbilityAffinityText.text = characterName;
            }

            string rarity = AbilityUIHelper.GetLocalizedRarity(cardData.Rarity(), cardData.GetCardType());
            if (AbilityRarityText != null)
            {
                AbilityRarityText.text = rarity;
            }

            if (AbilityDescriptionText != null)
            {
                AbilityDescriptionText.text = GameplayUtility.ReplacePowerStringInDescription(cardData.Id(), cardData.LocalizedDescription());
            }

            if (AbilityTargetTypeText != null)
            {
                AbilityTargetTypeText.text = _currentAbilityController.GetCardData().TargetType();
            }

            if (OpeningHeaderText != null)
            {
                string header = string.Empty;
                if(cardData.GetCardType() == ICardType.ABILITY)
                {
                  if (isNewAbility)
                  {
                        header = string.Format(LocalizationManager.Instance.Localize("ID_GACHA_NEW_ABILITY"), rarity.ToUpper());
                  }
                  else
                  {
                        header = string.Format(LocalizationManager.Instance.Localize("ID_GACHA_ABILITY"), rarity.ToUpper());
                  }                
                } else {
                  if (isNewAbility)
                  {
                        header = string.Format(LocalizationManager.Instance.Localize("ID_GACHA_NEW_COMPANION"), rarity.ToUpper());
                  }
                  else
                  {
                        header = string.Format(LocalizationManager.Instance.Localize("ID_GACHA_COMPANION"), rarity.ToUpper());
                  }
                }
    
                // Wraps the header in a TextMeshPro font tag whose material name carries the
                // rarity. For example, rarity 4 uses material "CHAPARRALPRO-rarity_04".
                OpeningHeaderText.text = String.Format("<font=\"{0}\" material=\"{1}\">{2}", "CHAPARRALPRO-BOLD SDF", "CHAPARRALPRO-rarity_0" + cardData.Rarity(), header)
                                                        + "</font>";
            }
        }

        /// <summary>
        /// Side panel for a character reward. Every character reward raises the RateMyApp flag and
        /// is labelled with a fixed rarity of 5. The target type comes from the character's base
        /// ability after UpdateInfo refreshes it.
        /// </summary>
        private void SetCharacterLocalizedText(Character character)
        {
            RMAConditionMet();

            if (AbilityAffinityText != null)
            {
                string characterName = string.Empty;
                if (character != null)
                {
                    characterName = AbilityUIHelper.GetInlineAffinityByClass(character.GetCharacterData().ClassType) + " " + character.GetCharacterData().GetLocalizedName();
                }
                else
                {
                    characterName = LocalizationManager.Instance.Localize("ID_17_3_3_SELECTCOMPANION_HEADER");
                }
                AbilityAffinityText.text = characterName;
            }

            string rarity = AbilityUIHelper.GetLocalizedRarity(5, ICardType.ABILITY);
            if (AbilityRarityText != null)
            {
                AbilityRarityText.text = rarity;
            }

            if (AbilityDescriptionText != null)
            {
                AbilityDescriptionText.text = character.GetCharacterData().GetLocalizedDescription();
            }

            if (AbilityTargetTypeText != null)
            {
                ICard cBaseAbility = character.GetAbilityFromId(character.GetCharacterData().BaseAbility);
                cBaseAbility.UpdateInfo();
                AbilityTargetTypeText.text = cBaseAbility.TargetType();
            }

            if (OpeningHeaderText != null)
            {
                OpeningHeaderText.text = LocalizationManager.Instance.Localize("ID_GACHA_NEW_HERO");
            }
        }

        /// <summary>
        /// Jumps the current reward to its after-state. It stops the running animation for that
        /// type, writes the final values, and lowers the tally by this reward's quantity just as
        /// the normal path would. Final values are current totals minus (tally - quantity). For
        /// example, 10 gold now, 7 pending and quantity 3 gives 6.
        /// </summary>
        private void SkipReveal()
        {
            // Forces the animator back to "Idle" unless it is already there, so a skipped reveal
            // does not keep playing.
            if (!RevealAnimator.GetCurrentAnimatorStateInfo(0).IsName("Idle"))
            {
                RevealAnimator.SetTrigger("Idle");
            }

            Consumables.Types consumableType = _currentTreasure.Treasure.ConsumableType();
            string consumableID = _currentTreasure.Treasure.GetID();
            int quantity = _currentTreasure.Treasure.GetQuantity();

            if (string.IsNullOrEmpty(consumableID))
            {
                consumableID = TREASURE_CURRENCY_PREFIX + consumableType.ToString();
            }
            switch (consumableType)
            {
                case Consumables.Types.Ability://Sets the values to what it supposed to be
                    // Stopped before the tally is lowered, so the bar's completion callback, which
                    // also lowers it, does not run as well.
                    if (UpdateTreasureUpdateBarRoutine != null)
                    {
                        StopCoroutine(UpdateTreasureUpdateBarRoutine);
                    }

                    _currentAbilityController.GetAbilityProgressBar().StopBarRoutines();
                    if (_currentAbilityController != null && _abilitiesReceivedById.ContainsKey(consumableID))
                    {
                        // After-state. Example: Accumulated 12, tally 5 and quantity 2 give 12 - 3
                        // = 9.
                        int trueAcc = _currentAbilityController.GetCardData().Accumulated() - (_abilitiesReceivedById[consumableID] - quantity);
                        _abilitiesReceivedById[consumableID] -= quantity;
                        Color rarityColor = _currentAbilityController.GetRarityColor();

                        SetTreasureLocalizedText(_isNewAbility, _currentAbilityController.GetCardData(), rarityColor);

                        StartCoroutine(_currentAbilityController.GetAbilityProgressBar().UpdateBar(AbilityProgressBarController.BarOptions.Set,
                                                                                                trueAcc,
                                                                                                _currentAbilityController.GetRequiredDuplicatesForNextLevel()));
                    }
                    break;
                case Consumables.Types.Companion:
                    if (UpdateTreasureUpdateBarRoutine != null)
                    {
                        StopCoroutine(UpdateTreasureUpdateBarRoutine);
                    }

                    _currentAbilityController.GetAbilityProgressBar().StopBarRoutines();
                    if (_currentAbilityController != null && _companionsReceivedById.ContainsKey(consumableID))
                    {
                        int trueAcc = _currentAbilityController.GetCardData().Accumulated() - (_companionsReceivedById[consumableID] - quantity);
                        _companionsReceivedById[consumableID] -= quantity;
                        Color rarityColor = _currentAbilityController.GetRarityColor();

                        SetTreasureLocalizedText(_isNewAbility, _currentAbilityController.GetCardData(), rarityColor);

                        StartCoroutine(_currentAbilityController.GetAbilityProgressBar().UpdateBar(AbilityProgressBarController.BarOptions.Set,
                                                                                                trueAcc,
                                                                                                _currentAbilityController.GetRequiredDuplicatesForNextLevel()));
                    }
                    break;
                case Consumables.Types.Recipe:
                    if (AnimateInventoryNumbersRoutine != null)
                    {
                        StopCoroutine(AnimateInventoryNumbersRoutine);
                    }
                    // Recipes are counted against the inventory without clamping, unlike the
                    // before-state in ShowTreasure.
                    int itemQty = InventoryManager.Instance.Inventory.GetItemQuantity(consumableID) - _itemsReceivedById[consumableID].Received + quantity;
                    _itemsReceivedById[consumableID].Received -= quantity;
                    ItemCount.text = itemQty.ToString();
                    break;
                case Consumables.Types.TeamXP:
                    if (GrowTeamXpBarRoutine != null)
                    {
                        StopCoroutine(GrowTeamXpBarRoutine);
                    }
                    // Halts the bar's and the text's own coroutines so that no Grow callback can
                    // later overwrite the final values or open a second popup.
                    TeamXpBar.StopAllCoroutines();
                    TeamXpBar.StopBar();
                    TeamXpBar.Text.StopAllCoroutines();
                    int level = (int)ClientManager.Instance.UserStat.Level;
                    TeamXpLvlText.text = level.ToString();
                    string teamExpText = string.Empty;
                    if (ClientManager.Instance.UserStat.Level == GameplayUtility.ParseConstant("grow_lvl_cap", 100, false))
                    {
                        teamExpText = LocalizationManager.Instance.Localize("ID_TOPBAR_MAX_LEVEL");
                        TeamXpBar.Set(1);
                    }
                    else
                    {
                        int xp = (int)ClientManager.Instance.UserStat.XP;
                        float percentage = GamedataManager.Instance.Gamedata.PlayerExperience.CompletedLevelPercentage(level, xp);
                        teamExpText = xp + "/" + GamedataManager.Instance.Gamedata.PlayerExperience.FindByPK(level + 1).XpReq;
                        TeamXpBar.Set(percentage);
                    }

                    // A running text animation is stopped on the final string through its
                    // controller, so it does not keep writing afterwards.
                    TextAnimController tac = TeamXpBar.Text.GetComponent<TextAnimController>();
                    if (tac != null)
                    {
                        tac.StopAnimation(teamExpText);
                    }
                    else
                    {
                        TeamXpBar.Text.text = teamExpText;
                    }
                    // Same level-up check as in OnPressSkip. The popup and the StoreOldTeamConfig
                    // call replace those that the stopped Grow callbacks would have made.
                    if (CharacterManager.Instance.GetPreviousTeamConfig() != null && CharacterManager.Instance.GetPreviousTeamConfig().OldTeamLevel < level)
                    {
                        GameObject win = WindowsManager.Instance.OpenWindow("UI/1.0_Results/0.3_TeamLevelUp", UILayer.POPUP);
                        LevelUpPopupController popup = win.GetComponent<LevelUpPopupController>();
                        popup.Init(level, null, null);
                        CharacterManager.Instance.StoreOldTeamConfig();
                    }
                    break;
                default:
                    if (AnimateInventoryNumbersRoutine != null)
                    {
                        StopCoroutine(AnimateInventoryNumbersRoutine);
                    }

                    int qty = 0;

                    if (Consumables.IsCurrency(consumableType))
                    {
                        OpeningHeaderText.text = LocalizationManager.Instance.Localize("ID_GACHA_CURRENCY");
                        switch (_currentTreasure.Treasure.ConsumableType())
                        {
                            case Consumables.Types.SoftCurrency:
                                qty = (int)(ClientManager.Instance.UserStat.SoftCurrency - _itemsReceivedById[consumableID].Received + quantity);
                                break;
                            case Consumables.Types.HardCurrency:
                                qty = ClientManager.Instance.UserStat.TotalPremiumCurrency - _itemsReceivedById[consumableID].Received + quantity;
                                break;
                            case Consumables.Types.PrismCurrency:
                                qty = (int)(ClientManager.Instance.UserStat.PrismCurrency - _itemsReceivedById[consumableID].Received + quantity);
                                break;
                            default:
                                break;
                        }
                        ItemCount.text = qty.ToString();
                    }
                    else
                    {
                        qty = InventoryManager.Instance.Inventory.GetItemQuantity(consumableID) - _itemsReceivedById[consumableID].Received + quantity;
                    }
                    // Lowered once here. The stop below keeps RevealAnimations from lowering it
                    // again after its count-up.
                    _itemsReceivedById[consumableID].Received -= quantity;

                    ItemCount.text = qty.ToString();

                    break;
            }

            // Stopped last, after the per-type stops, so its pending post-yield steps never run.
            if (RevealAnimationsRoutine != null)
            {
                StopCoroutine(RevealAnimationsRoutine);
            }
        }
        #endregion

        #region RateMyApp
        /// <summary>
        /// Raises the RateMyApp flag at most once per call, for the first ability or companion that
        /// has gamedata rarity 4 or more and was not owned before the pull. It does nothing when
        /// RateMyAppUtil.Enabled is false.
        /// </summary>
        private void CheckRMAConditions()
        {
          if (!RateMyAppUtil.Enabled)
          {
              return;
          }
          for (int i = 0; i < _treasures.Count; ++i)
          {
              IConsumable consumable = _treasures[i].Treasure;
              bool conditionMet = false;
              if (consumable.ConsumableType() == Consumables.Types.Ability)
              {
                  AbilityData denominator = GamedataManager.Instance.Gamedata.Abilities.FindByPK(consumable.GetID());
                  conditionMet = denominator != null && denominator.Rarity >= 4;
              }
              else if (consumable.ConsumableType() == Consumables.Types.Companion)
              {
                  CompanionData denominator = GamedataManager.Instance.Gamedata.Companions.FindByPK(consumable.GetID());
                  conditionMet = denominator != null && denominator.Rarity >= 4;
              }
      
              if (conditionMet)
              {
                  ICard cardData = null;
                  if (consumable.ConsumableType() == Consumables.Types.Ability)
                  {
                      cardData = CharacterManager.Instance.GetAbilityFromPreviousCharacterById(consumable.GetID());
                  }
                  else if (consumable.ConsumableType() == Consumables.Types.Companion)
                  {
                    cardData = CharacterManager.Instance.GetPreviousCompanionById(consumable.GetID());
                  }
                  // A null lookup against previous characters and companions means the card is
                  // new, the same rule ShowTreasure uses for _isNewAbility.
                  if (cardData == null)
                  {
                      RMAConditionMet();
                      break;
                  }
              }
          }
        }

        private void RMAConditionMet()
        {
            RateMyAppUtil.Flag();
        }
        #endregion

        /// <summary>
        /// Drops the sprite references held by the two panel images before the window goes away.
        /// The banner sprites were loaded with AssetStorage.TEMPORARY in ShowTreasure.
        /// </summary>
        private void OnDestroy()
        {
            if (AbilityRarityBanner != null)
            {
                AbilityRarityBanner.sprite = null;
            }
            if (ItemIcon != null)
            {
                ItemIcon.sprite = null;
            }
        }

        /// <summary>
        /// Mutable per-id counts. It is a class so that the dictionary's stored object can be
        /// updated in place through the indexer. Original is the before-count shown by
        /// ShowTreasure, and Received is the quantity still to be revealed.
        /// </summary>
        private class ItemQuantity
        {
            internal int Original;
            internal int Received;
        }
    }
}
