using System;
using UnityEngine;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using static BELNEZA.AssetManager;

namespace UI
{
	/// <summary>
	/// The player's emote picker in battle: one button per emote in the game data. A pick closes
	/// the picker, tells the listeners (the HUD shows it over the player's hero) and, in a live
	/// PVP match, sends it to the opponent.
	/// </summary>
	public class EmoteSelectController : MonoBehaviour
	{
		public GameObject Menu;
		public Transform ButtonContainer;

		private Action<PvPEmotesData> _onSelect;

		public void RegisterSelectListener(Action<PvPEmotesData> onSelect)
		{
			_onSelect += onSelect;
		}

		private void Start()
		{
			PvPEmotesWrapper emotes = GamedataManager.Instance.Gamedata.PvPEmotesData;
			for (int i = 0; emotes != null && emotes.Items != null && i < emotes.Items.Count; i++)
			{
				PvPEmotesData data = emotes.Items[i];
				string prefab = data.IsEmote ? "UI/Hud/Emotes/ExpressionButton" : "UI/Hud/Emotes/TextButton";
				GameObject button = UIManager.LoadPrefab(prefab, true, true, AssetStorage.TEMPORARY);
				if (button != null)
				{
					button.transform.SetParent(ButtonContainer, false);
					button.GetComponent<EmoteButtonController>().Init(data, OnEmoteSelected);
				}
			}

			Menu.SetActive(false);
		}

		/// <summary>
		/// Hooked to the emote button of the HUD.
		/// </summary>
		public void ToggleMenu()
		{
			Menu.SetActive(!Menu.activeSelf);
		}

		private void OnEmoteSelected(PvPEmotesData data)
		{
			Menu.SetActive(false);

			if (_onSelect != null)
			{
				_onSelect(data);
			}

			// Async matches have no one listening; PVPService drops those sends itself.
			if (BattleManager.Instance != null && BattleManager.Instance.CanSendPVPActions(BattleManager.Instance.GetPlayerActor(true)))
			{
				ClientManager.Instance.PVPService.SendEmote(data.ID);
			}
		}
	}
}
