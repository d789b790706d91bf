/*
 * Shows a single league's details in a popup: its name, the guild-request period in the title, and
 * the per-slot battle chest, request and donation amounts, each written as "x" followed by the
 * number.
 */
using BELNEZA.Client.Gamedata;
using BELNEZA.Keystone.UI;
using TMPro;
using UnityEngine;

namespace UI
{
    public class PVPLeagueInfoPopupController : WindowController
    {
        [SerializeField] private TextMeshProUGUI _LeagueNameText;
        [SerializeField] private TextMeshProUGUI _RequestsTitleText;
        [SerializeField] private TextMeshProUGUI[] _BattleChestRewards;
        [SerializeField] private TextMeshProUGUI[] _RequestQuantities;
        [SerializeField] private TextMeshProUGUI[] _DonateQuantities;

        public void Init(PvpLeagueData leagueInfo)
        {
            _LeagueNameText.text = string.Format(LocalizationManager.Instance.Localize("ID_17_LEAGUE"), leagueInfo.Number);
            _RequestsTitleText.text = string.Format(LocalizationManager.Instance.Localize("ID_17_4_3_REQUESTS"), leagueInfo.GuildRequestHours);

            // Each of the three loops stops at whichever is shorter, the label array or the data
            // list. For example, four labels and two amounts set only the first two labels, such
            // as "x5" and "x10", and the rest keep their prefab text. A null list leaves all of
            // its labels untouched, and null label slots are skipped.
            if (leagueInfo.BattleRewardsAmounts != null)
            {
                for (int i = 0; i < _BattleChestRewards.Length; i++)
                {
                    if (i >= leagueInfo.BattleRewardsAmounts.Count)
                    {
                        break;
                    }
                    if (_BattleChestRewards[i] != null)
                    {
                        _BattleChestRewards[i].text = "x" + leagueInfo.BattleRewardsAmounts[i];
                    }
                }
            }

            if (leagueInfo.GuildRequestAmounts != null)
            {
                for (int i = 0; i < _RequestQuantities.Length; i++)
                {
                    if (i >= leagueInfo.GuildRequestAmounts.Count)
                    {
                        break;
                    }
                    if (_RequestQuantities[i] != null)
                    {
                        _RequestQuantities[i].text = "x" + leagueInfo.GuildRequestAmounts[i];
                    }

                }
            }

            if (leagueInfo.GuildDonateAmounts != null)
            {
                for (int i = 0; i < _DonateQuantities.Length; i++)
                {
                    if (i >= leagueInfo.GuildDonateAmounts.Count)
                    {
                        break;
                    }
                    if (_DonateQuantities[i] != null)
                    {
                        _DonateQuantities[i].text = "x" + leagueInfo.GuildDonateAmounts[i];
                    }
                }
            }
            
        }
    }
}
