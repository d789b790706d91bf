/*
 * Fills one cell of a bundle's contents list from a consumable. Init first hides every widget
 * through Reset, then shows the single widget that fits the consumable type and writes the name
 * label. Characters use the character cell, abilities and companions share the card cell, and
 * every other type uses the item cell.
 */
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client.Model;
using BELNEZA.Keystone.UI;
using TMPro;
using UnityEngine;

namespace UI {
    /// <summary>
    /// Widget controller for showing individual product cells for each bundle item being offered in the bundle.
    /// <see cref="ItemCellWidgetController"/>
    /// <see cref="CardCellWidget"/>
    /// <see cref="CharacterCellWidget"/>
    /// </summary>
    public class StoreBundleCellController : ScrollViewCell {

        [SerializeField] public TextMeshProUGUI ItemName;
        [SerializeField] public CharacterCellWidget CharacterCell;
        [SerializeField] public ItemCellWidgetController ItemCell;
        [SerializeField] public CardCellWidget CardCell;

        /// <summary>
        /// Hides all three widgets so that a reused cell shows only the one Init turns back on.
        /// </summary>
        private void Reset() {
            if (CardCell != null) {
                CardCell.gameObject.SetActive(false);
            }
            if (CharacterCell != null) {
                CharacterCell.gameObject.SetActive(false);
            }
            if (ItemCell != null) {
                ItemCell.gameObject.SetActive(false);
            }
        }

        public void Init(IConsumable item, bool showQuantity = false) {
            Reset();

            switch (item.ConsumableType()) {

                case BELNEZA.Client.Consumables.Types.Character:
                    // The character is created at the player's current level.
                    var character = BELNEZA.Client.Model.Character.CreateById(item.GetID(), (int)ClientManager.Instance.UserStat.Level);
                    if (CharacterCell != null) {
                        CharacterCell.gameObject.SetActive(true);
                        CharacterCell.Init(character);
                        CharacterCell.SetInteractable(true);
                    }
                    break;

                case BELNEZA.Client.Consumables.Types.Ability:
                    var abilityId = item.GetID();
                    var ability = CharacterManager.Instance.GetAbilityFromCharacterById(abilityId);
                    // An ability the player doesn't own is created from the ID with a level of at
                    // least 1, so the card has a level to display.
                    if (ability == null) {
                        ability = new Ability();
                        ability.Id = abilityId;
                        if (ability.Level <= 0) {
                            ability.Level = 1;
                        }
                    }
                    CardCell.gameObject.SetActive(true);
                    // The card shows the bundle item's quantity.
                    CardCell.Init(ability, true, item.GetQuantity());
                    CardCell.SetInteractable(true);
                    break;

                case BELNEZA.Client.Consumables.Types.Companion:
                    var companion = CharacterManager.Instance.GetPlayerCompanionById(item.GetID());
                    if (companion == null) {
                        companion = new Companion();
                        companion.ID = item.GetID();
                        if (companion.Level <= 0) {
                            companion.Level = 1;
                        }
                    }
                    CardCell.gameObject.SetActive(true);
                    CardCell.Init(companion, true, item.GetQuantity());
                    // The companion card's label is hidden; the ability branch leaves the label as
                    // it is.
                    CardCell.ToggleLabel(false);
                    break;

                default:
                    ItemCell.gameObject.SetActive(true);
                    // showQuantity reaches only the item cell; the card and character branches
                    // don't use it.
                    ItemCell.Init(item, item.GetQuantity(), showQuantity, true);
                    break;
            }

            // Characters show only their name; everything else gets a count prefix, so a quantity
            // of 3 puts "x3 " before the name.
            if (item.ConsumableType() == BELNEZA.Client.Consumables.Types.Character) {
                ItemName.text = item.GetLocalizedName();
            } else {
                ItemName.text = "x" + item.GetQuantity() + " " + item.GetLocalizedName();
            }
        }
    }
}
