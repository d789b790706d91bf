/*
 * Animates an ability card's progress bar on top of a ProgressBarWidgetController, which performs
 * the fill, grow and drain. UpdateBar is the coroutine entry point: Set fills at once, and Grow
 * and Drain wait on the shared _animDone flag until a completion callback sets it. Upgrade plays
 * the upgrade clip and then drains. Fill results go through SetAnimatorState, which swaps the bar
 * and arrow sprites between green for full and blue for partial. TreasureUpdateBar steps the count
 * up over time for reveals, growing the bar for each new value and looping a sound once the
 * threshold is reached.
 */
namespace UI
{
    using DG.Tweening;
    using static BELNEZA.AssetManager;
    using System.Collections;
    using TMPro;
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// Manages the progress bar of an Ability card
    /// </summary>
    [RequireComponent(typeof(ProgressBarWidgetController))]
    [RequireComponent(typeof(Animation))]
    public class AbilityProgressBarController : MonoBehaviour
    {
        /// <summary>
        /// Bar options for progress bar
        /// </summary>
        public enum BarOptions
        {
            Set,
            Grow,
            Drain,
            Upgrade
        }

        public Animation BarTextAnimator;
        public Image ArrowIcon;
        public Image BarSprite;

        /// <summary>
        /// Is bar tailored for treasure reveal
        /// </summary>
        internal bool IsTreasureReveal = false;

        /// <summary>
        /// Whether the increase sound loop is playing
        /// </summary>
        private bool _soundPlaying = false;

        /// <summary>
        /// Used when the bar reaches max to play a divot, prevents over animation.
        /// </summary>
        private bool _playedFullPulse = false;

        /// <summary>
        /// Cached reference to the Progress Bar Controller attached to this GameObject
        /// </summary>
        private ProgressBarWidgetController _progressBarController;

        /// <summary>
        /// Cached reference to the Animation Controller attached to this GameObject
        /// </summary>
        private Animation _progressBarAnimator;

        /// <summary>
        /// Interval between animating increasing number sound.
        /// </summary>
        private WaitForSeconds IncreaseForSoundInterval = new WaitForSeconds(0.1f);

        private bool _animDone = true;
        private float _gatchaAnimationTime = 1f;

        /// <summary>
        /// Anim String for ability progress animation
        /// </summary>
        private const string ANIM_BAR_PARTIAL = "AbilityCard01BarPartial";

        /// <summary>
        /// Anim String for ability progress animation
        /// </summary>
        private const string ANIM_BAR_FULL = "AbilityCard01BarFull";

        /// <summary>
        /// Anim String for ability progress animation
        /// </summary>
        private const string ANIM_BAR_UPGRADE = "AbilityCard01BarUpgrade";

        /// <summary>
        /// Anim String for ability progress animation
        /// </summary>
        private const string ANIM_PROGRESSION_TEXT_IDLE = "ProgressionTextGroupIdle";

        /// <summary>
        /// Anim String for ability progress animation
        /// </summary>
        public const string ANIM_PROGRESSION_TEXT_ADD = "ProgressionTextGroupAdd";

        /// <summary>
        /// Anim String for ability progress animation
        /// </summary>
        private const string ANIM_PROGRESSION_TEXT_FULL = "ProgressionTextGroupFull";

        /// <summary>
        /// Anim String for ability progress animation
        /// </summary>
        private const string ANIM_PROGRESSION_TEXT_FULL_IDLE = "ProgressionTextGroupFullIdle";

        private void Awake()
        {
            _progressBarController = GetComponent<ProgressBarWidgetController>();
            _progressBarAnimator = GetComponent<Animation>();
        }

        public IEnumerator UpdateBar(BarOptions option, int accumulated, int required, System.Action onComplete = null)
        {
            switch (option)
            {
                case BarOptions.Set:
                    SetBar(accumulated, required);
                    break;
                case BarOptions.Grow:
                    // The coroutine yields each frame until the completion callback sets
                    // _animDone; that callback runs onComplete first, so onComplete has already
                    // run when the coroutine ends.
                    _animDone = false;
                    GrowBar(accumulated, required, () =>
                    {
                        GrowAnimationDone();

                        if (onComplete != null)
                        {
                            onComplete();
                        }
                    });

                    while (!_animDone)
                    {
                        yield return null;
                    }

                    break;
                case BarOptions.Drain:
                    _animDone = false;

                    _progressBarController.Drain(0, () =>
                    {
                        GrowAnimationDone();

                        if (onComplete != null)
                        {
                            onComplete();
                        }
                    });

                    while (!_animDone)
                    {
                        yield return null;
                    }

                    break;
                case BarOptions.Upgrade:
                    // Upgrade waits for UpgradeBar, which drains through UpdateBar, and only then
                    // calls onComplete; accumulated and required are not used here.
                    yield return StartCoroutine(UpgradeBar());

                    if (onComplete != null)
                    {
                        onComplete();
                    }

                    break;
            }
        }

