/*
 * Fills one row of the league list with a league's name, the trophies needed for promotion, its
 * icon and its companion unlocks, and flags whether it is the player's league or the last league.
 * The league data is kept so that the info button can open a detail popup for this row.
 */
using System.Collections.Generic;
using BELNEZA.Keystone.UI;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client;
using static BELNEZA.AssetManager;
using BELNEZA.Client.Model;

namespace UI
{
    public class PVPLeagueBannerInfoCell : ScrollViewCell
    {
        [SerializeField] private GameObject _PlayersLeagueLabel;
        [SerializeField] private GameObject _TrophiesResetLabel;
        [SerializeField] private TextMeshProUGUI _LeagueNameText;
        [SerializeField] private TextMeshProUGUI _LeagueTrophiesText;
        [SerializeField] private Image _LeagueIconImg;
        [SerializeField] private UnlocksScrollviewController _UnlocksGrid;
        [SerializeField] private TextMeshProUGUI _WillNotLoseTrophiesText;

        private PvpLeagueData _leagueInfo;

        public void Init(PvpLeagueData leagueInfo, bool playersLeague, bool lastLeague)
        {
            _leagueInfo = leagueInfo;
            _LeagueNameText.text = string.Format(LocalizationManager.Instance.Localize("ID_17_LEAGUE"), _leagueInfo.Number);
            _LeagueTrophiesText.text = _leagueInfo.TrophiesForPromo.ToString();
            if (_WillNotLoseTrophiesText != null)
            {
                // The "will not lose trophies" note is shown only on the league numbered 1. The
                // check is skipped when no such text is assigned.
                _WillNotLoseTrophiesText.gameObject.SetActive(_leagueInfo.Number == 1);
            }
           
            // The icon path ends with the league number. If that sprite is missing, the same fixed
            // league-0 fallback as the matchmaking window is used.
            Sprite leagueSprite = UIManager.LoadSprite("UI/CommonIcons/LeagueIcons/icon_league_" + _leagueInfo.Number, false, AssetStorage.TEMPORARY);
            if (leagueSprite == null)
            {
                leagueSprite = UIManager.LoadSprite("UI/CommonIcons/LeagueIcons/UI/CommonIcons/LeagueIcons/icon_league_0", false, AssetStorage.TEMPORARY);
            }
            _LeagueIconImg.sprite = leagueSprite;
            
            List<BELNEZA.Client.Model.Companion> companions = new List<BELNEZA.Client.Model.Companion>();
            // Each unlock key is looked up in the companions table. Keys that produce no companion
            // are dropped, so the grid may show fewer entries than the list holds.
            for (int i = 0; i < _leagueInfo.Unlocks.Count; i++)
            {
                BELNEZA.Client.Model.Companion comp = Companion.ValueOf(GamedataManager.Instance.Gamedata.Companions.FindByPK(_leagueInfo.Unlocks[i]),1);
                if (comp != null)
                {
                    companions.Add(comp);
                }
            }
            _UnlocksGrid.Init(companions);

            _PlayersLeagueLabel.SetActive(playersLeague);
            _TrophiesResetLabel.SetActive(lastLeague);
        }

        public void OnClickInfo()
        {
            // The popup is filled only if the window opened and carries the popup controller.
            // Otherwise the click does nothing.
            GameObject leagueInfoPopup = WindowsManager.Instance.OpenWindow("UI/17.0_DailyPvp/17.6.1_LeagueInfoPopup", UILayer.POPUP);
            if(leagueInfoPopup)
            {
                PVPLeagueInfoPopupController pvpLeagueInfoPopup = leagueInfoPopup.GetComponent<PVPLeagueInfoPopupController>();
                if(pvpLeagueInfoPopup)
                {
                    pvpLeagueInfoPopup.Init(_leagueInfo);
                }
            }
        }
    }
}
