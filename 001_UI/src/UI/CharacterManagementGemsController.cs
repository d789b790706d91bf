/*
 * Init stores the hero screen controller, registers as the scroll view's delegate and calls
 * Refresh. Refresh rebuilds _slots and marks the view dirty, after which the scroll view pulls
 * CellCount and SetCell. A slot click opens a popup and passes the hero screen's Refresh, so after
 * any change the whole screen, this tab included, is rebuilt.
 */
using System.Collections.Generic;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client.Model;
using BELNEZA.Keystone.UI;
using UnityEngine;

namespace UI
{
    /// <summary>
    /// Gem tab of the hero screen: the hero's gem slots, filled, open or locked until an
    /// evolution unlocks them. An open slot opens the gem picker, a filled one the remove popup.
    /// </summary>
    public class CharacterManagementGemsController : WindowController, IScrollViewDelegate
    {
        public class GemSlotConfig
        {
            public GemData Gem;
            public bool Unlocked;
            public string LockText;
        }

        public ScrollView GemSlotsScrollView;

        private CharacterManagementController _managementController;
        /// <summary>
        /// Holds one config per slot up to the maximum, rebuilt from scratch on every Refresh.
        /// </summary>
        private List<GemSlotConfig> _slots = new List<GemSlotConfig>();

        public void Init(CharacterManagementController managementController)
        {
            _managementController = managementController;
            GemSlotsScrollView.Delegate = this;
            Refresh();
        }

        /// <summary>
        /// Equipped gems fill the first slots in order. A locked slot shows the evolution level
        /// that unlocks it, or nothing when no later evolution does.
        /// </summary>
        public override void Refresh()
        {
            _slots.Clear();

            Character character = _managementController.SelectedCharacter;
            List<GemData> gems = character.GetEquippedGems();
            EvolutionData evolution = character.GetEvolutionData();
            // Without evolution data the count is 0, so every slot is locked.
            int unlocked = evolution != null ? (int)evolution.GemSlotsUnlocked : 0;

            for (int i = 0; i < ConstantsManager.CM.MAX_CHARACTER_GEM_SLOTS; i++)
            {
                GemSlotConfig slot = new GemSlotConfig();
                // Gem and Unlocked are set independently, by slot index.
                slot.Gem = i < gems.Count ? gems[i] : null;
                slot.Unlocked = i < unlocked;

                if (!slot.Unlocked)
                {
                    EvolutionData next = evolution != null ? evolution.GetNextEvoData() : null;
                    // Skips later evolutions that still do not reach this slot. Example: for slot
                    // 3 (needs 4 unlocked), if the next steps unlock 3, 3 and 4, the third step's
                    // Level is shown.
                    while (next != null && (int)next.GemSlotsUnlocked <= i)
                    {
                        next = next.GetNextEvoData();
                    }
                    slot.LockText = next != null ? next.Level.ToString() : string.Empty;
                }

                _slots.Add(slot);
            }

            // Makes the scroll view ask for the count and cells again.
            GemSlotsScrollView.SetDirty();
        }

        private void OnGemSlotSelected(GemData gem)
        {
            Character character = _managementController.SelectedCharacter;

            if (gem == null)
            {
                GameObject window = WindowsManager.Instance.OpenWindow("UI/8.0_Character/8.3.4.2_SelectGem", UILayer.POPUP);
                // Passing the hero screen's Refresh redraws both the hero info and this tab after
                // a gem is equipped.
                window.GetComponent<CharacterGemSelectController>().Init(character, _managementController.UserInventory, _managementController.Refresh);
            }
            else
            {
                GameObject window = WindowsManager.Instance.OpenWindow("UI/8.0_Character/8.3.4.3_RemoveGem", UILayer.POPUP);
                window.GetComponent<CharacterGemRemoveController>().Init(character, gem, _managementController.Refresh);
            }
        }

        public int CellCount()
        {
            return _slots.Count;
        }

        public string GetCellPath(int index)
        {
            // Every slot uses the same prefab. The look is set by the slot config in SetCell.
            return "UI/8.0_Character/BtnGemSlot";
        }

        public void SetCell(int index, ScrollViewCell cell)
        {
            CharacterGemSlotController slotCell = cell.GetComponent<CharacterGemSlotController>();
            slotCell.Init(_slots[index], OnGemSlotSelected);
        }
    }
}
