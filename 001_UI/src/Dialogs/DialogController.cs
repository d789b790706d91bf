using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using BELNEZA.Client.Gamedata;
using TMPro;
using UI;
using static BELNEZA.AssetManager;

namespace Dialogs
{
    /// <summary>
    /// Plays one dialogue sequence line by line: four portrait slots, the speaker's name and the
    /// line typed out at the line's speed. A tap finishes the typing, the next tap moves on; after
    /// the last line DialogManager is told to hide the dialogs.
    /// </summary>
    public class DialogController : MonoBehaviour
    {
        private const float CHARACTERS_PER_SECOND = 40.0f;
        private const float FADE_OUT_TIME = 0.3f;
        private const string EFFECT_SHAKE = "shake";

        /// <summary>
        /// Full screen backdrop of the scene; DialogManager turns the main camera off while it is
        /// set.
        /// </summary>
        public Image Background;

        public PortraitController PortraitLeftBack;
        public PortraitController PortraitLeftFront;
        public PortraitController PortraitRightFront;
        public PortraitController PortraitRightBack;

        /// <summary>
        /// Where portraits listed in a line's slide transitions come from and go to.
        /// </summary>
        public Transform LeftOffScreen;
        public Transform RightOffScreen;

        public TextMeshProUGUI SpeakerName;
        public TextMeshProUGUI DialogueText;

        /// <summary>
        /// Front portraits are drawn in the active color, back portraits in the inactive one.
        /// </summary>
        public Color ActiveColor = Color.white;
        public Color InactiveColor = Color.gray;

        private List<DialogueData> _dialogs = new List<DialogueData>();
        private int _index = -1;
        private string _line = string.Empty;
        private Coroutine _typing;
        private bool _finished;
        private bool _fading;

        public void Show(List<DialogueData> dialogs)
        {
            StopAllCoroutines();
            _typing = null;
            _fading = false;
            _finished = false;
            _dialogs = dialogs != null ? dialogs : new List<DialogueData>();
            _index = -1;

            CanvasGroup group = GetComponent<CanvasGroup>();
            if (group != null)
            {
                group.alpha = 1.0f;
            }

            ForEachSlot((slot, key, left, front) =>
            {
                slot.ActiveColor = ActiveColor;
                slot.InactiveColor = InactiveColor;
            });

            NextLine();
        }

        /// <summary>
        /// Hooked to the full screen tap area of the dialog.
        /// </summary>
        public void OnTap()
        {
            if (_finished || _fading)
            {
                return;
            }

            if (_typing != null)
            {
                StopCoroutine(_typing);
                _typing = null;
                DialogueText.text = _line;
                return;
            }

            NextLine();
        }

        /// <summary>
        /// Fades the whole dialog out and then calls back; taps are ignored from now on.
        /// </summary>
        public void FadeOut(Action onComplete)
        {
            _fading = true;
            StopAllCoroutines();
            _typing = null;
            ForEachSlot((slot, key, left, front) => slot.StopAnimations());
            StartCoroutine(FadeOutRoutine(onComplete));
        }

        private IEnumerator FadeOutRoutine(Action onComplete)
        {
            CanvasGroup group = GetComponent<CanvasGroup>();
            float t = 0.0f;
            while (group != null && t < FADE_OUT_TIME)
            {
                group.alpha = 1.0f - t / FADE_OUT_TIME;
                yield return null;
                t += Time.deltaTime;
            }

            if (group != null)
            {
                group.alpha = 0.0f;
            }

            if (onComplete != null)
            {
                onComplete();
            }
        }

        private void NextLine()
        {
            _index++;
            if (_index >= _dialogs.Count)
            {
                _finished = true;
                DialogManager.Instance.HideDialogs();
                return;
            }

            DialogueData data = _dialogs[_index];
            // The first line sets its portraits at once; later lines fade and slide them.
            bool immediate = _index == 0;

            SetBackground(data.Background);

            string name = !string.IsNullOrEmpty(data.OverrideName) ? data.OverrideName : data.Speaker;
            SpeakerName.text = string.IsNullOrEmpty(name) ? string.Empty : LocalizationManager.Instance.Localize(name);

            ForEachSlot((slot, key, left, front) =>
            {
                string character = GetPortrait(data, key);
                bool slide = !immediate && data.SlideTransitions != null && data.SlideTransitions.Contains(key);
                Transform offScreen = left ? LeftOffScreen : RightOffScreen;

                if (slide && offScreen != null && string.IsNullOrEmpty(character))
                {
                    slot.SetSlideOffScreen(true, offScreen.position);
                }

                bool entering = string.IsNullOrEmpty(slot.CharacterName) && !string.IsNullOrEmpty(character);
                slot.SetPortrait(character, front, immediate);

                if (slide && offScreen != null && entering)
                {
                    slot.MoveFromOffScreen(offScreen.position);
                }

                if (front && !string.IsNullOrEmpty(character) && data.Effect != null && data.Effect.ToLower() == EFFECT_SHAKE)
                {
                    slot.Shake();
                }
            });

            _line = string.IsNullOrEmpty(data.Dialogue) ? string.Empty : LocalizationManager.Instance.Localize(data.Dialogue);
            _typing = StartCoroutine(TypeLine(data.LineSpeed > 0.0f ? data.LineSpeed : 1.0f));
        }

        /// <summary>
        /// Reveals the line a few characters per frame; LineSpeed scales the base speed.
        /// </summary>
        private IEnumerator TypeLine(float speed)
        {
            float shown = 0.0f;
            DialogueText.text = string.Empty;
            while (shown < _line.Length)
            {
                yield return null;
                shown += Time.deltaTime * CHARACTERS_PER_SECOND * speed;
                DialogueText.text = _line.Substring(0, Mathf.Min(_line.Length, Mathf.FloorToInt(shown)));
            }

            DialogueText.text = _line;
            _typing = null;
        }

        private void SetBackground(string background)
        {
            if (Background == null)
            {
                return;
            }

            // An empty background keeps the one already shown.
            if (!string.IsNullOrEmpty(background))
            {
                Background.sprite = UIManager.LoadSprite("Dialog_Bundle/Backgrounds/" + background, true, AssetStorage.TEMPORARY);
            }
        }

        private static string GetPortrait(DialogueData data, string key)
        {
            switch (key)
            {
                case "port_left_back": return data.PortraitLeftBack;
                case "port_left_front": return data.PortraitLeftFront;
                case "port_right_front": return data.PortraitRightFront;
                default: return data.PortraitRightBack;
            }
        }

        /// <summary>
        /// Runs the action on each assigned slot with its data key, its side and its layer.
        /// </summary>
        private void ForEachSlot(Action<PortraitController, string, bool, bool> action)
        {
            if (PortraitLeftBack != null) action(PortraitLeftBack, "port_left_back", true, false);
            if (PortraitLeftFront != null) action(PortraitLeftFront, "port_left_front", true, true);
            if (PortraitRightFront != null) action(PortraitRightFront, "port_right_front", false, true);
            if (PortraitRightBack != null) action(PortraitRightBack, "port_right_back", false, false);
        }
    }
}
