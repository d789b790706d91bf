/*
 * Ability tray for the loadout screen, built on EquipLoadoutTrayController and reading the
 * character from LoadoutController.SelectedCharacter. It decides which ability cards can be
 * equipped and lists the non-hidden abilities the game data defines for the character. Equipped
 * abilities are laid out with innate ones in InnateContainer and the rest in level-gated slots.
 * UpdateCharacter writes the tray's order back into the character's Selected list.
 */
namespace UI
{
    using System.Collections.Generic;
    using BELNEZA.Client;
    using BELNEZA.Client.Gamedata;
    using BELNEZA.Client.Model;
    using UnityEngine;
    using UnityEngine.EventSystems;

    public class AbilityLoadoutController : EquipLoadoutTrayController
    {
        public Transform InnateContainer;

        private void OnEnable()
        {
            if (InnateContainer != null)
            {
                this.InnateContainer.gameObject.SetActive(true);
            }
        }

        private void OnDisable()
        {
            if (InnateContainer != null)
            {
                this.InnateContainer.gameObject.SetActive(false);
            }
        }

        public override bool IsAbilityEquippable(ICard card)
        {
            // Equippable means the character owns the card: its id appears among the character's
            // Abilities.
            for (int i = 0; i < LoadoutController.SelectedCharacter.Abilities.Count; i++)
            {
                if (LoadoutController.SelectedCharacter.Abilities[i].Id == card.Id())
                {
                    return true;
                }
            }

            return false;
        }

        public override bool IsAbilityEquipped(ICard card)
        {
            return LoadoutController.SelectedCharacter.Selected.Contains(card.Id());
        }

        public override List<ICard> GetICardListForCharacter()
        {
            List<AbilityData> abilityDataList = GamedataManager.Instance.Gamedata.Abilities.GetCharacterAbilities(LoadoutController.SelectedCharacter.GetCharacterData());
            List<ICard> iCardsList = new List<ICard>();

            for (int i = 0; i < abilityDataList.Count; i++)
            {
                // Owned abilities are used as they are, and unowned ones are built with
                // Ability.ValueOf so every defined ability appears; hidden cards are left out.
                ICard iCard = LoadoutController.SelectedCharacter.GetAbilityFromId(abilityDataList[i].ID);

                AbilityData ability = abilityDataList[i];
                if (ability == null)
                {
                    continue;
                }

                if (iCard == null)
                {
                    iCard = Ability.ValueOf(ability, 1);
                }

                if (!iCard.IsHidden())
                {
                    iCardsList.Add(iCard);
                }
            }

            return iCardsList;
        }

        public override void GenerateTrayCards()
        {
            ClearTray();

            var abilities = LoadoutController.SelectedCharacter.GetAbilitiesFromIds(LoadoutController.SelectedCharacter.Selected);
            var innateAbilities = new List<Ability>();

            // INNATE abilities go to InnateContainer; every other ability is collected into
            // innateAbilities, in Selected order, for the slots below.
            for (int i = 0; i < abilities.Count; i++)
            {
                if (abilities[i].GetAbilityData().ActivationType == GameplayCommon.ActivationTypes.INNATE)
                {
                    GameObject obj = AddCardToTray(abilities[i], true);
                    obj.transform.SetParent(InnateContainer);
                }
                else
                {
                    innateAbilities.Add(abilities[i]);
                }
            }

            List<FeatureData> data = GamedataManager.Instance.Gamedata.FeatureUnlock.GetAbilitySlotUnlockData();

            // Slot i is filled only when the character's level reaches that slot's unlock level
            // and a collected ability exists for it. With unlock levels 1, 5 and 10, a level 6
            // character and four collected abilities, slots 0 and 1 get the first two. Each new
            // card moves to first sibling, so later slots appear earlier in the tray.
            for (int i = 0; i < data.Count; i++)
            {
                if (LoadoutController.SelectedCharacter.Level >= data[i].Level)
                {
                    if (i < innateAbilities.Count)
                    {
                        GameObject obj = AddCardToTray(innateAbilities[i], false);
                        obj.transform.SetAsFirstSibling();
                    }
                }
            }
        }

        public override void UpdateCharacter(bool upgrade = true)
        {
            // Rebuilds Selected from the tray. The first child of InnateContainer goes first, so
            // that child must be a tray slot.
            LoadoutController.SelectedCharacter.Selected.Clear();

            GameObject innateCardContainer = InnateContainer.GetChild(0).gameObject;
            LoadoutController.SelectedCharacter.Selected.Add(_traySlots[innateCardContainer].Ability.Id());

            // Children are read last to first, undoing the SetAsFirstSibling order from
            // GenerateTrayCards so slots come back in slot order. Children that are not tray
            // slots, and slots without a card, are skipped.
            for (int i = CardTrayContainer.childCount - 1; i >= 0; i--)
            {
                GameObject cardContainer = CardTrayContainer.GetChild(i).gameObject;

                if (!_traySlots.ContainsKey(cardContainer))
                {
                    continue;
                }

                ICard card = _traySlots[cardContainer].Controller?.GetCardData();

                if (card != null)
                {
                    LoadoutController.SelectedCharacter.Selected.Add(card.Id());
                }
            }

            LoadoutController.UpdateCharacter(upgrade);
        }
    }
}
