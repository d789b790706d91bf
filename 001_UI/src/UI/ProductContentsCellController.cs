/*
 * Fills one row of a product's contents listing from a ProductContents entry: a heading, one icon
 * widget, and a bottom line with a quantity and a name. Init first runs Reset to hide every
 * optional widget, then turns on only the one that fits. An Id that parses as an integer is
 * treated as a rarity and shows the rarity gem. Any other Id is looked up as a consumable key and
 * shown as a character, card or item cell depending on its consumable type. Every serialized
 * widget except the two text fields is null-checked, so a prefab may leave them unassigned.
 */
using TMPro;
using UnityEngine;

namespace UI {
    /// <summary>
    /// Controls a single cell in <c>ProductContentsContainerController</c>
    /// <br/>
    /// <see cref="ItemCellWidgetController"/>
    /// <br/>
    /// <see cref="CharacterCellWidget"/>
    /// <br/>
    /// <see cref="CardCellWidget"/>
    /// </summary>
    public class ProductContentsCellController : MonoBehaviour {

        [SerializeField] AbilityRarityGem _RarityIcon;
        [SerializeField] CardCellWidget _CardCell;
        [SerializeField] CharacterCellWidget _CharacterCell;
        [SerializeField] ItemCellWidgetController _ItemCell;
        [SerializeField] TextMeshProUGUI _TopText;
        [SerializeField] TextMeshProUGUI _BotText;

        /// <summary>
        /// Puts the cell back into a blank state for reuse: all icons are hidden, and the card and
        /// character cells are made interactable again with their labels off. Unity also calls a
        /// method named Reset in the editor when the component is added or reset.
        /// </summary>
        private void Reset() {
            if (_RarityIcon != null) {
                _RarityIcon.gameObject.SetActive(false);
            }
            if (_CardCell != null) {
                _CardCell.gameObject.SetActive(false);
                _CardCell.ToggleLabel(false);
                _CardCell.SetInteractable(true);
            }
            if (_CharacterCell != null) {
                _CharacterCell.gameObject.SetActive(false);
                _CharacterCell.SetInteractable(true);
                _CharacterCell.ToggleLabel(false);
            }
            if (_ItemCell != null) {
                _ItemCell.gameObject.SetActive(false);
            }
        }

        public void Init(BELNEZA.Client.Gamedata.ProductContents contents) {
            Reset();

            int rarity = -1;

            // Check if the text exists:
            if (!string.IsNullOrEmpty(contents.TypeLocId)) {
                // A non-empty TypeLocId is localized as the heading; otherwise the heading uses
                // the generic "chance of" key.
                _TopText.text = LocalizationManager.Instance.Localize(contents.TypeLocId);
            }
            else {
                _TopText.text = LocalizationManager.Instance.Localize("ID_PRODUCT_CHANCE_OF");
            }

            // An Id such as "3" parses, so the entry is a rarity tier rather than a consumable
            // key; with Value "5" and no LocFormat, the bottom line reads "x5 " followed by the
            // localized name of rarity 3.
            if (int.TryParse(contents.Id, out rarity)) {
                // This is a rarity Id
                if (_RarityIcon != null) {
                    _RarityIcon.gameObject.SetActive(true);
                    _RarityIcon.Init(rarity);
                }

                // Check if the targeted text exists:
                if (!string.IsNullOrEmpty(contents.LocFormat)) {
                    // The format text is localized here, as the consumable branch also localizes
                    // its format first.
                    _BotText.text = string.Format(LocalizationManager.Instance.Localize(contents.LocFormat), "x" + contents.Value);
                }
                else {
                    // We create a UI element informing on the rarity
                    _BotText.text = "x" + contents.Value + " " + LocalizationManager.Instance.Localize(AbilityUIHelper.GetLocalizedRarity(rarity, ICardType.ABILITY));
                } 
            }
            else {
                // The code below calls the result directly, so Id is expected to name a known
                // consumable key.
                var consumable = BELNEZA.Client.Consumables.FindItemByKey(contents.Id);
                string name = string.Empty;
                // The quantity defaults to 1 when Value is empty. A Value that isn't a whole
                // number becomes -1, which is passed on to the cell widgets and checked again when
                // the text is built.
                int value = 1;

                if (!string.IsNullOrEmpty(contents.Value)) {
                    if (!int.TryParse(contents.Value, out value)) { 
                        value = -1;
                    }
                }

                switch (consumable.ConsumableType()) {

                    case BELNEZA.Client.Consumables.Types.Character:
                        // The character is created at the player's current level, converted from
                        // UserStat.Level to int.
                        var character = BELNEZA.Client.Model.Character.CreateById(consumable.GetID(), (int)BELNEZA.Client.ClientManager.Instance.UserStat.Level);
                        if (_CharacterCell != null) {
                            _CharacterCell.gameObject.SetActive(true);
                            _CharacterCell.Init(character);
                        }
                        name = consumable.GetLocalizedName();
                        break;
                    
                    case BELNEZA.Client.Consumables.Types.Ability:
                        var abilityId = consumable.GetID();
                        var abilty = CharacterManager.Instance.GetAbilityFromCharacterById(abilityId);
                        // An ability the player doesn't own is created from the consumable's ID,
                        // with its level raised to at least 1 before the card shows it.
                        if (abilty == null) {
                            abilty = new BELNEZA.Client.Model.Ability();
                            abilty.Id = abilityId;
                            if (abilty.Level <= 0) {
                                abilty.Level = 1;
                            }
                        }
                        if (_CardCell != null) {
                            _CardCell.gameObject.SetActive(true);
                            _CardCell.Init(abilty, true, value);
                        }
                        name = abilty.GetAbilityData().GetLocalizedName();
                        break;

                    case BELNEZA.Client.Consumables.Types.Companion:
                        var companion = CharacterManager.Instance.GetPlayerCompanionById(consumable.GetID());
                        // Companions follow the same pattern: an unowned one is created from the
                        // ID with a level of at least 1.
                        if (companion == null) {
                            companion = new BELNEZA.Client.Model.Companion();
                            companion.ID = consumable.GetID();
                            if (companion.Level <= 0) {
                                companion.Level = 1;
                            }
                        }
                        if (_CardCell != null) {
                            _CardCell.gameObject.SetActive(true);
                            _CardCell.Init(companion, true, value);
                        }
                        name = companion.GetCompanionData().GetLocalizedName();
                        break;

                    default:
                        if (_ItemCell != null) {
                            _ItemCell.gameObject.SetActive(true);
                            _ItemCell.Init(consumable, value, false, false);
                        }
                        name = consumable.GetLocalizedName();
                        break;

                }

                string valueAndName = string.Empty;
                // Only currencies get a count prefix. A value of 10 gives "x10 " plus the name,
                // while a non-numeric Value (value -1) is shown as its raw text after the "x".
                // Every other type shows just the name.
                if (BELNEZA.Client.Consumables.IsCurrency(consumable.ConsumableType())) {
                    if (value == -1) {
                        valueAndName = "x" + contents.Value + " " + name;
                    }
                    else {
                        valueAndName = "x" + value + " " + name;
                    }
                } else {
                    valueAndName = name;
                }

                // When LocFormat is present, it is localized and used as a format string, with the
                // built text filling its {0}.
                if (!string.IsNullOrEmpty(contents.LocFormat)) {
                    valueAndName = string.Format(LocalizationManager.Instance.Localize(contents.LocFormat), valueAndName);
                }

                _BotText.text = valueAndName;
            }
        }
    }
}
