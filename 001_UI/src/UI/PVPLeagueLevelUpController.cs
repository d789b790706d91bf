/*
 * Shows the player's current PvP league: its icon, a localized label and the companions that
 * league unlocks in a scroll view. Init stores a close callback that Close invokes before the base
 * window closes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client.Model;
using static BELNEZA.AssetManager;

namespace UI
{
	public class PVPLeagueLevelUpController : BELNEZA.Keystone.UI.WindowController
	{
		public TextMeshProUGUI LeagueText;
		public Image LeagueIcon;
		public UnlocksScrollviewController UnlocksScrollView;
		private System.Action _onClose;

		public void Init(System.Action onClose = null)
		{
			_onClose = onClose;
			int league = (int)ClientManager.Instance.UserStat.League;
			// Sprite paths are built from the league number, so league 3 loads "icon_league_3"; a
			// missing sprite falls back to the league 0 icon.
			Sprite sprite = UIManager.LoadSprite("UI/CommonIcons/LeagueIcons/icon_league_" + league, false, AssetStorage.TEMPORARY);
			if (sprite == null)
			{
				sprite = UIManager.LoadSprite("UI/CommonIcons/LeagueIcons/icon_league_0", false, AssetStorage.TEMPORARY);
			}
			if (LeagueIcon != null)
			{
				LeagueIcon.sprite = sprite;
			}
			if (LeagueText != null)
			{
				LeagueText.text = string.Format(LocalizationManager.Instance.Localize("ID_17_LEAGUE"), league);
			}
			// When no league entry matches, the unlocks scroll view is left uninitialized.
			var leagueData = GamedataManager.Instance.Gamedata.PvpLeaguesData.FindByPK("pvp_league_" + league);
			if (leagueData != null)
			{
				var unlocks = new List<Companion>();
				for (int i = 0; i < leagueData.Unlocks.Count; i++)
				{
					// Each unlocked companion is built at level 1, and null results are skipped.
					var companion = Companion.ValueOf(GamedataManager.Instance.Gamedata.Companions.FindByPK(leagueData.Unlocks[i]), 1);
					if (companion != null)
					{
						unlocks.Add(companion);
					}
				}
				UnlocksScrollView.Init(unlocks);
			}
		}

		private void Close()
		{
			if (_onClose != null)
			{
				_onClose();
			}
			// The callback runs before the base close.
			base.Close();
		}
	}
}
