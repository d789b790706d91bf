/*
 * Shows the guild locations from game data as a scrolling list of buttons and hands the picked
 * location to a caller-supplied callback, then closes the window. Init fills the list and stores
 * the callback, and the scroll view reads the list through the delegate methods to build one
 * button per entry.
 */
using System.Collections.Generic;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using BELNEZA.Keystone.UI;
using UnityEngine;

namespace UI {
    public class GuildsLocationSelectionController : WindowController, IScrollViewDelegate {
        [SerializeField]
        private ScrollView _Scrollview = null;
        /// <summary>
        /// Init only appends to this list and never clears it, so each call adds its entries again.
        /// </summary>
        private List<LocalizationData> _locations = new List<LocalizationData>();
        private System.Action<LocalizationData> _onLocationSelected;

        private void Awake() {
            _Scrollview.Delegate = this;
        }

        public void Init(System.Action<LocalizationData> onLocationSelected, bool allowAny = false) {
            _onLocationSelected = onLocationSelected;
            if (allowAny) {
                // The "any" entry has an empty ID, and its Text is a key that SetCell localizes
                // like the others.
                _locations.Add(new LocalizationData { ID = string.Empty, Text = "ID_GUILD_REGION_ANY" });
            }
            if (GamedataManager.Instance.Gamedata.GuildLocations != null && GamedataManager.Instance.Gamedata.GuildLocations.Items != null) {
                _locations.AddRange(GamedataManager.Instance.Gamedata.GuildLocations.Items);
            }
        }

        private void SelectLocation(int index) {
            if (_onLocationSelected != null) {
                _onLocationSelected(_locations[index]);
            }
            // The window closes even when no callback was given.
            Close();
        }

        int IScrollViewDelegate.CellCount() {
            return _locations.Count;
        }

        string IScrollViewDelegate.GetCellPath(int index) {
            return "UI/20.0_Guilds/BtnLocation";
        }

        void IScrollViewDelegate.SetCell(int index, ScrollViewCell cell) {
            var scrollviewCell = cell.GetComponent<ButtonScrollViewcell>();
            if (scrollviewCell != null) {
                // The lambda captures this cell's index, so each button selects its own entry.
                scrollviewCell.Init(LocalizationManager.Instance.Localize(_locations[index].Text), () => {
                    SelectLocation(index);
                });
            }
        }
    }
}
