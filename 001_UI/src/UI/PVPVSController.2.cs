/*
 * Runs the pre-battle versus screen. Init picks the turn callout text and coin effect from the
 * player's slot and fills the player and opponent panels. Intro plays the entry clip and the
 * sounds. OnBattleReadyToStart chains the turn callout clip, then the outro clip, then the
 * caller's callback, and finally closes the window.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using BELNEZA.Client;
using BELNEZA.Client.Model;
using BELNEZA.Keystone;
using BELNEZA.Keystone.UI;

using TMPro;

using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class PVPVSController : WindowController
    {
        [SerializeField]
        private PVPVSPlayerController _VSPlayer;
        [SerializeField]
        private PVPVSPlayerController _VSOpponent;
        [SerializeField]
        private Animation _VSAnimation;
        [SerializeField]
        private TextMeshProUGUI _TurnCalloutText;
        [SerializeField]
        private Animation _TurnCalloutAnimation;
        [SerializeField]
        private FXUIController _FXController;

        public const string EC_YOUR_TURN = "ec_ui_pvp_coin_your_turn_default";
        public const string EC_OPPONENT_TURN = "ec_ui_pvp_coin_opponent_turn_default";

        private const string CLIP_PVP_INTRO = "PvPIntro";
        private const string CLIP_PVP_OUTRO = "PvPOutro";
        private const string CLIP_TURN_CALLOUT = "PvPTurnCallout";

        private List<Character> _playerTeam;

        public void Init(BattleMode.ModeData data)
        {
            // Slot 0 gets the first-turn callout; any other slot gets the extra-mana callout,
            // formatted with the value that ParseConstant returns for "pvp_mana_bonus".
            if(data.Slot == 0)
            {
                _TurnCalloutText.text = LocalizationManager.Instance.Localize("ID_17_4_1_PVP_PRE_BATTLE_FIRST_TURN_CALLOUT");
                _FXController.ECString = EC_YOUR_TURN;
            }
            else
            {
                _TurnCalloutText.text = string.Format(LocalizationManager.Instance.Localize("ID_17_4_1_PVP_PRE_BATTLE_EXTRA_MANA_CALLOUT"), GameplayUtility.ParseConstant("pvp_mana_bonus", 1, false));
                _FXController.ECString = EC_OPPONENT_TURN;
            }

            if (_VSPlayer != null)
            {
                _playerTeam = new List<Character>();
                // The selected character goes first because PVPVSPlayerController reads index 0 as
                // the leader and the rest as companions.
                _playerTeam.Add(CharacterManager.Instance.SelectedCharacter);
                _playerTeam.AddRange(data.Companions);

                _VSPlayer.Init(_playerTeam, ClientManager.Instance.User.Nickname, ClientManager.Instance.UserStat.GuildId, ClientManager.Instance.UserStat.GuildIcon, (int)ClientManager.Instance.UserStat.Trophies);
            }

            // The opponent panel is left untouched when the mode carries no PvP info; its names
            // and trophies come from OldOpponentInfo.
            if (_VSOpponent != null && data.PvpInfo != null)
            {
                _VSOpponent.Init(data.GetAllEnemies(), data.PvpInfo.OldOpponentInfo.Nickname, data.PvpInfo.OldOpponentInfo.GuildId, data.PvpInfo.OldOpponentInfo.GuildIcon, data.PvpInfo.OldOpponentInfo.Trophies);
            }
        }

        public void Intro()
        {
            _VSAnimation.Play(CLIP_PVP_INTRO);
            AudioManager.Instance.PlayFromAudioBank("battle_pvp_woosh");

            StartCoroutine(AudioQueueToFight());
        }

        public IEnumerator AudioQueueToFight()
        {
            // Delays the gong 1.3 seconds after the woosh started in Intro.
            yield return new WaitForSeconds(1.3f);

            AudioManager.Instance.PlayFromAudioBank("battle_gong");
        }

        public void OnBattleReadyToStart(Action onAnimationDone)
        {
            // The outro is started only from the callout's completion callback, so the two clips
            // play one after the other.
            StartCoroutine(_TurnCalloutAnimation.PlayWithCallback(CLIP_TURN_CALLOUT, () =>
            {
                StartCoroutine(_VSAnimation.PlayWithCallback(CLIP_PVP_OUTRO, () =>
                {
                    if (onAnimationDone != null)
                        onAnimationDone();

                    Close();
                }));
            }));
        }

        private IEnumerator SelfDestructCoroutine()
        {
            // Closes the window 2.5 seconds after this coroutine is started.
            yield return new WaitForSeconds(2.5f);
            Close();
        }
    }
}
