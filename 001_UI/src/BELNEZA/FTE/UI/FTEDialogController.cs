using System;
using System.Collections;
using BELNEZA.Client.Gamedata;
using TMPro;
using UnityEngine;
using UIManager = global::UI.UIManager;
using static BELNEZA.AssetManager;

namespace BELNEZA.FTE.UI
{
	/// <summary>
	/// The tutorial's speech box: portrait, speaker and line of the current step, plus a full
	/// screen hit box that catches the tap which moves the tutorial on. FtueManager shows, hides and
	/// reuses it between steps.
	/// </summary>
	public class FTEDialogController : MonoBehaviour
	{
		private const float FADE_TIME = 0.25f;

		/// <summary>
		/// The visible speech box (portrait, name, line).
		/// </summary>
		public CanvasGroup Display;
		public Transform PortraitContainer;
		public TextMeshProUGUI SpeakerName;
		public TextMeshProUGUI DialogueText;

		/// <summary>
		/// Invisible full screen area that takes the tap.
		/// </summary>
		public GameObject HitBox;

		/// <summary>
		/// True from TriggerActive(true) until TriggerActive(false).
		/// </summary>
		public bool ActiveTrigger { get; private set; }

		private Action _tapAction;
		private Action _activeAction;
		private Coroutine _fade;
		private GameObject _portrait;
		private string _portraitId;

		public void SetDialogue(FTEData step)
		{
			DialogueText.text = LocalizationManager.Instance.Localize(step.Dialogue);
			SpeakerName.text = string.IsNullOrEmpty(step.SpeakerName) ? string.Empty : LocalizationManager.Instance.Localize(step.SpeakerName);

			// The same speaker keeps its portrait from the step before.
			if (_portraitId != step.Speaker)
			{
				if (_portrait != null)
				{
					Destroy(_portrait);
				}

				_portraitId = step.Speaker;
				_portrait = string.IsNullOrEmpty(step.Speaker) ? null : UIManager.LoadPrefabAbsolute("Dialog_Bundle/Portraits/" + step.Speaker, true, true, AssetStorage.TEMPORARY);
				if (_portrait != null)
				{
					_portrait.transform.SetParent(PortraitContainer, false);
				}
			}

			if (!ActiveTrigger)
			{
				TriggerActive(true);
			}
		}

		/// <summary>
		/// Takes the dialog off the screen for good; FtueManager loads a new one when it needs it.
		/// </summary>
		public void RemoveDialogue()
		{
			ActiveTrigger = false;
			_tapAction = null;
			_activeAction = null;
			Destroy(gameObject);
		}

		/// <summary>
		/// The action replaces the one of the step before.
		/// </summary>
		public void SetUpTapAction(Action onTap)
		{
			_tapAction = onTap;
		}

		/// <summary>
		/// Hooked to the hit box and the speech box.
		/// </summary>
		public void OnTap()
		{
			if (_tapAction != null)
			{
				_tapAction();
			}
		}

		public void TriggerActive(bool active)
		{
			TriggerActive(active, false);
		}

		/// <summary>
		/// Fades the speech box in or out (at once when immediate); the hit box follows.
		/// </summary>
		public void TriggerActive(bool active, bool immediate)
		{
			ActiveTrigger = active;
			TriggerHitBox(active);

			if (_fade != null)
			{
				StopCoroutine(_fade);
				_fade = null;
			}

			if (immediate || !gameObject.activeInHierarchy)
			{
				Display.alpha = active ? 1.0f : 0.0f;
				Display.blocksRaycasts = active;
				RunActiveAction();
			}
			else
			{
				_fade = StartCoroutine(FadeRoutine(active ? 1.0f : 0.0f));
			}
		}

		/// <summary>
		/// Runs once the running fade has ended, or at once when none is running.
		/// </summary>
		public void TriggerActiveAction(Action onActive)
		{
			_activeAction = onActive;
			if (_fade == null)
			{
				RunActiveAction();
			}
		}

		/// <summary>
		/// Shows or hides the speech box without touching the active state or the hit box.
		/// </summary>
		public void TriggerDisplay(bool display)
		{
			Display.gameObject.SetActive(display);
		}

		public void TriggerHitBox(bool active)
		{
			HitBox.SetActive(active);
		}

		private IEnumerator FadeRoutine(float target)
		{
			float start = Display.alpha;
			float t = 0.0f;
			while (t < FADE_TIME)
			{
				Display.alpha = Mathf.Lerp(start, target, t / FADE_TIME);
				yield return null;
				t += Time.deltaTime;
			}

			Display.alpha = target;
			Display.blocksRaycasts = target > 0.0f;
			_fade = null;
			RunActiveAction();
		}

		private void RunActiveAction()
		{
			Action action = _activeAction;
			_activeAction = null;
			if (action != null)
			{
				action();
			}
		}
	}
}
