/*
 * Lists the selected character's available skins in a scroll view and flags the one currently in
 * use. Refresh rebuilds the config list and marks the scroll view dirty. SetCell hands each cell
 * its skin ID, its selected flag and OnSkinSelected, which asks CharacterManager to apply the
 * chosen skin and refreshes once the callback arrives.
 */
using System.Collections.Generic;
using BELNEZA.Client;
using BELNEZA.Keystone.UI;
using UnityEngine;

namespace UI
{
    public class CharacterManagementSkinsController : WindowController, IScrollViewDelegate
    {
        // Config classes
        public class SkinConfig
        {
            public string SkinId;
            public bool Selected;
        }

        public ScrollView SkinsScrollView;

        // References
        private CharacterManagementController _managementController;

        private List<SkinConfig> _skins = new List<SkinConfig>();

        /**
         * Public
         */

        public void Init(CharacterManagementController managementController)
        {
            _managementController = managementController;
            SkinsScrollView.Delegate = this;
            Refresh();
        }

        public override void Refresh()
        {
            _skins.Clear();

            var character = _managementController.SelectedCharacter;

            // If either the skin list or the selected skin is null, the list stays empty and the
            // view shows no cells.
            if (character.AvailableSkins != null && character.SelectedSkin != null)
            {
                for (int i = 0; i < character.AvailableSkins.Count; i++)
                {
                    var skinConfig = new SkinConfig();
                    skinConfig.SkinId = character.AvailableSkins[i];
                    // Only entries whose ID equals SelectedSkin are flagged. This flag drives the
                    // cell's glow and blocks re-selecting that skin.
                    skinConfig.Selected = character.AvailableSkins[i] == character.SelectedSkin;
                    _skins.Add(skinConfig);
                }
            }

            SkinsScrollView.SetDirty();
        }

        private void OnSkinSelected(string skinId)
        {
            CharacterManager.Instance.SelectSkin(_managementController.SelectedCharacter, skinId, (err) =>
            {
                // Refresh runs in the callback whatever err holds, rebuilding the flags from the
                // character's SelectedSkin at that moment.
                Refresh();
            });
        }

        public int CellCount()
        {
            return _skins.Count;
        }

        public string GetCellPath(int index)
        {
            return "UI/8.0_Character/SkinCell";
        }

        public void SetCell(int index, ScrollViewCell cell)
        {
            CharacterSkinCellController skinCell = cell.GetComponent<CharacterSkinCellController>();
            skinCell.Init(_skins[index].SkinId, _skins[index].Selected, OnSkinSelected);
        }
    }
}
