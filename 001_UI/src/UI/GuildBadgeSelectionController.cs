using System;
using System.Collections.Generic;
using System.IO;
using BELNEZA.Keystone.UI;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    /// <summary>
    /// Controller responsible for the guild badge selection screen.
    /// </summary>
    public class GuildBadgeSelectionController : WindowController, IScrollViewDelegate
    {
        /// <summary>
        /// Scroll view containing the icons.
        /// </summary>
        [SerializeField]
        private ScrollView _ScrollView = default;

        /// <summary>
        /// The list of icons available.
        /// </summary>
        private List<string> _iconsAvailable = new List<string>();

        /// <summary>
        /// Callback triggered when a badge is selected.
        /// </summary>
        private Action<string> _onBadgeSelected;

        /// <summary>
        /// The scroll view asks this controller for its cell count, prefab path and cell setup, so
        /// the delegate must be set before any refresh.
        /// </summary>
        private void Awake()
        {
            _ScrollView.Delegate = this;
        }

        /// <summary>
        /// Initializes the instance.
        /// </summary>
        /// <param name="onBadgeSelected">Callback for when a badge is selected.</param>
        public void Init(Action<string> onBadgeSelected)
        {
            _onBadgeSelected = onBadgeSelected;

            // Icons are appended without clearing, so calling Init twice on the same instance
            // lists each badge twice.
            GetIconsAvailable();
            
            // Marks the list for rebuild once the icon names are collected; cell count comes from
            // _iconsAvailable.
            _ScrollView.SetDirty();
        }

        /// <summary>
        /// Selects an icon and closes the window.
        /// </summary>
        /// <param name="selectedId">ID of the icon.</param>
        private void SelectIcon(string selectedId)
        {
            _onBadgeSelected?.Invoke(selectedId);
            Close();
        }

        private void GetIconsAvailable()
        {
            // Only prefabs in a GuildIcons folder whose file name begins with "icon_guild_" become
            // badges; the name without extension is the badge id passed back to the caller.
            List<string> prefabs = BELNEZA.AssetManager.Instance.GetAssetNamesFromBundle("ui_bundle", ".prefab");
            for (int i = 0; i < prefabs.Count; i++)
            {
                // Folder match ignores case, but the "icon_guild_" prefix check below is
                // case-sensitive.
                if (prefabs[i].IndexOf("/GuildIcons/", System.StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    string fileName = Path.GetFileNameWithoutExtension(prefabs[i]);
                    if (!string.IsNullOrEmpty(fileName) && fileName.StartsWith("icon_guild_"))
                    {
                        _iconsAvailable.Add(fileName);
                    }
                }
            }
        }

        #region IUIScrollViewDelegate

        /// <summary>
        /// A delegate method that handles setting up individual cells in the scroll view.
        /// It's responsibilities are setting the static info for each cell and registering
        /// interest on the events of individual cells.
        /// </summary>
        /// <param name="index">The index of the scroll view cell to config</param>
        /// <param name="cell">The cell to config</param>
        void IScrollViewDelegate.SetCell(int index, ScrollViewCell cell)
        {
            GuildBadgeCell c = cell.GetComponent<GuildBadgeCell>();
            if (c != null)
            {
                // Cells without a GuildBadgeCell component are left unconfigured rather than
                // failing.
                c.Init(_iconsAvailable[index], SelectIcon);
            }
        }

        /// <summary>
        /// A delegate method that determines how many cells would be created in a scroll view.
        /// </summary>
        int IScrollViewDelegate.CellCount()
        {
            return _iconsAvailable.Count;
        }

        /// <summary>
        /// A delegate method that provide the path to prefab to use for the cells.
        /// </summary>
        /// <returns>The path to the cell's prefab</returns>
        string IScrollViewDelegate.GetCellPath(int index)
        {
            return "UI/20.0_Guilds/GuildBadgeCell";
        }

        #endregion // IUIScrollViewDelegate
    }
}
