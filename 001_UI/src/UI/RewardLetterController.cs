/*
 * Shows a reward letter whose gift items fill a scroll view, with this class acting as the view's
 * delegate. Init copies the gift items into _giftItems, replacing a recipe item with the character
 * drop already rolled for it when one exists. The scroll view calls CellCount, GetCellPath and
 * SetCell to build its cells, choosing a prefab and initializer by consumable type. ClaimGift runs
 * the claim action once; its completion disables the button, sets the claimed flag and marks the
 * view dirty so rebuilt cells show checkmarks.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using BELNEZA;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client.Model;
using BELNEZA.Client;
using BELNEZA.Keystone.UI;

namespace UI
{
    public class RewardLetterController : LetterController, IScrollViewDelegate
    {
		public ScrollView ScrollView;
        public ButtonBaseController   ClaimButton;

        /// <summary>
        /// Set in the claim completion callback; SetCell reads it to switch cells to the claimed
        /// look.
        /// </summary>
        bool _itemsClaimed;

        /// <summary>
        /// Display list that can differ from _gift.Items where recipe items are swapped for rolled
        /// drops; Init does not clear it, so a second Init call appends to it.
        /// </summary>
        public List<IConsumable> _giftItems = new List<IConsumable>();

        public override void Init(BELNEZA.Client.Model.Gift gift, Action<Gift, Action> claimAction)
        {
            ScrollView.Delegate = this;

            // _gift is read only after base.Init has run.
            base.Init(gift, claimAction);

            for (int i = 0; i < _gift.Items.Count; i++)
            {
                // Only items whose ID equals the jack_recipe_item_ref constant are checked for a
                // pending drop; all others are cast and added as they are.
                if (string.IsNullOrEmpty(_gift.Items[i].GetID()) == false &&
                    _gift.Items[i].GetID().Equals(GamedataManager.Instance.Gamedata.Constants.GetStringConstant("jack_recipe_item_ref")))
                {
                    // Check if drop has already been rolled at the time of processing the reward. If so, show it instead.
                    IConsumable pendingDrop = Consumables.GetCharacterDropFromRecipe(_gift.Items[i].GetID());
                    if (pendingDrop != null)
                    {
                        _giftItems.Add(pendingDrop);
                        continue;
                    }
                }

                _giftItems.Add((IConsumable)_gift.Items[i]);
            }
        }

        public void ClaimGift()
        {
	        // A null _claimAction means the gift was already claimed from here or no action was
	        // given, so taps do nothing.
	        if (_claimAction != null)
	        {
		        if (ClaimParticle != null)
		        {
			        AudioManager.Instance.PlayFromAudioBank("ui_fx_progress_bar_end");
			        ClaimParticle.PlayParticle(0);
		        }
		        
		        // The second argument is the completion that the claim action runs; it disables
		        // the button, marks the items claimed and redraws the cells.
		        _claimAction.Invoke(_gift, new Action(() =>
		        {
			        if (ClaimButton != null)
			        {
				        ClaimButton.SetState(ButtonState.DISABLED);
			        }

			        _itemsClaimed = true;
			        ScrollView.SetDirty();
		        }));
		        // Cleared right after invoking so the gift can be claimed only once from this
		        // letter.
		        _claimAction = null;
	        }
        }

        public int CellCount()
        {
            // Reports no cells until Init has set a gift.
            if (_gift == null || _giftItems == null)
            {
                return 0;
            }

            return _giftItems.Count;
        }

        public string GetCellPath(int index)
        {
            // Abilities and companions share the card prefab, and any other non-character type
            // uses the item prefab; SetCell splits types the same way so its component lookups
            // match the prefab.
            switch (_giftItems[index].ConsumableType())
            {
                case Consumables.Types.Character:
                    return "UI/Widgets/CharacterCellWidget";
                case Consumables.Types.Ability:
                case Consumables.Types.Companion:
                    return "UI/7.0_Abilities/CardCellWidget";
                default:
                    return "UI/Widgets/ItemCellWidget";
            }
        }

        public void SetCell(int index, ScrollViewCell cell)
        {            
            switch (_giftItems[index].ConsumableType())
            {
                case Consumables.Types.Character:
                    CharacterCellWidget charCell = cell.GetComponent<CharacterCellWidget>();
                    if (charCell != null)
                    {
                        Character character = CharacterManager.Instance.GetCharacterByID(_giftItems[index].GetID());
                        charCell.gameObject.SetActive(true);
                        charCell.Init(character);
                        charCell.SetInteractable(true);
                    }
                    break;

                case Consumables.Types.Ability:
                    CardCellWidget abilityCell = cell.GetComponent<CardCellWidget>();
                    string abilityID = _giftItems[index].GetID();
                    Ability ability = CharacterManager.Instance.GetAbilityFromCharacterById(abilityID);

                    // An ability the player lacks gets a placeholder with the reward ID and a
                    // level of at least 1 so the card can still render.
                    if (ability == null)
                    {
                        ability = new Ability();
                        ability.Id = abilityID;
                        if (ability.Level <= 0)
                        {
                            ability.Level = 1;
                        }
                    }

                    abilityCell.Init(ability, showProgress: true, quantity: _giftItems[index].GetQuantity());
                    break;
                case Consumables.Types.Companion:
                    CardCellWidget companionCell = cell.GetComponent<CardCellWidget>();
                    string companionID = _giftItems[index].GetID();
                    Companion companion = CharacterManager.Instance.GetPlayerCompanionById(companionID);
                    // Same placeholder rule as abilities: an unknown companion gets the reward ID
                    // and a level of at least 1.
                    if (companion == null)
                    {
                        companion = new Companion();
                        companion.ID = companionID;
                        if (companion.Level <= 0)
                        {
                            companion.Level = 1;
                        }
                    }

                    companionCell.Init(companion, showProgress: true, quantity: _giftItems[index].GetQuantity());
                    break;

                default:
                    ItemCellWidgetController itm = cell.GetComponent<ItemCellWidgetController>();
                    if (itm != null)
                    {
                        itm.Init(_giftItems[index], QuantityOverride: -1, showQuantity: true);
                    }
                    break;
            }
        
            // Claimed cells hide their InventoryGroup child and show their Checkmark child, both
            // found by name; a missing child is skipped.
            if (_itemsClaimed)
            {
                Transform inventoryGroup = cell.transform.Find("InventoryGroup");
                if (inventoryGroup != null)
                {
                    inventoryGroup.gameObject.SetActive(false);
                }

                Transform checkmark = cell.transform.Find("Checkmark");
                if (checkmark != null)
                {
                    checkmark.gameObject.SetActive(true);
                }
            }
        }
    }
}
