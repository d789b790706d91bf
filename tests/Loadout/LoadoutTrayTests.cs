using System.Collections.Generic;
using System.Linq;
using BELNEZA.Client;
using Tests.Screens;
using UI;
using UnityEngine;
using Xunit;

namespace Tests.Loadout
{
    public class LoadoutTrayTests : HostStart
    {
        /// <summary>The player takes in the card, then opens the lion's loadout from the hub.</summary>
        EquipLoadoutController OpenLoadout(string card)
        {
            bool fetched = false;
            lock (Server.State) Server.State.Player.Cards[card] = 1;
            CharacterManager.Instance.GetCharacters((err, heroes) => fetched = true);
            Assert.True(Pump(() => fetched), "the roster did not come");
            CharacterManager.Instance.SelectCharacterById("lion");
            Find<HubContainerController>().OpenAbilities();
            EquipLoadoutController loadout = null;
            Assert.True(Pump(() => (loadout = Find<EquipLoadoutController>()) != null && loadout.SelectedCharacter != null && !BELNEZA.Keystone.UI.WindowsManager.Instance.Fading()), "the loadout did not open");
            return loadout;
        }

        [Fact]
        public void ACardDroppedOnTheSecondSlotReplacesThatSlotsCard()
        {
            EquipLoadoutController loadout = OpenLoadout("lion_roar");
            Pump(() => false, 30);
            var slots = (Dictionary<GameObject, EquipLoadoutController.SlotConfig>)typeof(EquipLoadoutTrayController)
                .GetField("_traySlots", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(loadout._abilityTray);
            var trayCards = slots.Where(s => !s.Value.IsInnate).ToList();
            Assert.Equal(2, trayCards.Count);
            var roar = Object.FindObjectsOfType<AbilityCardDraggableController>().First(c => c.gameObject.activeInHierarchy && c.GetCardData().Id() == "lion_roar");

            loadout.OnCardReleased(roar.gameObject, trayCards[1].Key.transform.position, roar.GetCardData());

            Assert.Contains("lion_roar", loadout.SelectedCharacter.Selected);
            Assert.Contains(trayCards[0].Value.Ability.Id(), loadout.SelectedCharacter.Selected);
            Assert.DoesNotContain(trayCards[1].Value.Ability.Id(), loadout.SelectedCharacter.Selected);
        }

        [Fact]
        public void ACompanionTakenOffItsSlotCanBeEquippedOnTheFreedSlot()
        {
            EquipLoadoutController loadout = OpenLoadout("comp_toto");
            loadout.SetEquipCompanionMode();
            Pump(() => false, 30);
            var slots = (Dictionary<GameObject, EquipLoadoutController.SlotConfig>)typeof(EquipLoadoutTrayController)
                .GetField("_traySlots", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(loadout._companionTray);
            var toto = slots.Single();
            Assert.Equal("comp_toto", toto.Value.Ability.Id());

            loadout.OnCardReleased(toto.Key, new Vector3(5000f, 5000f, 0f), toto.Value.Ability);
            Assert.Empty(loadout.SelectedCharacter.SelectedCompanions);
            var frame = slots.Single().Key;
            Pump(() => false, 2);
            var card = Object.FindObjectsOfType<AbilityCardDraggableController>().First(c => c.gameObject.activeInHierarchy && c.GetCardData().Id() == "comp_toto");
            loadout.OnCardReleased(card.gameObject, frame.transform.position, card.GetCardData());

            Assert.Equal(new[] { "comp_toto" }, loadout.SelectedCharacter.SelectedCompanions);
        }
    }
}
