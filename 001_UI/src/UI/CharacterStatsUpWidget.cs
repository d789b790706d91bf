/*
 * Shows one character's level-up card: the name, a portrait, stat rows compared between the old
 * and new level, and a might value moving from the old character to the new one. Init fills the
 * card and starts a looping effect chosen by character ID. The owner then drives the Animation
 * clips through PlayIntro, ToggleStatsView, PlayOutro and the two skip methods, most of which end
 * on the idle clip or hand control back through an optional callback. _inStatsView tracks which
 * face is showing, and _statsAnimDone limits the stat animation to a single run.
 */
using System;
using BELNEZA.Client.Model;
using BELNEZA.Keystone;
using BELNEZA.Keystone.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class CharacterStatsUpWidget : ScrollViewCell
    {
        public class Config
        {
            public Character OldCharacter;
            public Character NewCharacter;
        }

        #region Variables

        [SerializeField]
        private TextMeshProUGUI _CharacterName;
        [SerializeField]
        private Image _CharacterImage;

        [SerializeField]
        private Color _Row1Color;
        [SerializeField]
        private Color _Row2Color;

        [SerializeField]
        private LevelUpStatsDisplayController _StatsWidgetController;
        [SerializeField]
        private LevelUpStatWidgetController _MightStatWidgetController;

        [SerializeField]
        private Animation _WidgetAnimation;
        [SerializeField]
        private FXUIController _FXController;

        private const string CLIP_PLAYER_STATS_IDLE = "PlayerStatsIdle";
        private const string CLIP_PLAYER_STATS_INTRO = "PlayerStatsIntro";
        private const string CLIP_PLAYER_STATS_OUTRO = "PlayerStatsOutro";
        private const string CLIP_PLAYER_STATS_SHOW = "PlayerStatsShow";
        private const string CLIP_PLAYER_STATS_HIDE = "PlayerStatsHide";

        /// <summary>
        /// Effect name format in which {0} is the character ID; ID hero01 would give
        /// ec_ui_stats_hero01_default.
        /// </summary>
        private const string CHARACTER_STAT_UP_EC = "ec_ui_stats_{0}_default";

        private bool _inStatsView = false;
        private bool _statsAnimDone = false;

        #endregion

        /// <summary>
        /// A null config is ignored. Both characters are read, the old one for its level and might
        /// and the new one for everything shown, so both must be set.
        /// </summary>
        public void Init(Config characterConfig)
        {
            if (characterConfig == null)
            {
                return;
            }

            // Every Init starts the card on its summary face.
            _inStatsView = false;
            _FXController.ECString = string.Format(CHARACTER_STAT_UP_EC, characterConfig.NewCharacter.ID);
            _FXController.PlayEC();
            if (characterConfig.NewCharacter != null)
            {
                _CharacterName.text = characterConfig.NewCharacter.GetCharacterData().GetLocalizedName();
                _CharacterImage.sprite = UIManager.LoadSprite("UI/CommonIcons/Portraits/icon_levelup_" + characterConfig.NewCharacter.ID,false, BELNEZA.AssetManager.AssetStorage.TEMPORARY);

                var stats = characterConfig.NewCharacter.GetStatData().GetStatInfoList();

                _StatsWidgetController.SetStats(stats, (int)characterConfig.OldCharacter.Level, (int)characterConfig.NewCharacter.Level, _Row1Color, _Row2Color);
                _MightStatWidgetController.Set("might", GameplayUtility.CalculateActorMight(characterConfig.OldCharacter,
                                                                                       characterConfig.OldCharacter.Evolution),
                                                 GameplayUtility.CalculateActorMight(characterConfig.NewCharacter,
                                                                                       characterConfig.NewCharacter.Evolution),
                                                                                            false);
            }
        }

        /// <summary>
        /// After the intro clip the card loops its idle clip, and the might counter is reset and
        /// replayed once the animator's Play trigger completes. onAnimComplete fires right after
        /// the intro clip and does not wait for the might animation.
        /// </summary>
        public void PlayIntro(Action onAnimComplete = null)
        {
            StartCoroutine(_WidgetAnimation.PlayWithCallback(CLIP_PLAYER_STATS_INTRO, () =>
            {
                _WidgetAnimation.Play(CLIP_PLAYER_STATS_IDLE);
                _MightStatWidgetController.ResetValue();
                StartCoroutine(_MightStatWidgetController.Animator.TriggerWithCallback("Play", () =>
                {
                    _MightStatWidgetController.Replay(true);
                }));
                if (onAnimComplete != null)
                {
                    onAnimComplete();
                }
            }));

        }

        public void ToggleStatsView(Action onAnimComplete = null)
        {
            // A caller that passes a callback also gets the might value animated when the stats
            // are first shown.
            bool animateMight = onAnimComplete != null;
            _inStatsView = !_inStatsView;
            if (_inStatsView)
            {
                _WidgetAnimation.Stop();
                // The stat rows animate only on the first switch to the stats face.
                if (!_statsAnimDone)
                {
                    _statsAnimDone = true;
                    _StatsWidgetController.PlayStatsAnimation(null, animateMight);
                }
                // The effect stops while the stats are visible and starts again once the hide clip
                // finishes.
                _FXController.StopEC();
                StartCoroutine(_WidgetAnimation.PlayWithCallback(CLIP_PLAYER_STATS_SHOW, () =>
                {
                    _WidgetAnimation.Play(CLIP_PLAYER_STATS_IDLE);
                    if (onAnimComplete != null)
                    {
                        onAnimComplete();
                    }
                }));
            }
            else
            {
                _WidgetAnimation.Stop();
                StartCoroutine(_WidgetAnimation.PlayWithCallback(CLIP_PLAYER_STATS_HIDE, () =>
                {
                    _WidgetAnimation.Play(CLIP_PLAYER_STATS_IDLE);
                    _FXController.PlayEC();
                    if (onAnimComplete != null)
                    {
                        onAnimComplete();
                    }
                }));
            }
        }

        /// <summary>
        /// Replays the might counter with false and fires the animator's Play trigger at once,
        /// instead of after the intro clip.
        /// </summary>
        public void SkipIntroAnimation()
        {
            _MightStatWidgetController.Replay(false);
            _MightStatWidgetController.Animator.SetTrigger("Play");
        }

        public void SkipAnimations()
        {
            // Stops the clip coroutines this card started and settles it on the idle clip.
            StopAllCoroutines();
            _WidgetAnimation.Stop();
            _WidgetAnimation.Play(CLIP_PLAYER_STATS_IDLE);
        }

        /// <summary>
        /// Plays the exit sound and the outro clip; unlike the other clips, it does not switch to
        /// idle afterwards.
        /// </summary>
        public void PlayOutro(Action onAnimComplete = null)
        {
            AudioManager.Instance.PlayFromAudioBank("ui_panel_woosh");
            StartCoroutine(_WidgetAnimation.PlayWithCallback(CLIP_PLAYER_STATS_OUTRO, () =>
            {
                if (onAnimComplete != null)
                {
                    onAnimComplete();
                }
            }));
        }
    }
}
