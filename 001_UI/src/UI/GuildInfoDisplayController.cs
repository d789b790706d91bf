/*
 * Shows one guild's details and its member list in a scroll view. Init stores the guild, and
 * GetGuildInfo fills the text and badge from it at once before asking the guild service for the
 * leaderboard. When the reply arrives, the member list is swapped in and the scroll view is marked
 * dirty, so it calls CellCount and SetCell again. A member-kicked event, listened to only while
 * the object is enabled, clears the list and repeats the fetch.
 */
using System.Collections.Generic;
using BELNEZA.Client;
using BELNEZA.Client.Model;
using BELNEZA.Client.Service;
using BELNEZA.Events;
using BELNEZA.Keystone.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using AssetStorage = BELNEZA.AssetManager.AssetStorage;

namespace UI
{
    public class GuildInfoDisplayController : MonoBehaviour, IScrollViewDelegate
    {
        public ScrollView MembersList;
        public Image GuildIcon;
        public TextController GuildName;
        public TextController Message;
        public TextMeshProUGUI Score;
        public TextMeshProUGUI GuildType;
        public TextMeshProUGUI MinTrophies;
        public TextMeshProUGUI Location;
        public TextMeshProUGUI MemberCount;

        private Guild _guild;
        private List<GuildLeaderboard> _members = new List<GuildLeaderboard>();
        /// <summary>
        /// True whenever no leaderboard request is waiting for its reply; OnDisable reads it to
        /// decide whether the throbber still needs hiding.
        /// </summary>
        private bool _serverDone = true;

        private void Awake()
        {
            // Set in Awake so the scroll view has its delegate before any SetDirty from Init or
            // from the leaderboard callback.
            MembersList.Delegate = this;
        }

        public void Init(Guild guild)
        {
            _guild = guild;
            GetGuildInfo();
        }

        private void GetGuildInfo()
        {
            // The header fields are filled from the Guild object right away, before the member
            // list arrives from the server.
            RefreshInfo();
            WindowsManager.ShowThrobber("default_throbber", false);
            _serverDone = false;
            ClientManager.Instance.GuildService.GetGuildLeaderboard(_guild.ID, (err, res) =>
            {
                WindowsManager.HideThrobber("default_throbber", false);
                _serverDone = true;
                // On an error, or a reply without a leaderboard, the previous member list is left
                // as it was.
                if (err == null && res != null && res.Leaderboard != null)
                {
                    _members = res.Leaderboard;
                    MembersList.SetDirty();
                }
            });
        }

        private void RefreshInfo()
        {
            GuildName.text = _guild.ID;
            Message.text = _guild.Message;
            Score.text = _guild.Trophies;
            GuildType.text = LocalizationManager.Instance.Localize("ID_GUILD_TYPE_" + _guild.GuildType);
            MinTrophies.text = _guild.MinPoints.ToString();
            Location.text = _guild.Region;
            MemberCount.text = _guild.TotalUsers + "/" + _guild.MaxUsers;

            // If no sprite is found for the icon name, the badge keeps whatever sprite it showed
            // before.
            Sprite icon = UIManager.LoadSprite("UI/CommonIcons/GuildIcons/" + _guild.Icon, false, AssetStorage.TEMPORARY);
            if (icon != null)
            {
                GuildIcon.sprite = icon;
            }
        }

        private void ClearGuildInfoAndRefresh()
        {
            // Emptying the list first removes the old rows at once, so the kicked member is not
            // shown while the new leaderboard is fetched.
            _members.Clear();
            MembersList.SetDirty();
            GetGuildInfo();
        }

        #region UnityMethods

        /// <summary>
        /// Unity Engine OnEnable method.
        /// Registers for events.
        /// </summary>
        private void OnEnable()
        {
            GameEventsManager.Instance.RegisterListener("ON_GUILD_MEMBER_KICKED", ClearGuildInfoAndRefresh);
        }

        /// <summary>
        /// Unity Engine OnDisable method.
        /// Unregisters events.
        /// </summary>
        private void OnDisable()
        {
            // If the view is disabled while the request is still pending, the throbber is hidden
            // here, because the callback's hide has not run yet.
            if (!_serverDone)
            {
                WindowsManager.HideThrobber("default_throbber", true);
            }
            GameEventsManager.Instance.UnregisterListener("ON_GUILD_MEMBER_KICKED", ClearGuildInfoAndRefresh);
        }

        #endregion //UnityMethods

        #region IScrollViewDelegate

        /// <summary>
        /// Returns number of cells needed.
        /// </summary>
        /// <returns>Number of cells needed for the member list</returns>
        public int CellCount()
        {
            return _members.Count;
        }

        /// <summary>
        /// Returns the path to the cell prefab to use.
        /// </summary>
        public string GetCellPath(int index)
        {
            return "UI/20.0_Guilds/GuildMemberCell";
        }

        /// <summary>
        /// Initializes the cell at a given index.
        /// </summary>
        /// <param name="index">Cell index</param>
        /// <param name="cell">Cell reference</param>
        public void SetCell(int index, ScrollViewCell cell)
        {
            GuildMemberCellController cont = cell.GetComponent<GuildMemberCellController>();
            // Each row also gets the guild's icon name. The index runs from 0 to CellCount minus
            // one, so it stays within _members.
            cont.Init(_members[index], _guild.Icon);
        }

        #endregion //IScrollViewDelegate
    }
}
