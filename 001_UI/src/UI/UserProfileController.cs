/*
 * Fills a profile window from a server UserProfileResponse and lets a guild leader kick that user.
 * Init must be called first. It stores the response that the kick methods read and sets the
 * league, nickname, guild and trophy fields. It then hands abilities and companions to card cells
 * and shows the kick button only if CanKick passes. KickUser runs CanKick again before sending the
 * request. A successful kick broadcasts ON_GUILD_MEMBER_KICKED and closes the window.
 */
using BELNEZA.Client.Model;
using BELNEZA.Events;
using BELNEZA.Keystone;
using BELNEZA.Keystone.UI;
using UnityEngine;
using UnityEngine.UI;
using BELNEZA.Client.Service;
using System;
using TMPro;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;

namespace UI
{
    public class UserProfileController : WindowController
    {
        public ButtonBaseController KickButton;
        public Image LeagueIcon;
        public TextController NicknameFirst;
        public TextMeshProUGUI NicknameLast;
        public TextMeshProUGUI UserLevel;
        public Image GuildIcon;
        public TextController GuildName;
        public TextMeshProUGUI GuildStatus;
        public TextMeshProUGUI TrophyCount;
        public TextMeshProUGUI WinCount;
        public TextMeshProUGUI HighestTrophyCount;
        public TextMeshProUGUI RRWavesCompletedCount;
        public CharacterDisplayInfoController CharDisplayController;
        public CardCellWidget InnateAbility;
        public CardCellWidget[] EquippedAbilities;
        public CardCellWidget[] EquippedCompanions;

        /// <summary>
        /// Set by Init. OnClickKick, KickUser and CanKick all dereference it, so none of them may
        /// run before Init.
        /// </summary>
        private UserProfileResponse _userProfile;
        public void Init(UserProfileResponse userProfile)
        {
            _userProfile = userProfile;

            // The sprite name comes from the league value; for example, League 3 loads
            // icon_league_3. If that sprite is missing, the league 0 icon is used instead.
            Sprite leagueIcon = UIManager.LoadSprite("UI/CommonIcons/LeagueIcons/icon_league_" + userProfile.Stat.League);
            if (leagueIcon == null)
            {
                leagueIcon = UIManager.LoadSprite("UI/CommonIcons/LeagueIcons/icon_league_0");
            }
            LeagueIcon.sprite = leagueIcon;

            // The nickname is expected in the form name#tag, so "abc#123" shows "abc" in the first
            // field and "#123" in the second.
            string[] nn = userProfile.User.Nickname.Split('#');
            if (nn.Length != 2)
            {
                Debug.LogError("User nickname is not invalid: " + userProfile.User.Nickname);
                // Any other shape, such as no '#' or more than one, logs and returns early. The
                // later fields, the cells and the kick button are then left as they were.
                return;
            }

            NicknameFirst.text = nn[0];
            NicknameLast.text = "#" + nn[1];

            UserLevel.text = userProfile.Stat.Level.ToString();
            // With no guild id, the icon and status are hidden and the localized no-guild text is
            // shown.
            if (string.IsNullOrEmpty(userProfile.Stat.GuildId))
            {
                GuildIcon.gameObject.SetActive(false);
                GuildStatus.gameObject.SetActive(false);
                GuildName.text = LocalizationManager.Instance.Localize("ID_17_NO_GUILD");
            }
            else
            {
                // The guild name field shows the guild id itself.
                GuildName.text = userProfile.Stat.GuildId;
                GuildStatus.text = BELNEZA.Client.Model.GuildsHelper.GetLocalizedGuildUserStatus(userProfile.Stat.GuildUserStatus);
                // The guild icon only changes when the profile names one. An unknown name falls
                // back to the default guild icon.
                if (!string.IsNullOrEmpty(userProfile.Stat.GuildIcon))
                {
                    Sprite guildIcon = UIManager.LoadSprite("UI/CommonIcons/GuildIcons/" + userProfile.Stat.GuildIcon);
                    if (guildIcon == null)
                    {
                        guildIcon = UIManager.LoadSprite("UI/CommonIcons/GuildIcons/guild_icon_default");
                    }
                    GuildIcon.sprite = guildIcon;
                }
            }

            TrophyCount.text = userProfile.Stat.Trophies.ToString();
            WinCount.text = userProfile.UserPVP.TotalWins.ToString();
            HighestTrophyCount.text = userProfile.UserPVP.HighestTrophies.ToString();

            Debug.LogError(userProfile.UserRRCampaign.TrophyStatus.ToString());

            Debug.LogError(userProfile.UserRRCampaign.WavesCompleted.ToString());

            // Waves completed are shown only when TrophyStatus is true; otherwise a "--"
            // placeholder is shown.
            if (userProfile.UserRRCampaign.TrophyStatus)
            {
                RRWavesCompletedCount.text = userProfile.UserRRCampaign.WavesCompleted.ToString();
            }
            else
            {
                RRWavesCompletedCount.text = "--";
            }


            CharDisplayController.Init(userProfile.Character, userProfile.Stat);

            // Abilities
            int abilityIndex = 0;
            // abilityIndex counts only non-innate abilities, so the equipped slots fill from the
            // start even when an innate ability sits between them.
            for (int a = 0; a < userProfile.Character.Abilities.Count; a++)
            {
                // Abilities that gamedata does not know are skipped entirely.
                AbilityData abilityData = GamedataManager.Instance.Gamedata.Abilities.FindByPK(userProfile.Character.Abilities[a].Id);
                if (abilityData != null)
                {
                    var ability = userProfile.Character.Abilities[a];
                    if (abilityData.ActivationType == GameplayCommon.ActivationTypes.INNATE)
                    {
                        // There is a single innate cell, so if several innate abilities appear,
                        // the last one ends up in it.
                        InnateAbility.Init(ability, false);
                    }
                    else
                    {
                        // Non-innate abilities beyond the number of slots are dropped.
                        if (abilityIndex < EquippedAbilities.Length)
                        {
                            var cell = EquippedAbilities[abilityIndex];
                            cell.Init(ability, false);
                            abilityIndex++;
                        }
                    }
                }
            }

            // Companions
            for (int c = 0; c < userProfile.Companions.Count; c++)
            {
                CompanionData companionData = GamedataManager.Instance.Gamedata.Companions.FindByPK(userProfile.Companions[c].ID);
                if (companionData != null)
                {
                    var companion = userProfile.Companions[c];
                    // Companions use their own list index as the slot index. A companion missing
                    // from gamedata therefore leaves its slot untouched instead of shifting later
                    // companions down.
                    if (c < EquippedCompanions.Length)
                    {
                        var cell = EquippedCompanions[c];
                        cell.Init(companion, false);
                    }
                }
            }

            // Kick button visibility is decided only here, at Init time.
            KickButton.gameObject.SetActive(CanKick());
        }