        public void StopBarRoutines()
        {
            // Stops coroutines on both the widget and this component, including any UpdateBar or
            // TreasureUpdateBar still waiting on _animDone.
            _progressBarController.StopAllCoroutines();
            StopAllCoroutines();
        }
 
        private void SetBar(int accumulatedCards, int requiredCards)
        {
            // A required value of -1 gives a count-only bar: fully filled, green, with x<count>
            // text.
            if (requiredCards == -1)
            {
                _progressBarController.Set(1, string.Format("x{0}", accumulatedCards));
                SetAnimatorState(true);
                return;
            }

            // Zero or negative values show an empty blue bar, and counts at or over the threshold
            // show a full green one. Otherwise the fill is the ratio: 3 of 4 gives 0.75 with text
            // 3/4.
            if (accumulatedCards <= 0 || requiredCards <= 0)
            {
                _progressBarController.Set(0, string.Format("{0}/{1}", accumulatedCards, requiredCards));
                SetAnimatorState(false);
            }
            else if (accumulatedCards >= requiredCards)
            {
                _progressBarController.Set(1, string.Format("{0}/{1}", accumulatedCards, requiredCards));
                SetAnimatorState(true);
            }
            else
            {
                _progressBarController.Set(((float)accumulatedCards / (float)requiredCards), string.Format("{0}/{1}", accumulatedCards, requiredCards));
                SetAnimatorState(false);
            }
        }

        private void GrowBar(int accumulatedCards, int requiredCards, System.Action onComplete)
        {
            if (requiredCards == -1)
            {
                _progressBarController.SetBarText("x" + accumulatedCards);
                _progressBarController.Set(1, string.Empty);
                SetAnimatorState(true);

                if (onComplete != null)
                {
                    onComplete();
                }

                return;
            }

            // The label is set to the target count before any change to the fill.
            _progressBarController.SetBarText(accumulatedCards + "/" + requiredCards);

            if (accumulatedCards <= 0 || requiredCards <= 0)
            {
                _progressBarController.Set(0, string.Empty);
                SetAnimatorState(false);

                if (onComplete != null)
                {
                    onComplete();
                }
            }
            else if (accumulatedCards < requiredCards)
            {
                _progressBarController.Grow(((float)accumulatedCards / (float)requiredCards), () =>
                {
                    SetAnimatorState(false);

                    if (onComplete != null)
                    {
                        onComplete();
                    }
                });
            }
            else if (accumulatedCards >= requiredCards)
            {
                // A bar that is already full skips the grow. Otherwise it grows to 1 and plays the
                // full text clip, but only the first time since _playedFullPulse was last reset;
                // only TreasureUpdateBar resets that flag.
                if (!_progressBarController.IsBarFull())
                {
                    _progressBarController.Grow(1, () =>
                    {
                        SetAnimatorState(true);

                        if (accumulatedCards >= requiredCards && !_playedFullPulse)
                        {
                            _playedFullPulse = true;
                            BarTextAnimator.Play(ANIM_PROGRESSION_TEXT_FULL);
                        }

                        if (onComplete != null)
                        {
                            onComplete();
                        }
                    });
                }
                else
                {
                    SetAnimatorState(true);

                    if (onComplete != null)
                    {
                        onComplete();
                    }
                }
            }
        }

        public void GrowToMaxLevel(int accumulated, System.Action onComplete)
        {
            // Fills the bar for a max-level card; the x<count> label is written in either branch.
            if (!_progressBarController.IsBarFull())
            {
                _progressBarController.Grow(1, () =>
                {
                    SetAnimatorState(true);

                    if (onComplete != null)
                    {
                        onComplete();
                    }
                });
            }
            else
            {
                SetAnimatorState(true);

                if (onComplete != null)
                {
                    onComplete();
                }
            }

            _progressBarController.Text.text = "x" + accumulated;
        }

        public void SetMaxLevel(int accumulated)
        {
            // Immediate form of GrowToMaxLevel that also shows the label and stops the upgrade
            // pulse.
            _progressBarController.Set(1, string.Empty);
            ToggleTextVisibility(true);
            SetAnimatorState(true);
            TogglePulseLoopAnimation(false);
            _progressBarController.Text.text = "x" + accumulated;
        }

        /// <summary>
        /// Handle the upgrade bar animation
        /// </summary>
        private IEnumerator UpgradeBar()
        {
            // Stop halts any clip the Animation was playing before the upgrade clip starts. The
            // bar then drains to 0 and returns to the blue state in OnUpgradeAnimationComplete.
            SetAnimatorState(true);
            _progressBarAnimator.Stop();
            _progressBarAnimator.Play(ANIM_BAR_UPGRADE);

            yield return StartCoroutine(UpdateBar(BarOptions.Drain, 0, 0, OnUpgradeAnimationComplete));
        }

        /// <summary>
        /// Called after drain finishes
        /// </summary>
        private void OnUpgradeAnimationComplete()
        {
            SetAnimatorState(false);
        }

