/*
 * Runs the guild screens: it decides whether the user sees their guild's feed or the guild
 * recommendation screen, and it moves between game modes for guild events. Refresh clears the
 * cached guild, fetches it when the user has a guild ID, and then opens the matching window. The
 * opened window receives this controller, so it can call UpdateUserGuild or QuitGuilds later. The
 * static methods need no instance. They show blocking alerts for a kick or a duplicate membership,
 * or start a friendly battle from a match response. The private _guild field is the state shared
 * between Refresh, its callback and UpdateUserGuild.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static BELNEZA.AssetManager;
using BELNEZA.Keystone.UI;
using TMPro;
using BELNEZA.Client;
using BELNEZA.Client.Model;
using BELNEZA.Client.Service;

namespace UI
{
	public class GuildMainController : MonoBehaviour 
	{
        /// <summary>
        /// The user's guild as last fetched or joined. It stays null when the user has no guild or
        /// the fetch failed, and the window Refresh opens depends on that.
        /// </summary>
        private Guild _guild;

        /// <summary>
        /// The window that Refresh will show first loads synchronously and the other two load
        /// asynchronously. That is the feed when the user has a guild ID, and the recommendations
        /// otherwise.
        /// </summary>
        public void PreloadGuildsPrefabs()
        {
            bool isInGuild = !string.IsNullOrEmpty(ClientManager.Instance.UserStat.GuildId);
            AssetStorage assetStorage = AssetStorage.TEMPORARY;

            if (isInGuild)
            {
                UIManager.LoadPrefab("UI/20.0_Guilds/20.1.1_GuildFeed", false, true, assetStorage);
                UIManager.LoadPrefabAsync("UI/20.0_Guilds/20.2.1_RecommendedGuilds", null, false, true, assetStorage);
                UIManager.LoadPrefabAsync("UI/20.0_Guilds/20.3.1_CreateGuild", null, false, true, assetStorage);
            }
            else
            {
                UIManager.LoadPrefab("UI/20.0_Guilds/20.2.1_RecommendedGuilds", false, true, assetStorage);
                UIManager.LoadPrefabAsync("UI/20.0_Guilds/20.3.1_CreateGuild", null, false, true, assetStorage);
                UIManager.LoadPrefabAsync("UI/20.0_Guilds/20.1.1_GuildFeed", null, false, true, assetStorage);
            }
        }

        /// <summary>
        /// The guild ID is cleared only inside the Continue action, so it stays set while the alert
        /// is on screen. The alert has no close button, so Continue is the only way out of it.
        /// </summary>
        static public void UserKicked()
        {
            Action action = delegate ()
            {
                ClientManager.Instance.UserStat.GuildId = string.Empty;

                MainMode.Config modeData = new MainMode.Config();
                GameModeManager.Instance.SetMode(GameModeManager.GameModeType.MainMode, modeData, null, false);
            };

            Alert.Config conf = new Alert.Config
            {
                Title = LocalizationManager.Instance.Localize("ID_20_GUILDS_GUILD_KICKED_HEADER"),
                Message = LocalizationManager.Instance.Localize("ID_20_GUILDS_GUILD_KICKED"),
                WindowActions = new List<Action>() { action },
                ButtonInfo = new List<string>() { LocalizationManager.Instance.Localize("ID_BUTTON_CONTINUE") },
                ShowClose = false,
                UILayer = UILayer.POPUP
            };
            Alert.Show(conf);
        }

        /// <summary>
        /// Like UserKicked, but it leaves the stored guild ID untouched before returning to main
        /// mode.
        /// </summary>
        static public void UserAlreadyInGuild()
        {
            Action action = delegate ()
            {
                MainMode.Config modeData = new MainMode.Config();
                GameModeManager.Instance.SetMode(GameModeManager.GameModeType.MainMode, modeData, null, false);
            };

            Alert.Config conf = new Alert.Config
            {
                Title = LocalizationManager.Instance.Localize("ID_20_GUILDS_ALREADY_IN_GUILD_HEADER"),
                Message = LocalizationManager.Instance.Localize("ID_20_GUILDS_ALREADY_IN_GUILD"),
                WindowActions = new List<Action>() { action },
                ButtonInfo = new List<string>() { LocalizationManager.Instance.Localize("ID_BUTTON_CONTINUE") },
                ShowClose = false,
                UILayer = UILayer.POPUP
            };
            Alert.Show(conf);
        }

        static public void OnFriendlyMatchResponse(MatchFoundResponse res)
        {
            string venueID = res.venue;
            // Copying into a new list means a null opponent roster becomes an empty list rather
            // than a null passed to ConstructWaves.
            List<Character> oppChars = new List<Character>();
            if (res.opponent.characters != null)
            {
                oppChars.AddRange(res.opponent.characters);
            }

            // Records the user's soft currency and trophies as they stand before the battle, cast
            // to int.
            PVPMode.PVPInfo pvpInfo = new PVPMode.PVPInfo()
            {
                OldOpponentInfo = res.opponent,
                OldUserEssenceCount = (int)ClientManager.Instance.UserStat.SoftCurrency,
                OldUserTrophiesCount = (int)ClientManager.Instance.UserStat.Trophies
            };
            BattleManager.FightType fightType = res.IsAsync ? BattleManager.FightType.ASYNCPV : BattleManager.FightType.PV;
            BattleMode.ModeData modeData = new BattleMode.ModeData
            {
                LevelID = venueID,
                FightType = fightType,
                Slot = res.opponent.slot,
                Name = res.opponent.Nickname,
                Companions = res.pchars.GetRange(1, 2),
                Waves = BattleMode.ConstructWaves(oppChars),
                PvpInfo = pvpInfo,
                IsFriendlyPVP = true
            };
            // Marks guild mode as the mode this battle came from.
            modeData.PrevModeType = GameModeManager.GameModeType.GuildMode;
            GameModeManager.Instance.SetMode(GameModeManager.GameModeType.BattleMode, modeData, null, false);
        }

        public void Init(Action onComplete)
        {
            Refresh(onComplete);
        }

        /// <summary>
        /// _guild is reset first, so a user without a guild ID, or a fetch that returns an error,
        /// lands on the recommendation screen. If the fetch succeeds, the feed opens. onComplete
        /// runs after the window opens, which is synchronous without a guild and later, in the
        /// service callback, with one.
        /// </summary>
        public void Refresh(Action onComplete = null)
        {
            _guild = null;

            string userGuildID = ClientManager.Instance.UserStat.GuildId;
            Action showGuild = delegate ()
            {
                if (_guild == null)
                {
                    GameObject window = WindowsManager.Instance.OpenWindow("UI/20.0_Guilds/20.2.1_RecommendedGuilds", UILayer.SCREEN);
                    GuildRecommendController recommendController = window.GetComponent<GuildRecommendController>();
                    recommendController.Init(this);
                }
                else
                {
                    GameObject window = WindowsManager.Instance.OpenWindow("UI/20.0_Guilds/20.1.1_GuildFeed", UILayer.SCREEN);
                    GuildFeedController feedController = window.GetComponent<GuildFeedController>();
                    feedController.Init(this, _guild);
                }

                if (onComplete != null)
                {
                    onComplete();
                }
            };

            if (!string.IsNullOrEmpty(userGuildID))
            {
                ClientManager.Instance.GuildService.GetGuildInfo(userGuildID, delegate (ResponseError err, GuildInfoResponse response)
                {
                    if (err == null)
                    {
                        _guild = response.Guild;
                    }
                    showGuild();
                });
            }
            else
            {
                showGuild();
            }
        }

		/// <summary>
		/// A null guild is ignored, and the current window and _guild are left unchanged. Otherwise
		/// the guild is cached and the feed opens without any server fetch.
		/// </summary>
		public void UpdateUserGuild(Guild guild)
        {
            if (guild == null)
                return;

            _guild = guild;

            GameObject window = WindowsManager.Instance.OpenWindow("UI/20.0_Guilds/20.1.1_GuildFeed", UILayer.SCREEN);
            GuildFeedController feedController = window.GetComponent<GuildFeedController>();
            feedController.Init(this, _guild);
        }

		/// <summary>
		/// The current mode data must be a GuildMode.Config. The previous mode is restored when its
		/// data was recorded. Without it, a fresh main mode starts.
		/// </summary>
		public void QuitGuilds()
        {
            GuildMode.Config guildModedata = GameModeManager.Instance.CurrentModeData as GuildMode.Config;
            if (guildModedata.PrevModeData != null)
            {
                GameModeManager.Instance.SetMode(guildModedata.PrevModeType, guildModedata.PrevModeData, null, false);
            }
            else
            {
                MainMode.Config modeData = new MainMode.Config();
                GameModeManager.Instance.SetMode(GameModeManager.GameModeType.MainMode, modeData, null, false);
            }
        }
	}
}
