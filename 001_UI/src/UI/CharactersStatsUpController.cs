/*
 * Builds the post-battle character level-up window, with one CharacterStatsUpWidget for each
 * character found in both CharacterManager's previous and current lists, and runs their animations
 * as a group. Start calls Init, which creates and fills the widgets and starts a staggered intro;
 * a touch blocker and _acceptInput keep input off until the last widget's intro reports back. The
 * toggle button flips every widget between its summary and stats faces. Close plays staggered
 * outros and closes the window after the last one, and OnSkipAnimations cuts either phase short.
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
    public class CharactersStatsUpController : WindowController
    {
        #region Variables

        [SerializeField]
        private Transform _CharacterStatsGroup;
        [SerializeField]
        private TextMeshProUGUI _ToggleStatsButtonText;
        [SerializeField]
        private CanvasGroup _ButtonCanvasGroup;
        [SerializeField]
        private GameObject _TouchBlocker;

        /// <summary>
        /// Delay between starting successive widgets, used for both the intro and the outro.
        /// </summary>
        [SerializeField]
        private float _IntervalBetweenWidgetsIntro = 0.5f;

        /// <summary>
        /// When false, characters that are still locked get no widget.
        /// </summary>
        [SerializeField]
        private bool _ShowLockedCharacters;

        /// <summary>
        /// Built once in Init from _IntervalBetweenWidgetsIntro and reused for every yield.
        /// </summary>
        private WaitForSeconds _intervalBetweenIntroSeconds;
        private List<CharacterStatsUpWidget> _characterStatsWidgets = new List<CharacterStatsUpWidget>();
        private bool _inStatsView;
        private bool _acceptInput = true;
        private bool _playingOutro = false;

        #endregion

        protected override void Start()
        {
            base.Start();
            Init();
        }

        private void Init()
        {
            _inStatsView = false;
            _intervalBetweenIntroSeconds = new WaitForSeconds(_IntervalBetweenWidgetsIntro);

            // Characters are matched by ID with a nested scan, so widgets follow the order of
            // PreviousCharacters, and a character that appears only in the current list gets no
            // widget.
            List<Character> previousCharacters = CharacterManager.Instance.PreviousCharacters;
            List<Character> currentCharacters = CharacterManager.Instance.Characters;

            //previous list contains current list of characters,
            //find these characters from their IDs and compare
            for (int i = 0; i < previousCharacters.Count; i++)
            {
                Character prevCharacter = previousCharacters[i];
                int compareIndex = -1;

                //iterate through current characters to find character
                //from same ID
                for (int j = 0; j < currentCharacters.Count; j++)
                {
                    if (prevCharacter.ID == currentCharacters[j].ID)
                    {
                        compareIndex = j;
                        break;
                    }
                }

                //if no comparitive character is found, skip as we cannot compare
                if (compareIndex == -1)
                {
                    Debug.Log("No new character info found for: " + prevCharacter.ID);
                    continue;
                }

                // skip locked characters if they arent to be shown
                if (!currentCharacters[compareIndex].Unlocked && !_ShowLockedCharacters)
                {
                    continue;
                }

                // create config to display character differences
                CharacterStatsUpWidget.Config config = new CharacterStatsUpWidget.Config();
                config.OldCharacter = prevCharacter;
                config.NewCharacter = currentCharacters[compareIndex];

                // create widget display prefab
                GameObject playerStatsUpWidget = UIManager.LoadPrefab("UI/1.0_Results/PlayerStatsUpWidget", true, true, AssetStorage.TEMPORARY);
                // A prefab that fails to load is skipped. One without the widget component stays
                // parented but is left out of the list, so it takes no part in the animations.
                if (playerStatsUpWidget != null)
                {
                    // parent to widget holder
                    playerStatsUpWidget.transform.SetParent(_CharacterStatsGroup, false);
                    CharacterStatsUpWidget characterStatsUpWidget = playerStatsUpWidget.GetComponent<CharacterStatsUpWidget>();
                    if (characterStatsUpWidget != null)
                    {
                        // initialize with configuration to populate widget data
                        characterStatsUpWidget.Init(config);
                        _characterStatsWidgets.Add(characterStatsUpWidget);
                    }
                }
            }

            _ToggleStatsButtonText.text = LocalizationManager.Instance.Localize("ID_BUTTON_SHOWSTATS");

            StartCoroutine(PlayIntroRoutine());
        }

        private IEnumerator PlayIntroRoutine()
        {
            AudioManager.Instance.PlayFromAudioBank("ui_fx_char_levelup_open");
            _acceptInput = false;
            _TouchBlocker.SetActive(true);
            // Each widget starts its intro one interval after the previous one, and only the last
            // widget's callback lifts the blocker and input lock. With three widgets and 0.5 s
            // spacing, the intros start at 0, 0.5 and 1.0 s.
            for (int i = 0; i < _characterStatsWidgets.Count; i++)
            {
                if (i == (_characterStatsWidgets.Count - 1))
                {
                    _characterStatsWidgets[i].PlayIntro(() =>
                    {
                        _acceptInput = true;
                        _TouchBlocker.SetActive(false);
                    });
                }
                else
                {
                    _characterStatsWidgets[i].PlayIntro();
                }
                yield return _intervalBetweenIntroSeconds;
            }
        }

        /// <summary>
        /// Ignored while an intro, toggle or outro holds the input lock. The label names the action
        /// the next press will take.
        /// </summary>
        public void OnClickToggleViewStats()
        {
            if (!_acceptInput)
            {
                return;
            }

            _inStatsView = !_inStatsView;
            if (_inStatsView)
            {
                _ToggleStatsButtonText.text = LocalizationManager.Instance.Localize("ID_BUTTON_HIDESTATS");
            }
            else
            {
                _ToggleStatsButtonText.text = LocalizationManager.Instance.Localize("ID_BUTTON_SHOWSTATS");
            }

            if (_characterStatsWidgets == null)
            {
                return;
            }
            // Input stays locked until the first widget finishes its show or hide clip. Only that
            // widget gets a callback, so only it also animates its might value when the stats are
            // first shown.
            _acceptInput = false;
            for (int i = 0; i < _characterStatsWidgets.Count; i++)
            {
                if (i == 0)
                {
                    _characterStatsWidgets[i].ToggleStatsView(() =>
                    {
                        _acceptInput = true;
                    });
                }
                else
                {
                    _characterStatsWidgets[i].ToggleStatsView();
                }
            }
        }

        /// <summary>
        /// Cuts the current phase short. During the outro, the widgets are snapped to idle and the
        /// window closes here directly instead of waiting for the last outro's callback. Otherwise
        /// every widget jumps to idle with its might counter triggered at once.
        /// </summary>
        public void OnSkipAnimations()
        {
            _TouchBlocker.SetActive(false);
            _acceptInput = true;
            StopAllCoroutines();

            if (_playingOutro)
            {
                for (int i = 0; i < _characterStatsWidgets.Count; i++)
                {
                    _characterStatsWidgets[i].SkipAnimations();
                }
                base.Close();
            }
            else
            {
                for (int i = 0; i < _characterStatsWidgets.Count; i++)
                {
                    _characterStatsWidgets[i].SkipAnimations();
                    _characterStatsWidgets[i].SkipIntroAnimation();
                }
            }
        }

        private IEnumerator PlayOutroRoutine()
        {
            // _playingOutro tells OnSkipAnimations to close the window instead of only skipping.
            _playingOutro = true;
            for (int i = 0; i < _characterStatsWidgets.Count; i++)
            {
                if (i == (_characterStatsWidgets.Count - 1))
                {
                    _characterStatsWidgets[i].PlayOutro(() =>
                    {
                        // base.Close closes the window itself, rather than re-entering this
                        // class's Close and restarting the outro.
                        base.Close();
                    });
                }
                else
                {
                    _characterStatsWidgets[i].PlayOutro();
                }
                yield return _intervalBetweenIntroSeconds;
            }
        }

        /// <summary>
        /// Declared with new, so it hides WindowController.Close instead of overriding it, and only
        /// calls made through this type play the outro. It locks input, shows the blocker and fades
        /// the buttons out before the staggered outro starts.
        /// </summary>
        public new void Close()
        {
            _acceptInput = false;
            _TouchBlocker.SetActive(true);
            _ButtonCanvasGroup.alpha = 0.0f;
            StartCoroutine(PlayOutroRoutine());
        }
    }
}
