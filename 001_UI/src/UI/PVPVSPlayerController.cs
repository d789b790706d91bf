/*
 * Fills one side of the versus screen. The guild info comes from the arguments; the leader
 * portrait and might come from team[0], and each companion slot i shows team[i + 1].
 */
using System.Collections.Generic;

using BELNEZA.Client.Model;
using BELNEZA.Client;
using BELNEZA.Keystone.UI;

using TMPro;

using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class PVPVSPlayerController : MonoBehaviour
    {
        [SerializeField]
        private Image _PlayerSprite;
        [SerializeField]
        private GuildPlayerInfoWidget _PlayerInfoWidget;
        [SerializeField]
        private TextMeshProUGUI _MightText;
        [SerializeField]
        private CardCellWidget[] _Companions;
        
        public void Init(List<Character> team, string name, string guildName, string guildIconId, int trophies)
        {
            if(_PlayerInfoWidget != null)
            {
                _PlayerInfoWidget.Init(name, guildName, guildIconId, trophies);
            }

            if (_PlayerSprite != null)
            {
                string[] portraitSuffixs = new string[] { "_happy", "_neutral", "_surprised", "_angry" };
                // Random.Range with integers excludes the upper bound, so one of the four suffixes
                // is picked, index 0 to 3.
                _PlayerSprite.sprite = UIManager.LoadSprite("Dialog_Bundle/Portraits/" + team[0].ID + portraitSuffixs[Random.Range(0, portraitSuffixs.Length)], true, BELNEZA.AssetManager.AssetStorage.TEMPORARY);
            }

            if (_MightText != null)
            {
                _MightText.text = GameplayUtility.CalculateActorMight(team[0], null).ToString();
            }
                
            for (int i = 0; i < _Companions.Length; i++)
            {
                // With 3 team members and 4 slots, slots 0 and 1 are filled and the loop stops at
                // i = 2; unused slots keep their previous contents.
                if (i+1 >= team.Count)
                    break;
                Character c = team[i + 1];
                if(c == null)
                {
                    // A null member leaves its slot unchanged instead of shifting later companions
                    // forward.
                    continue;
                }
                Companion companion = Companion.CreateCompanionFromCharacter(c, (int)c.Level);
                if (companion != null)
                {
                    _Companions[i].Init(companion, true, -1);
                }
            }
        }
    }
}
