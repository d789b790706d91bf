/*
 * Shows the selected character's unlocked talent abilities in a scroll view, along with the talent
 * level, its progress bar, and a chosen talent XP potion that can be spent on that character.
 * Refresh rebuilds the talent cell list from the management controller's selected character and
 * marks the scroll view dirty, which then pulls cells through CellCount, GetCellPath and SetCell.
 * OpenPotionSelect opens a popup that reports the chosen potion back through OnPotionSelected,
 * which remembers it. UsePotion requests the potion use, then animates the bar (through each
 * gained level first, if the level rose) and refreshes at the end. Init must run first because it
 * sets the management controller that every other method reads.
 */
using System.Collections;
using System.Collections.Generic;
using BELNEZA;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client.Model;
using static BELNEZA.Client.Consumables;
using BELNEZA.Keystone.UI;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class CharacterManagementSkillController : WindowController, IScrollViewDelegate
    {
        /// <summary>
        /// Holds display values already prepared for one talent cell, so SetCell only hands them to
        /// the cell.
        /// </summary>
        public class TalentCellConfig
        {
            public Sprite Icon;
            public string Level;
            public string Name;
            public string Description;
        }

        public TMPro.TextMeshProUGUI PotionDescription;
        public TMPro.TextMeshProUGUI InventoryCount;
        public ButtonBaseController UsePotionButton;
        public TMPro.TextMeshProUGUI LevelText;
        public ProgressBarWidgetController LevelBar;
        public Image PotionIcon;
        public ScrollView TalentsScrollView;

        private CharacterManagementController _managementController;
        /// <summary>
        /// The last potion chosen in the popup. It survives Refresh, so the potion panel and use
        /// button are re-applied from it each time.
        /// </summary>
        private InventoryItem _selectedPotion;
        /// <summary>
        /// Rebuilt on every Refresh. Entry i backs scroll view cell i.
        /// </summary>
        private List<TalentCellConfig> _talents = new List<TalentCellConfig>();

        public void Init(CharacterManagementController managementController)
        {
            _managementController = managementController;
            TalentsScrollView.Delegate = this;
            Refresh();
        }

        public override void Refresh()
        {
            var character = _managementController.SelectedCharacter;

            _talents.Clear();

            foreach (var ability in character.GetUnlockedTalentAbilities())
            {
                var config = new TalentCellConfig();

                var data = ability.GetAbilityData();

                // Icon prefabs are looked up by ability data ID. When none loads, a fixed
                // placeholder prefab is used instead, and the sprite of that prefab's Image
                // becomes the cell icon.
                GameObject abilityIcon = AssetManager.Instance.LoadAsset("AbilityIcons_Bundle/" + data.ID + ".prefab") as GameObject;
                if (abilityIcon == null)
                {
                    abilityIcon = AssetManager.Instance.LoadAsset("AbilityIcons_Bundle/placeholder_ability_1.prefab") as GameObject;
                }

                Sprite icon = abilityIcon.GetComponent<Image>().sprite;

                config.Icon = icon;
                config.Level = ability.Level.ToString();
                config.Name = data.GetLocalizedName();
                config.Description = LocalizationManager.Instance.Localize(data.Description);

                _talents.Add(config);
            }

            LevelText.text = character.TalentLevel.ToString();
            // The bar shows how far the current talent XP is within the current talent level, as
            // computed by the talent experience table.
            LevelBar.Set(GamedataManager.Instance.Gamedata.CharacterTalentExperience
                .CompletedLevelPercentage((int)character.TalentLevel, (int)character.TalentXp), string.Empty);

            // With a potion already chosen, its display is re-run so the count and button state
            // are set again. Otherwise the use button stays disabled.
            if (_selectedPotion != null)
            {
                OnPotionSelected(_selectedPotion);
            }
            else
            {
                UsePotionButton.SetState(ButtonState.DISABLED);
            }

            TalentsScrollView.SetDirty();
        }

        public void OpenPotionSelect()
        {
            var potions = _managementController.UserInventory.GetItemsOfType(Types.TalentXPPotion);

            var popupWindow = WindowsManager.Instance.OpenWindow("UI/8.0_Character/8.4_SelectPotion", UILayer.POPUP);
            var potionSelect = popupWindow.GetComponent<SelectItemController>();
            potionSelect.Init(potions, "UI/8.0_Character/PotionSelectCell", OnPotionSelected);
        }

        public void UsePotion()
        {
            if (_selectedPotion != null && _selectedPotion.Quantity > 0)
            {
                // A Character built from the selected one before the request. The callback
                // compares its talent level with the selected character's level afterwards.
                var oldCharacter = new Character(_managementController.SelectedCharacter);

                InventoryManager.Instance.UsePotion(_selectedPotion.ID, _managementController.SelectedCharacter.ID, (err) =>
                {
                    // When the level rose, the bar first fills once per gained level (for example,
                    // going from 3 to 5 fills it twice) and only then grows to the new level's
                    // percentage. Otherwise it grows directly to the new percentage.
                    if (_managementController.SelectedCharacter.TalentLevel > oldCharacter.TalentLevel)
                    {
                        StartCoroutine(LevelUpRoutine((int)oldCharacter.TalentLevel, (int)_managementController.SelectedCharacter.TalentLevel, () =>
                        {
                            var percent = GamedataManager.Instance.Gamedata.CharacterTalentExperience
                                .CompletedLevelPercentage((int)_managementController.SelectedCharacter
                                    .TalentLevel, (int)_managementController.SelectedCharacter.TalentXp);

                            // Refresh runs only after the grow animation completes, so the rebuilt
                            // text and bar match the final state rather than jumping ahead of the
                            // animation.
                            LevelBar.Grow(percent , () =>
                            {
                                Refresh();
                            });
                        }));
                    }
                    else
                    {
                        var percent = GamedataManager.Instance.Gamedata.CharacterTalentExperience
                            .CompletedLevelPercentage((int)_managementController.SelectedCharacter
                                .TalentLevel, (int)_managementController.SelectedCharacter.TalentXp);

                        LevelBar.Grow(percent, () =>
                        {
                            Refresh();
                        });
                    }
                });
            }
        }

        private void OnPotionSelected(InventoryItem potion)
        {
            PotionDescription.text = potion.GetConsumable().GetLocalizedName();
            InventoryCount.text = "x" + potion.Quantity;
            PotionIcon.sprite = UIManager.LoadSprite("UI/CommonIcons/Potions/icon_" + potion.ID);
            // A chosen potion with zero quantity disables the use button. UsePotion also refuses
            // quantities of zero or less.
            if (potion.Quantity > 0)
            {
                UsePotionButton.SetState(ButtonState.IDLE);
            }
            else
            {
                UsePotionButton.SetState(ButtonState.DISABLED);
            }

            _selectedPotion = potion;
        }

        /// <summary>
        /// Steps oldLevel toward newLevel one level at a time. Each pass grows the bar to full, and
        /// the grow callback increments the level, updates the text and resets the bar to zero. The
        /// inner loop yields every frame until that callback clears isGrowing, so passes never
        /// overlap. If oldLevel already equals or exceeds newLevel, onComplete runs at once.
        /// </summary>
        private IEnumerator LevelUpRoutine(int oldLevel, int newLevel, System.Action onComplete)
        {
            while (oldLevel < newLevel)
            {
                bool isGrowing = true;
                LevelBar.Grow(1, () =>
                {
                    isGrowing = false;
                    oldLevel++;
                    LevelText.text = oldLevel.ToString();
                    LevelBar.Set(0, string.Empty);
                });

                while (isGrowing)
                {
                    yield return null;
                }
            }

            if (onComplete != null)
            {
                onComplete();
            }
        }

        public int CellCount()
        {
            return _talents.Count;
        }

        public string GetCellPath(int index)
        {
            // Every talent cell uses the same prefab, whatever the index.
            return "UI/8.0_Character/SkillCell";
        }

        public void SetCell(int index, ScrollViewCell cell)
        {
            CharacterSkillCellController talentCell = cell.GetComponent<CharacterSkillCellController>();
            talentCell.Init(_talents[index]);
        }
    }
}
