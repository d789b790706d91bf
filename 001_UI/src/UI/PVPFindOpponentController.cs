/*
 * Runs the PVP matchmaking wait window. Init fills the searching text, the league label and icon,
 * picks three loading tips, and starts the opponent search. FindOpponent first saves the
 * character's ability selection on the server, then sends a normal or training match request.
 * OnMatchFound turns the server response into battle mode data and hands it to the game mode
 * manager. Cancelling or finding a match stops and releases the shared timer, and every successful
 * path ends by closing the window.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using BELNEZA.Keystone.UI;
using BELNEZA.Keystone;
using BELNEZA;
using static BELNEZA.AssetManager;
using UnityEngine;
using UnityEngine.UI;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client;
using BELNEZA.Client.Service;
using BELNEZA.Client.Model;
using TMPro;

namespace UI
{
    public class PVPFindOpponentController : WindowController
    {      
        /// <summary>
        /// Number of tips chosen per search. It sets the length of _tips, and the tip buttons cycle
        /// through that many entries.
        /// </summary>
        private int _tipsAmount = 3;
        private string[] _tips;
        private int _currentTip;

        [SerializeField] private TextMeshProUGUI _SearchOpponentText;
        [SerializeField] private TextMeshProUGUI _TipText;
        [SerializeField] private TextMeshProUGUI _LeagueText;
        [SerializeField] private Image _LeagueIcon;

        private Action _onCancel;
        /// <summary>
        /// System.Timers interval in milliseconds. Its Elapsed event fires on a thread-pool thread,
        /// not on Unity's main thread.
        /// </summary>
        private System.Timers.Timer _Timer = new System.Timers.Timer(30);
        public void Init(Action onCancel = null, bool training = false)
        {
            _onCancel = onCancel;

            // A new timer is built and wired here only when the field has already been cleared by
            // an earlier cancel, match or timeout.
            if(_Timer == null)
            {
                _Timer = new System.Timers.Timer(30);
                _Timer.Elapsed += (sender, args) =>
                {
                    // Elapsed runs off the main thread, so the cancel callback is queued to run on
                    // the main thread, where it can touch Unity objects.
                    MainThreadManager.Instance.QueueEvent(()=>
                    {
                        _onCancel();
                    });
                    // The timer is stopped and released after its first tick, so the timeout fires
                    // at most once per timer.
                    if(_Timer != null)
                    {
                        _Timer.Stop();
                        _Timer.Dispose();
                        _Timer = null;
                    }

                };
                // Start the timer
                _Timer.Start();
            }
          
            _SearchOpponentText.text = LocalizationManager.Instance.Localize("ID_17_4_SEARCHING_FOR_OPPONENT");
            _LeagueText.text = string.Format(LocalizationManager.Instance.Localize("ID_17_LEAGUE"),ClientManager.Instance.UserStat.League);
            Sprite LeagueSprite = UIManager.LoadSprite("UI/CommonIcons/LeagueIcons/icon_league_" + ClientManager.Instance.UserStat.League, false, AssetStorage.TEMPORARY);
            // If the sprite for the player's league cannot be loaded, a fixed league-0 path is
            // tried instead.
            if (LeagueSprite == null)
            {
                LeagueSprite = UIManager.LoadSprite("UI/CommonIcons/LeagueIcons/UI/CommonIcons/LeagueIcons/icon_league_0", false, AssetStorage.TEMPORARY);
            }
           _LeagueIcon.sprite = LeagueSprite;
            SetupTips();
            FindOpponent(training);
        }
        

        private void SetupTips()
        {
            _tips = new string[_tipsAmount];
            // Collects the localization entries whose IDs start with the PVP loading-tip prefix
            // from the constants table.
            List<LocalizationData> validTips = GamedataManager.Instance.Gamedata.Localization.Items.FindAll((LocalizationData loc) =>
            {
                return loc.ID.StartsWith(GamedataManager.Instance.Gamedata.Constants.GetPVPBattleLoadingTooltip());
            });
            
            // Normal-battle tips are used only when there are too few PVP tips to fill every slot.
            if(validTips.Count >= _tipsAmount)
            {
                for (int i = 0; i < _tips.Length; i++)
                {
                    int idx = UnityEngine.Random.Range(0, validTips.Count - 1);
                    _tips[i] = LocalizationManager.Instance.Localize(validTips[idx].ID);
                    // Each picked entry is removed, so the three tips in one search are never
                    // repeated.
                    validTips.RemoveAt(idx);
                }                
            }
            else
            {          
                List<LocalizationData> validNormalTips = GamedataManager.Instance.Gamedata.Localization.Items.FindAll((LocalizationData loc) =>
                {
                    return loc.ID.StartsWith(GamedataManager.Instance.Gamedata.Constants.GetNormalBattleLoadingTooltip());
                });

                for (int i = 0; i < _tips.Length; i++)
                {
                    int idx = UnityEngine.Random.Range(0, validNormalTips.Count - 1);
                    _tips[i] = LocalizationManager.Instance.Localize(validNormalTips[idx].ID);
                    validNormalTips.RemoveAt(idx);
                }
            }

            UpdateTip();
        }

        public void NextTip()
        {
            // Wraps forward. With three tips, index 2 goes back to 0.
            if (_currentTip + 1 >= _tips.Length)
            {
                _currentTip = 0;
            }
            else
            {
                _currentTip++;
            }
            UpdateTip();
        }

        public void PreviousTip()
        {
            // Wraps backward. With three tips, index 0 goes to 2.
            if (_currentTip - 1 < 0)
            {
                _currentTip = _tips.Length-1;
            }
            else
            {
                _currentTip--;
            }
            UpdateTip();
        }

        private void UpdateTip()
        {
            _TipText.text = _tips[_currentTip];
        }

        public void OnClickCancel()
        {
            // The cancel request is sent with an empty callback. The window closes right away,
            // without waiting for the server to answer.
            ClientManager.Instance.PVPService.SendMatchRequestCancel(() =>
            {});
            if(_onCancel != null)
            {
                _onCancel();
            }
            
            if(_Timer != null)
            {
                _Timer.Stop();
                _Timer.Dispose();
                _Timer = null;
            }

            Close();
        }


        /// <summary>
        /// Two server calls run in order: the ability selection is saved first, and the match
        /// request is sent only from that call's success callback.
        /// </summary>
        private void FindOpponent(bool training = false)
        {
            // Slot 0 of the selected abilities is reset to the character's default ability before
            // the selection is sent.
            CharacterManager.Instance.SelectedCharacter.Selected[0] = GameplayUtility.GetDefaultAbility(CharacterManager.Instance.SelectedCharacter.ID);
            CharacterManager.Instance.SelectAbilities(CharacterManager.Instance.SelectedCharacter, delegate (ResponseError err) {
                if (err != null)
                {
                    ClientErrorManager.HandleError(err);
                    // If saving the abilities fails, the window closes without any match request
                    // being sent.
                    Close();
                    return;
                }

                // The main character's ID goes first, followed by its selected companions. This is
                // the roster sent with the match request.
                List<string> characters = new List<string>();
                characters.Add(CharacterManager.Instance.SelectedCharacter.ID);
                characters.AddRange(CharacterManager.Instance.SelectedCharacter.SelectedCompanions);

                if(training)
                {
                    ClientManager.Instance.PVPService.SendTrainingMatchRequest((MatchFoundResponse res, ResponseError error) =>
                    {
                        OnMatchFound(res, error, true);
                    }, characters);
                }
                else
                {
                    ClientManager.Instance.PVPService.SendMatchRequest((MatchFoundResponse res, ResponseError error) =>
                    {
                        OnMatchFound(res, error);
                    }, characters);
                }
            });
        }

        /// <summary>
        /// On an error, the error is handled and the method returns early. The timer keeps running
        /// and the window stays open.
        /// </summary>
        private void OnMatchFound(MatchFoundResponse res, ResponseError error, bool training = false)
        {
            if (error != null)
            {
                ClientErrorManager.HandleError(error);
                return;
            }

            if(_Timer != null)
            {
                _Timer.Stop();
                _Timer.Dispose();
                _Timer = null;
            }

            string venueId = res.venue;

            List<BELNEZA.Client.Model.Character> waveCharacterInfos = new List<BELNEZA.Client.Model.Character>();
            // A null opponent roster gives empty waves rather than an exception.
            if (res.opponent.characters != null)
            {
                waveCharacterInfos.AddRange(res.opponent.characters);
            }

            // Soft currency and trophies are recorded, cast to int, as they stand before the
            // battle begins.
            var pvpInfo = new PVPMode.PVPInfo()
            {
                OldOpponentInfo = res.opponent,
                OldUserEssenceCount = (int)ClientManager.Instance.UserStat.SoftCurrency,
                OldUserTrophiesCount = (int)ClientManager.Instance.UserStat.Trophies
            };

            // The response picks async or live PVP, and a training request always overrides that
            // choice.
            BattleManager.FightType fightType = res.IsAsync ? BattleManager.FightType.ASYNC_PVP : BattleManager.FightType.PVP;
            if(training)
            {
                fightType = BattleManager.FightType.TRAINING;
            }

            var battleModeData = new BattleMode.ModeData()
            {
                LevelID = venueId,
                Waves = BattleMode.ConstructWaves(waveCharacterInfos),
                Slot = res.opponent.slot,
                Name = res.opponent.Nickname,
                Companions = res.pchars.GetRange(1,2),
                FightType = fightType,
                PvpInfo = pvpInfo
            };

            StartPVPBattle(battleModeData);
        }

        /// <summary>
        /// The battle mode is set before the window closes.
        /// </summary>
        private void StartPVPBattle(BattleMode.ModeData data)
        {
            GameModeManager.Instance.SetMode(GameModeManager.GameModeType.BattleMode, data);
            Close();
        }

    }
}