        public IEnumerator TreasureUpdateBar(int currentAccumulated, int increaseAmount, int requiredCards, System.Action onComplete)
        {
            int startAmount = currentAccumulated;
            int targetAmount = currentAccumulated + increaseAmount;
            int lastAmount = currentAccumulated;

            float time = 0;
            _playedFullPulse = false;

            // AnimConstantTime is the reveal time divided by the increase: an increase of 4 over 1
            // s gives 0.25.
            _progressBarController.AnimConstantTime = _gatchaAnimationTime / increaseAmount;

            while (time <= _gatchaAnimationTime)
            {
                time += Time.deltaTime;

                // The int cast truncates the lerp, so the count changes only on whole steps; once
                // time passes _gatchaAnimationTime, the lerp clamps to targetAmount. Starting from
                // 2 with an increase of 4 and 5 required, the counts 3, 4, 5 and 6 are each grown
                // in turn, and the sound loop starts at 5.
                currentAccumulated = (int)Mathf.Lerp(startAmount, targetAmount, time / _gatchaAnimationTime);

                if(lastAmount != currentAccumulated)
                {
                    lastAmount = currentAccumulated;

                    if (BarTextAnimator != null)
                    {
                        // While the full clip is playing, the add clip is queued after it instead
                        // of interrupting it.
                        if (BarTextAnimator.IsPlaying(ANIM_PROGRESSION_TEXT_FULL))
                        {
                            BarTextAnimator.PlayQueued(ANIM_PROGRESSION_TEXT_ADD);
                        }
                        else
                        {
                            BarTextAnimator.Play(ANIM_PROGRESSION_TEXT_ADD);
                        }
                    }

                    _animDone = false;
                    StartCoroutine(UpdateBar(BarOptions.Grow, currentAccumulated, requiredCards, () =>
                    {
                        GrowAnimationDone();
                    }));

                    // Frames spent waiting here do not advance time, so the reveal can run longer
                    // than _gatchaAnimationTime.
                    while (!_animDone)
                    {
                        yield return null;
                    }

                    if (currentAccumulated >= requiredCards && !_soundPlaying)
                    {
                        _soundPlaying = true;
                        StartCoroutine(NumberIncreaseSound());
                    }
                }

                yield return null;
            }

            // Clearing the flag ends the NumberIncreaseSound loop at its next check.
            _soundPlaying = false;

            if (onComplete != null)
            {
                onComplete();
            }
        }

        private void GrowAnimationDone()
        {
            _animDone = true;
        }

        /// <summary>
        /// Play the specified anim state of the progress bar
        /// </summary>
        private void SetAnimatorState(bool isFull)
        {
            // The partial clip is replayed for both states; fullness shows only through the green
            // or blue sprites.
            _progressBarAnimator.Play(ANIM_BAR_PARTIAL);

            if (isFull)
            {
                BarSprite.sprite = UIManager.LoadSprite("UI/CommonIcons/Card/card_bar_green", false, AssetStorage.TEMPORARY);
                ArrowIcon.sprite = UIManager.LoadSprite("UI/CommonIcons/Card/icon_arrow_upgrade_green", false, AssetStorage.TEMPORARY);
            }
            else
            {
                BarSprite.sprite = UIManager.LoadSprite("UI/CommonIcons/Card/card_bar_blue", false, AssetStorage.TEMPORARY);
                ArrowIcon.sprite = UIManager.LoadSprite("UI/CommonIcons/Card/icon_arrow_upgrade_blue", false, AssetStorage.TEMPORARY);
            }
        }

        public void TogglePulseLoopAnimation(bool pulseOn)
        {
            // _progressBarAnimator is cached in Awake, so calls made before Awake do nothing.
            if (_progressBarAnimator == null) { return; }

            if (pulseOn)
            {
                // Pulse on loops the upgrade clip on the bar and the full-idle clip on the text;
                // pulse off stops only the upgrade clip and returns the text to idle.
                _progressBarAnimator.Play(ANIM_BAR_UPGRADE);
                BarTextAnimator.Play(ANIM_PROGRESSION_TEXT_FULL_IDLE); 
            }
            else
            {
                _progressBarAnimator.Stop(ANIM_BAR_UPGRADE);
                BarTextAnimator.Play(ANIM_PROGRESSION_TEXT_IDLE);
            }
        }

        public void ToggleTextVisibility(bool isVisible)
        {
            ArrowIcon.gameObject.SetActive(isVisible);
            _progressBarController.Text.gameObject.SetActive(isVisible);
        }

        private IEnumerator NumberIncreaseSound()
        {
            // Plays the fill sound every 0.1 s, reusing one cached WaitForSeconds, until
            // TreasureUpdateBar clears _soundPlaying.
            while (_soundPlaying)
            {
                AudioManager.Instance.PlayFromAudioBank("ui_fx_progress_bar");

                yield return IncreaseForSoundInterval;
            }
        }
    }
}
