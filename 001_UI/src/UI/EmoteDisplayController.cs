using System.Collections;
using UnityEngine;
using TMPro;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;

namespace UI
{
	/// <summary>
	/// Shows one side's emote above its hero for the emote's display time: the hero's emote
	/// prefab, and the hero's line in a speech bubble when there is one. A new emote replaces the
	/// one still showing.
	/// </summary>
	public class EmoteDisplayController : MonoBehaviour
	{
		public Transform EmoteContainer;
		public GameObject TextBubble;
		public TextMeshProUGUI EmoteText;

		private GameObject _emote;
		private Coroutine _hideRoutine;

		/// <summary>
		/// For emotes known only by id, such as the opponent's; unknown ids are ignored.
		/// </summary>
		public void PlayEmote(string emoteId, string characterId)
		{
			PvPEmotesWrapper emotes = GamedataManager.Instance.Gamedata.PvPEmotesData;
			PvPEmotesData data = emotes != null ? emotes.FindByPK(emoteId) : null;
			if (data != null)
			{
				PlayEmote(data, characterId);
			}
		}

		public void PlayEmote(PvPEmotesData data, string characterId)
		{
			Hide();

			if (data.IsEmote)
			{
				_emote = data.GetEmotePrefab(characterId);
				if (_emote != null)
				{
					_emote.transform.SetParent(EmoteContainer, false);
				}
			}

			// Text entries fall back to their button label when the hero has no line of its own.
			string text = data.GetHeroEmote(characterId);
			if (string.IsNullOrEmpty(text) && !data.IsEmote)
			{
				text = data.GetButtonName();
			}

			if (!string.IsNullOrEmpty(text))
			{
				EmoteText.text = text;
				TextBubble.SetActive(true);
			}

			_hideRoutine = StartCoroutine(HideRoutine(data.EmoteTime));
		}

		private IEnumerator HideRoutine(float time)
		{
			yield return new WaitForSeconds(time);
			_hideRoutine = null;
			Hide();
		}

		private void Hide()
		{
			if (_hideRoutine != null)
			{
				StopCoroutine(_hideRoutine);
				_hideRoutine = null;
			}

			if (_emote != null)
			{
				Destroy(_emote);
				_emote = null;
			}

			if (TextBubble != null)
			{
				TextBubble.SetActive(false);
			}
		}
	}
}
