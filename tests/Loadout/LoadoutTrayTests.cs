/*
 * Drives the hero loadout screen. Cards and companions are seeded into Server.State or bought, the
 * lion's loadout is opened from the hub, and drops onto tray slots are simulated through
 * OnCardReleased. The tray's slot map is private, so each test reads _traySlots by reflection
 * after pumping frames for it to fill. It then checks the hero's selected cards or companions, and
 * in one case the hero stored on the server.
 */
using System.Collections.Generic;
using System.Linq;
using BELNEZA.Client;
using BELNEZA.Client.Model;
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
            // Waiting for the roster means CharacterManager has heroes before the overload below
            // selects the lion by id.
            CharacterManager.Instance.GetCharacters((err, heroes) => fetched = true);
            Assert.True(Pump(() => fetched), "the roster did not come");
            return OpenLoadout();
        }

        EquipLoadoutController OpenLoadout()
        {
            CharacterManager.Instance.SelectCharacterById("lion");
            Find<HubContainerController>().OpenAbilities();
            EquipLoadoutController loadout = null;
            // The screen counts as open only once it has a selected hero and no window fade is
            // running.
            Assert.True(Pump(() => (loadout = Find<EquipLoadoutController>()) != null && loadout.SelectedCharacter != null && !BELNEZA.Keystone.UI.WindowsManager.Instance.Fading()), "the loadout did not open");
            return loadout;
        }

        [Fact]
        public void ACardDroppedOnTheSecondSlotReplacesThatSlotsCard()
        {
            EquipLoadoutController loadout = OpenLoadout("lion_roar");
            // A condition that never holds makes Pump spend its whole budget of 30, so the tray
            // can lay out its slots.
            Pump(() => false, 30);
            var slots = (Dictionary<GameObject, EquipLoadoutController.SlotConfig>)typeof(EquipLoadoutTrayController)
                .GetField("_traySlots", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(loadout._abilityTray);
            // Innate slots are left out, and the lion's swappable tray must hold exactly two cards
            // here.
            var trayCards = slots.Where(s => !s.Value.IsInnate).ToList();
            Assert.Equal(2, trayCards.Count);
            var roar = Object.FindObjectsOfType<AbilityCardDraggableController>().First(c => c.gameObject.activeInHierarchy && c.GetCardData().Id() == "lion_roar");

            // Dropping at the second slot's world position targets that slot, so its card should
            // be the one replaced.
            loadout.OnCardReleased(roar.gameObject, trayCards[1].Key.transform.position, roar.GetCardData());

            Assert.Contains("lion_roar", loadout.SelectedCharacter.Selected);
            Assert.Contains(trayCards[0].Value.Ability.Id(), loadout.SelectedCharacter.Selected);
            Assert.DoesNotContain(trayCards[1].Value.Ability.Id(), loadout.SelectedCharacter.Selected);
        }

        [Fact]
        public void TheFreeSummonsCompanionStandsOnTheHerosLoadout()
        {
            bool listed = false, bought = false;
            ProductsManager.Instance.GetProductsList(list => listed = true);
            Assert.True(Pump(() => listed), "the products did not come");
            Product pack = ProductsManager.Instance.GetProductById(GamedataManager.Instance.Gamedata.Constants.FindByPK("fte_gacha_pack").Value);
            // Counts as bought only when the purchase has no error and its drops include
            // comp_toto.
            ProductsManager.Instance.BuyProduct(pack, (err, drops) => bought = err == null && drops.Drops.Any(d => d.GetID() == "comp_toto"));
            Assert.True(Pump(() => bought), "the free summon gave no companion");

            EquipLoadoutController loadout = OpenLoadout();
            loadout.SetEquipCompanionMode();
            Pump(() => false, 30);

            var slots = (Dictionary<GameObject, EquipLoadoutController.SlotConfig>)typeof(EquipLoadoutTrayController)
                .GetField("_traySlots", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(loadout._companionTray);
            Assert.Equal(new[] { "comp_toto" }, slots.Values.Select(s => s.Ability.Id()));
            // Checks the server's stored copy too: the lion's JSON entry must list comp_toto alone
            // in sel_companions.
            lock (Server.State) Assert.Equal(new[] { "comp_toto" }, Server.State.Player.Characters.OfType<Newtonsoft.Json.Linq.JObject>()
                .Single(h => (string)h["gamedata_id"] == "lion")["sel_companions"].Select(t => (string)t));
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

            // A drop at 5000,5000 lands on no slot, which takes the companion off the hero.
            loadout.OnCardReleased(toto.Key, new Vector3(5000f, 5000f, 0f), toto.Value.Ability);
            Assert.Empty(loadout.SelectedCharacter.SelectedCompanions);
            // The slot map keeps its one entry after the removal, and its key is now the empty
            // frame to drop onto.
            var frame = slots.Single().Key;
            Pump(() => false, 2);
            // The card is looked up after two frames, among active ones only.
            var card = Object.FindObjectsOfType<AbilityCardDraggableController>().First(c => c.gameObject.activeInHierarchy && c.GetCardData().Id() == "comp_toto");
            // A team level-up (its popup broadcasts this) refreshes the tray's cards, the freed slot's empty frame among them.
            BELNEZA.Events.GameEventsManager.Instance.BroadcastMessage("ON_PLAYER_LEVEL_UP");
            loadout.OnCardReleased(card.gameObject, frame.transform.position, card.GetCardData());

            Assert.Equal(new[] { "comp_toto" }, loadout.SelectedCharacter.SelectedCompanions);
        }
    }
}