        public void OnClickKick()
        {
            // The confirmation alert wires its single button to KickUser, and the message ends
            // with the target's nickname and a question mark.
            var alertConfig = new Alert.Config()
            {
                Title = LocalizationManager.Instance.Localize("ID_20_GUILDS_GUILD_KICKED_CONFIRMATION_TITLE"),
                Message = LocalizationManager.Instance.Localize("ID_20_GUILDS_GUILD_KICKED_CONFIRMATION") + " " + _userProfile.User.Nickname + "?",
                WindowActions = new System.Collections.Generic.List<System.Action> { KickUser },
                ButtonInfo = new System.Collections.Generic.List<string> { "Kick" },
                UILayer = UILayer.POPUP
            };
            Alert.Show(alertConfig);
        }

        private void KickUser()
        {
            // The conditions are checked again at confirm time, because the alert may be answered
            // after the mode or guild state has changed.
            if (!CanKick())
            {
                return;
            }

            WindowsManager.ShowThrobber("default_throbber", true);
            ClientManager.Instance.GuildService.KickUser(_userProfile.User.Nickname, (err, msg) =>
            {
                // The throbber is hidden on every reply; on an error the window stays open.
                WindowsManager.HideThrobber("default_throbber", true);

                if (err == null)
                {
                    GameEventsManager.Instance.BroadcastMessage("ON_GUILD_MEMBER_KICKED");
                    Close();
                }
            });
        }

        /// <summary>
        /// All four checks must pass. The game must be in guild mode, and the target must not be
        /// the current user, compared by nickname. Both users must share the same non-null guild
        /// id. The current user must be that guild's leader.
        /// </summary>
        private bool CanKick()
        {
            // Can only kick during Guild mode
            if (GameModeManager.Instance.CurrentModeType != GameModeManager.GameModeType.GuildMode)
            {
                return false;
            }

            // Cannot kick self
            if (_userProfile.User.Nickname.Equals(ClientManager.Instance.User.Nickname))
            {
                return false;
            }

            // Are we in the same guild (should already be filtered by game mode check)
            if (_userProfile.Stat.GuildId == null || !_userProfile.Stat.GuildId.Equals(ClientManager.Instance.UserStat.GuildId))
            {
                return false;
            }

            // Are we the guild leader
            if (ClientManager.Instance.UserStat.GuildUserStatus != GuildUserStatus.LEADER)
            {
                return false;
            }

            return true;
        }
    }
}
