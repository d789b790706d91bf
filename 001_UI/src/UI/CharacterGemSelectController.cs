/*
 * Lets the player pick an owned gem to socket into a character. Init builds one type button per
 * tier-1 gem in game data, then Refresh rebuilds the owned-gem list and a gem-ID-to-inventory-item
 * map from the inventory. SelectGemType filters owned gems to one type, sorts them by tier,
 * highlights the matching button and marks the scroll view dirty, which then pulls cells through
 * CellCount and SetCell. Tapping a cell leads to OnGemSocketed, which sockets at once or opens an
 * upsell popup first; the server reply closes the window and runs the onSocketed callback. Init
 * must run before Refresh, which reads the inventory Init stores.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using BELNEZA.Client;
using BELNEZA.Client.Model;
using BELNEZA.Client.Gamedata;
using static BELNEZA.AssetManager;
using BELNEZA.Keystone.UI;

using TMPro;

namespace UI
{
    public class CharacterGemSelectController : WindowController, IScrollViewDelegate
    {
        public Transform GemTypeButtonsContainer;
        public GameObject NoGemsObject;
        public ScrollView SelectGemScrollView;

        private Character _selectedCharacter;
        private Inventory _userInventory;
        private Action _onSocketed;

        private List<GemData> _inventoryGems = new List<GemData>();
        private List<GemData> _selectedGemTypeList = new List<GemData>();
        /// <summary>
        /// Keyed by GemData.ID and filled with Dictionary.Add, so each gem ID may appear only once
        /// in the inventory or Refresh throws.
        /// </summary>
        private Dictionary<string, InventoryItem> _gemDict = new Dictionary<string, InventoryItem>();
        private List<GemButtonController> _gemButtonControllers = new List<GemButtonController>();

        /// <summary>
        /// Written by OnGemSocketed and read by SocketGem, possibly later from the upsell popup's
        /// callback.
        /// </summary>
        GemData _selectedGem;

        public void Init(Character selectedCharacter, Inventory userInventory, Action onSocketed)
        {
            // Assigned first so the SetDirty calls made during Refresh query this controller.
            SelectGemScrollView.Delegate = this;

            _selectedCharacter = selectedCharacter;
            _userInventory = userInventory;
            _onSocketed = onSocketed;

            foreach (GemData gem in GamedataManager.Instance.Gamedata.Gems.Items)
            {
                // Only tier-1 entries get a button, and SelectGemType matches buttons by Type
                // alone, so one button stands for its whole type.
                if (gem.Tier == 1)
                {
                    GameObject gemButton = UIManager.LoadPrefab("UI/15.0_Gem_Crafting/BtnGemMenu", true, true, AssetStorage.TEMPORARY);
                    gemButton.transform.SetParent(GemTypeButtonsContainer, false);
                    GemButtonController gemButtonController = gemButton.GetComponent<GemButtonController>();
                    gemButtonController.Init(gem, SelectGemType, false);
                    _gemButtonControllers.Add(gemButtonController);
                }
            }

            Refresh();
        }

        public override void Refresh()
        {
            // Cleared on every call so refreshing after crafting does not duplicate entries.
            _inventoryGems.Clear();
            _gemDict.Clear();
            if (_userInventory.Gems.Count > 0)
            {
                NoGemsObject.SetActive(false);
                foreach (InventoryItem gem in _userInventory.Gems)
                {
                    GemData gemData = GamedataManager.Instance.Gamedata.Gems.FindByPK(gem.ID);
                    _inventoryGems.Add(gemData);
                    _gemDict.Add(gemData.ID, gem);
                }
            }
            else
            {
                NoGemsObject.SetActive(true);
            }

            // Type priority: the tutorial's configured type, else the type already shown, else the
            // first owned gem's type, else an empty list.
            if (BELNEZA.FTE.FtueManager.Instance.InTutorial)
            {
                // A bare GemData carrying only Type is enough because SelectGemType compares
                // nothing else.
                SelectGemType(new GemData() { Type = GamedataManager.Instance.Gamedata.Constants.GetGemcraftingFTEGem() });
            }
            else if (_selectedGemTypeList.Count > 0)
            {
                // Reuses the old list's first entry only for its Type, so a type still shown
                // before crafting stays shown after it.
                SelectGemType(_selectedGemTypeList[0]);
            }
            else if (_inventoryGems.Count > 0)
            {
                SelectGemType(_inventoryGems[0]);
            }
            else
            {
                // Clearing stale entries makes CellCount return 0 when no gems are owned.
                _selectedGemTypeList.Clear();
                SelectGemScrollView.SetDirty();
            }
        }

        public void OpenCraftGems()
        {
            GameObject craftWindow = WindowsManager.Instance.OpenWindow("UI/15.0_Gem_Crafting/15.1_CraftGems", UILayer.POPUP);
            StartCoroutine(WaitForCraft(craftWindow));
        }

        void SelectGemType(GemData gemData)
        {
            _selectedGemTypeList.Clear();
            foreach (GemData gem in _inventoryGems)
            {
                if (gem.Type == gemData.Type)
                {
                    _selectedGemTypeList.Add(gem);
                }
            }

            // Ascending tier: tiers 3, 1, 2 become 1, 2, 3.
            _selectedGemTypeList.Sort(delegate (GemData a, GemData b)
            {
                return a.Tier.CompareTo(b.Tier);
            });

            for (int i = 0; i < _gemButtonControllers.Count; i++)
            {
                if (_gemButtonControllers[i].GemData.Type.Equals(gemData.Type))
                {
                    _gemButtonControllers[i].ToggleSelected(true);
                }
                else
                {
                    _gemButtonControllers[i].ToggleSelected(false);
                }
            }

            SelectGemScrollView.SetDirty();
        }

        IEnumerator WaitForCraft(GameObject craftWindow)
        {
            // Unity's overloaded null check turns true once the window is destroyed; each yield
            // waits one frame.
            while (craftWindow != null)
            {
                yield return null;
            }
            Refresh();
        }

        void OnGemSocketed(GemData gem)
        {
            _selectedGem = gem;

            // With cost 500 and 400 soft currency, the upsell popup opens instead.
            if (ClientManager.Instance.UserStat.SoftCurrency >= _selectedGem.SocketCost)
            {
                SocketGem();
            }
            else
            {
                UpsellPopupController upsell = WindowsManager.Instance.OpenWindow("UI/9.0_Store/9.5.3_Upsell", UILayer.POPUP).GetComponent<UpsellPopupController>();
                // SocketGem is handed over as the continuation, so it reads _selectedGem set
                // above.
                upsell.Init(UpsellPopupController.UpsellState.UseOtherCurrency, false, (int)_selectedGem.SocketCost, SocketGem);
            }
        }

        void SocketGem()
        {
            WindowsManager.ShowThrobber("default_throbber", true);
            // The reply callback runs the same steps whatever err holds.
            CharacterManager.Instance.SocketGem(_selectedCharacter, _selectedGem.ID, (BELNEZA.Client.ResponseError err) =>
            {
                Close();

                WindowsManager.HideThrobber("default_throbber", true);

                if (_onSocketed != null)
                    _onSocketed();

            });
        }

        #region IScrollViewDelegate
        public int CellCount()
        {
            return _selectedGemTypeList.Count;
        }

        public string GetCellPath(int index)
        {
            return "UI/8.0_Character/SelectGemCell";
        }

        public void SetCell(int index, ScrollViewCell cell)
        {
            CharacterGemSelectCellController selectGemCell = cell.GetComponent<CharacterGemSelectCellController>();

            GemData gem = _selectedGemTypeList[index];

            // The lookup depends on _gemDict and _selectedGemTypeList both coming from the latest
            // Refresh.
            selectGemCell.Init(_gemDict[gem.ID], gem, OnGemSocketed);
        }
        #endregion
    } //class
} //namespace
