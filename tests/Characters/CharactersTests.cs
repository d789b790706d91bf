/*
 * Drives the hero roster, the loadout book, card level-ups, gem socketing and crafting, evolution,
 * talent potions and item selling through the client's own screens and managers, and checks both
 * what the client shows and what the in-process game server holds. The constructor prepares the
 * game modes, prefabs and managers, logs in until a hero is selected, waits for the store, starts
 * recording every request path, and switches to MainMode before any test body runs. Tests change
 * the account through OnServer, which edits server state under its lock and then refetches roster
 * and inventory so the client sees the change. Screens are opened through a fresh hub controller
 * and located by polling with Find, because they appear only after frames are pumped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client.Model;
using BELNEZA.Keystone.UI;
using Newtonsoft.Json.Linq;
using UI;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Tests.Characters
{
    /// <summary>The heroes, the loadout book, gem crafting and the inventory through their screens and managers, against the
    /// server stand-in run in-process, with the managers Core and Setup put in place and the hub running.</summary>
    public class CharactersTests : LoggedIn
    {
        /// <summary>
        /// Paths of every request sent once the constructor's middleware hook is in place; tests
        /// look for a path in it, or clear it to see only what one action sends.
        /// </summary>
        readonly List<string> requests = new();

        public CharactersTests() : base("characters")
        {
            Setup.FTEEnabled = false;
            Setup.fromMenu = true;
            GameplayUtility.Initialize();
            // Each mode object is registered under "GameMode/" plus its class name and carries
            // that class as a component, so a switch to either mode finds a ready object.
            foreach (var mode in new[] { typeof(CharacterManagementMode), typeof(BookMode) })
                Resources.Register("GameMode/" + mode.Name, new GameObject(mode.Name, mode));
            Resources.Register("GameMode/MainMode", new GameObject("MainMode", typeof(Tests.Store.HubModeStandIn)));
            // The screens' prefabs (gem crafting, inventory, the book's scene and loadout trays), as the host registers them.
            Program.RegisterScreens();
            // The colour tables the hero info reads.
            Prefab<UIColors>("UI/0.0_Global/UIColors", colors =>
            {
                colors.RarityColors = new[] { Color.white };
                colors.HealthColors = new List<UIColors.HealthColor> { new UIColors.HealthColor { StartValue = 0f, Color = Color.green } };
            });
            Prefab<AbilityCardPopupController>("UI/7.0_Abilities/7.3.1_CardView");

            // All managers live on the client object; they must exist before LogIn, because the
            // data download reaches CharacterManager and InventoryManager.
            ClientObject(typeof(GamedataManager), typeof(AudioManager), typeof(AnalyticsManager), typeof(InventoryManager), typeof(CharacterManager),
                typeof(ProductsManager), typeof(FXUIManager), typeof(FizzManager), typeof(BELNEZA.Telemetry.TelemetryManager), typeof(GameModeManager));
            // ClientManager's OnClientDataDownloaded makes CharacterManager fetch the roster.
            LogIn(() => CharacterManager.Instance.SelectedCharacter != null);
            // The store is loaded up front and the test fails here if its callback never runs, so
            // no test starts with products missing.
            bool store = false;
            ProductsManager.Instance.GetProductsAndPrismShop((err, shop) => store = true);
            Assert.True(Pump(() => store), "the store did not load");
            // Hooked only after login and the store load, so those requests stay out of the
            // record.
            client.Client.Middleware.BeforeRequest(req => requests.Add(req.Path));
            // The test waits until the mode switch has finished and its object exists, so the
            // hub's open calls start from MainMode.
            GameModeManager.Instance.SetMode(GameModeManager.GameModeType.MainMode, new MainMode.Config());
            Assert.True(Pump(() => GameModeManager.Instance.CurrentModeType == GameModeManager.GameModeType.MainMode && GameModeManager.Instance.GameModeObject != null));
        }

        /// <summary>
        /// Builds a template object named after the path's last segment, lets setUp fill the new
        /// component, and registers it under "ui_bundle/" plus the path; for
        /// "UI/0.0_Global/UIColors" the object is named "UIColors" and stored as
        /// "ui_bundle/UI/0.0_Global/UIColors".
        /// </summary>
        static void Prefab<T>(string path, Action<T> setUp = null) where T : Component
        {
            // Built inactive, so that the template's own Awake does not run (a window would register with the manager).
            var prefab = GameObject.CreatePlaceholder(path.Substring(path.LastIndexOf('/') + 1));
            prefab.SetActive(false);
            T controller = prefab.AddComponent<T>();
            // setUp runs while the object is still inactive, so its fields are filled before the
            // object is ever enabled.
            setUp?.Invoke(controller);
            Resources.Register("ui_bundle/" + path, prefab);
            prefab.SetActive(true);
        }

        /// <summary>
        /// First throws when the account has no hero with that gamedata_id, so a wrong id fails the
        /// test at once.
        /// </summary>
        JObject ServerHero(string id) => Account.Characters.OfType<JObject>().First(h => (string)h["gamedata_id"] == id);

        /// <summary>Changes what the server holds, then fetches the roster, the stats and the inventory as the client does.</summary>
        void OnServer(Action<GameServer.Player> change)
        {
            // The change runs under the server's state lock, so a request being handled never sees
            // it half applied.
            lock (server.State) change(Account);
            bool characters = false, inventory = false;
            CharacterManager.Instance.GetCharacters((err, list) => { Assert.Null(err); characters = true; });
            InventoryManager.Instance.GetInventory((err, inv) => { Assert.Null(err); inventory = true; });
            // Returns only after both fetches have called back; an error from either fails the
            // Assert inside its callback.
            Assert.True(Pump(() => characters && inventory));
        }

        static T Find<T>(Func<T, bool> match = null) where T : UnityEngine.Object
        {
            T found = null;
            // Polls the scene each pumped frame until an object matches; a null match accepts the
            // first object of that type, and on timeout the message names the type.
            Assert.True(Pump(() => (found = UnityEngine.Object.FindObjectsOfType<T>().FirstOrDefault(match ?? (_ => true))) != null), typeof(T).Name + " not shown");
            return found;
        }

        /// <summary>
        /// A fresh hub controller on a new object each call; the tests only use it to open a
        /// screen.
        /// </summary>
        HubContainerController Hub() => new GameObject("HUBContainer").AddComponent<HubContainerController>();

        CharacterManagementController OpenHeroes()
        {
            Hub().OpenHeroes();
            // The screen counts as open only once it has a selected hero, which it gets after
            // reading the roster.
            return Find<CharacterManagementController>(h => h.SelectedCharacter != null);
        }

        [Fact]
        public void TheHeroScreenOpensFromTheHubWithTheUsersHeroes()
        {
            CharacterManagementController heroes = OpenHeroes();

            var owned = Account.Characters.OfType<JObject>().Select(h => (string)h["gamedata_id"]).ToList();
            // Same ids in the same order, so the client's roster keeps the server's list order.
            Assert.Equal(owned, CharacterManager.Instance.Characters.Select(c => c.ID));
            // The account has four unlocked heroes, and the screen shows exactly one select cell
            // for each.
            Assert.Equal(4, owned.Count(id => (bool)ServerHero(id)["unlocked"]));
            Assert.Equal(4, UnityEngine.Object.FindObjectsOfType<CharacterManagementSelectCharacterController>().Length);
            Assert.Same(CharacterManager.Instance.SelectedCharacter, heroes.SelectedCharacter);
            Assert.Equal((string)ServerHero(heroes.SelectedCharacter.ID)["sel_skin"], heroes.SelectedCharacter.SelectedSkin);
        }

        [Fact]
        public void SelectingAnAbilityIntoALoadoutSlotChangesTheLoadoutAsTheServerReturnsIt()
        {
            // One copy of lion_roar is granted and fetched, so the lion owns a card it has not put
            // in its loadout.
            OnServer(p => p.Cards["lion_roar"] = 1);
            CharacterManager.Instance.SelectCharacterById("lion");
            Hub().OpenAbilities();
            EquipLoadoutController book = Find<EquipLoadoutController>(b => b.SelectedCharacter != null);
            // GameModeManager keeps the screen awake until a switch has finished.
            Assert.True(Pump(() => Screen.sleepTimeout == SleepTimeout.SystemSetting), "the book did not finish opening");
            Character lion = book.SelectedCharacter;
            Assert.Equal("lion", lion.ID);
            Assert.DoesNotContain("lion_roar", lion.Selected);

            // The card is dropped from the book onto the first open tray slot, then the book is accepted.
            var slot = UnityEngine.Object.FindObjectsOfType<AbilityButtonLoadoutController>().First(b => b.GetCardData().Id() == "lion_strike");
            book.OnCardReleased(new GameObject("dragged"), slot.transform.position, lion.GetAbilityFromId("lion_roar"));
            Assert.Contains("lion_roar", lion.Selected);
            // Accepting sends the loadout to the server and leaves the book, so both the request
            // and the return to MainMode are awaited.
            book.OnAccept();
            Assert.True(Pump(() => requests.Contains("/character/ability/select")));
            Assert.True(Pump(() => GameModeManager.Instance.CurrentModeType == GameModeManager.GameModeType.MainMode));

            // An empty change only refetches, so the client holds exactly what the server kept.
            OnServer(p => { });
            var loadout = ServerHero("lion")["sel_abilities"].Select(t => (string)t).ToList();
            // Expected loadout: the base ability, lion_roar in lion_strike's place, and
            // lion_guard; order is ignored on both sides.
            Assert.Equal(new[] { lion.GetCharacterData().BaseAbility, "lion_roar", "lion_guard" }.OrderBy(x => x), loadout.OrderBy(x => x));
            // Here the order counts: the client's Selected must match the server's sel_abilities
            // list.
            Assert.Equal(loadout, CharacterManager.Instance.GetCharacterByID("lion").Selected);
        }

        /// <summary>The card popup of the loadout book for one of the lion's abilities, as AbilityBase.OpenPopup opens it.</summary>
        CardPopupController CardPopup(Ability ability)
        {
            // Opened through WindowsManager on the popup layer from the prefab the constructor
            // registered, then set up in loadout mode with a callback that does nothing.
            var popup = WindowsManager.Instance.OpenWindow("UI/7.0_Abilities/7.3.1_CardView", UILayer.POPUP).GetComponent<CardPopupController>();
            popup.Init(ability, false, card => { }, AbilityBase.CardMode.LOADOUT);
            return popup;
        }

        [Fact]
        public void ALevelUpSpendsTheCopiesAndTheEssenceAndGivesTeamExperience()
        {
            // Account level 2 and three lion_strike copies give the card enough to reach level 2.
            OnServer(p => { p.Level = 2; p.Cards["lion_strike"] = 3; });
            Ability strike = CharacterManager.Instance.FindOwnedAbilityById("lion_strike");
            // Essence cost and required copies for level 2 are read from the card itself, so the
            // checks below follow the game data rather than fixed numbers.
            int soft = client.UserStat.SoftCurrency, cost = ((ICard)strike).UpgradeEssenceCost(2), copies = strike.GetRequiredDuplicatesForRarity(2);
            // Guards the setup: without a positive cost and enough essence the upgrade checks
            // below would prove nothing.
            Assert.True(cost > 0 && copies > 0 && soft >= cost);

            CardPopup(strike).OnClickUpgradeButton();

            Assert.True(Pump(() => strike.Level == 2), "the ability did not level up");
            // The copies are spent: if two are required, one of the three stays.
            Assert.Equal(3 - copies, strike.Accumulated);
            Assert.Equal(soft - cost, (int)client.UserStat.SoftCurrency);
            // The account XP after the level-up is expected to equal exactly the team experience
            // given for reaching level 2.
            Assert.Equal(((ICard)strike).UpgradeXpReceived(2), (int)client.UserStat.XP);
            // The client's essence and the server's Soft agree once the response has been applied.
            Assert.Equal(Account.Soft, (int)client.UserStat.SoftCurrency);
        }

        [Fact]
        public void ALevelUpWithoutEnoughEssenceIsRefusedOnTheClient()
        {
            // Enough copies but only 10 essence, so the card qualifies by copies while the essence
            // check refuses it.
            OnServer(p => { p.Level = 2; p.Cards["lion_strike"] = 3; p.Soft = 10; });
            Ability strike = CharacterManager.Instance.FindOwnedAbilityById("lion_strike");
            // IsUpgradable is true here, so the refusal must come from the essence check the click
            // makes.
            Assert.True(strike.IsUpgradable());
            // Cleared so that only requests sent by the click are seen.
            requests.Clear();

            CardPopup(strike).OnClickUpgradeButton();
            // A fixed number of frames, since a refusal leaves no state change to poll for.
            Player.RunFrames(10);

            Assert.True(WindowsManager.Instance.IsWindowOpen("UI/9.0_Store/9.5.3_Upsell"), "the upsell was not offered");
            Assert.DoesNotContain("/character/ability/level-up", requests);
            Assert.Equal(1, (int)strike.Level);
            // Read under the lock: the server still holds the card at level 1.
            lock (server.State) Assert.Equal(1, (int)ServerHero("lion")["abilities"].First(a => (string)a["id"] == "lion_strike")["level"]);
        }

        [Fact]
        public void AGemIsSocketedAndRemovedOnTheHeroScreen()
        {
            OnServer(p => p.Gems["gem_ruby_1"] = 1);
            GemData ruby = GamedataManager.Instance.Gamedata.Gems.FindByPK("gem_ruby_1");
            int soft = client.UserStat.SoftCurrency;
            CharacterManagementController heroes = OpenHeroes();
            Character hero = heroes.SelectedCharacter;
            heroes.OnTabBecameActive((int)CharacterManagementController.Tabs.Gems);

            // A slot whose Available object is shown is an open, empty socket.
            Find<CharacterGemSlotController>(slot => slot.Available.activeSelf).OnClickGemSlot();
            Find<CharacterGemSelectCellController>().OnEquip();
            Assert.True(Pump(() => hero.Gems.Contains("gem_ruby_1")), "the gem was not socketed");
            Assert.Equal(0, InventoryManager.Instance.GetQuantity("gem_ruby_1"));
            // Socketing costs the gem's SocketCost in essence, and the only ruby leaves the
            // inventory.
            Assert.Equal(soft - ruby.SocketCost, (int)client.UserStat.SoftCurrency);

            // A slot that shows a gem icon holds the ruby just socketed.
            Find<CharacterGemSlotController>(slot => slot.GemIcon.gameObject.activeSelf).OnClickGemSlot();
            Find<CharacterGemRemoveController>().RemoveGem();
            Assert.True(Pump(() => !hero.Gems.Contains("gem_ruby_1")), "the gem was not removed");
            Assert.Equal(1, InventoryManager.Instance.GetQuantity("gem_ruby_1"));
            // The removal costs RemoveCost on top of the earlier SocketCost, and the ruby goes
            // back to the inventory.
            Assert.Equal(soft - ruby.SocketCost - ruby.RemoveCost, (int)client.UserStat.SoftCurrency);
        }

        [Fact]
        public void AGemNeedsAFreeSlot()
        {
            // Two rubies, so with one unlocked slot one ruby is left after the refused extra try.
            OnServer(p => p.Gems["gem_ruby_1"] = 2);
            Character hero = CharacterManager.Instance.SelectedCharacter;
            int slots = (int)hero.GetEvolutionData().GemSlotsUnlocked;
            ResponseError error = null;
            // Runs slots + 1 times, so the last call asks for one socket more than the evolution
            // unlocks; error holds only that last call's result.
            for (int i = 0; i <= slots; i++)
            {
                bool called = false;
                CharacterManager.Instance.SocketGem(hero, "gem_ruby_1", err => { error = err; called = true; });
                Assert.True(Pump(() => called));
            }

            Assert.Equal(400, error.statusCode);
            Assert.Equal(slots, hero.Gems.Count);
            // Each successful socket takes one ruby: with one slot, 2 - 1 = 1 is left.
            Assert.Equal(2 - slots, InventoryManager.Instance.GetQuantity("gem_ruby_1"));
        }

        [Fact]
        public void ATalentPotionUsedOnTheHeroScreenGivesTheHeroItsNewTalent()
        {
            OnServer(p => p.Potions["talent_xp_potion"] = 1);
            CharacterManagementController heroes = OpenHeroes();
            Character hero = heroes.SelectedCharacter;
            // Level and XP as one string such as "1/0", so either one changing counts as a change.
            string before = (int)hero.TalentLevel + "/" + (int)hero.TalentXp;
            heroes.OnTabBecameActive((int)CharacterManagementController.Tabs.Skills);
            // Before the potion the skills tab lists no talent.
            Assert.Equal(0, heroes.SkillsTab.CellCount());

            heroes.SkillsTab.OpenPotionSelect();
            Find<SelectItemCellController>().OnSelect();
            heroes.SkillsTab.UsePotion();

            // Polled under the lock, since the server marks the potion used while the test thread
            // reads the account.
            Assert.True(Pump(() => { lock (server.State) return Account.Potions["talent_xp_potion"] == 0; }), "the potion was not used");
            string talent;
            lock (server.State) talent = ServerHero(hero.ID)["talent_level"] + "/" + ServerHero(hero.ID)["talent_xp"];
            Assert.NotEqual(before, talent);
            // The client's hero must reach the exact level and XP the server stored, not merely
            // differ from before.
            Assert.True(Pump(() => (int)hero.TalentLevel + "/" + (int)hero.TalentXp == talent), "the hero keeps its talent " + before);
            Assert.True(Pump(() => heroes.SkillsTab.CellCount() > 0), "the new talent level lists no talent");
        }

        [Fact]
        public void TheHeroScreenShowsAMightThatGrowsWithTheHerosLevel()
        {
            // The abilities' prefabs with their properties, as the host registers them: a card's might comes from them.
            Program.RegisterBattle();
            CharacterManagementController heroes = OpenHeroes();
            string id = heroes.SelectedCharacter.ID;
            int might = int.Parse(heroes.CharacterInfo.CharacterMight.text);
            Assert.True(might > 0, "might " + might);

            // The player's heroes go up with the account's level.
            lock (server.State) Account.Level = 5;
            Assert.Null(Await<ResponseError>(done => client.UserService.GetUserStat(done)));
            OnServer(p => { });
            // Selecting the hero again makes the info panel recompute might from the refreshed
            // hero.
            heroes.SelectCharacter(CharacterManager.Instance.GetCharacterByID(id));

            Assert.True(int.Parse(heroes.CharacterInfo.CharacterMight.text) > might, "might " + might + " -> " + heroes.CharacterInfo.CharacterMight.text);
        }

        [Fact]
        public void EvolvingAHeroTakesItsItemsAndGivesItsSkinAndSlots()
        {
            // Level 5 and five pearls meet the next evolution's requirements, assuming the data
            // asks for five pearls.
            OnServer(p => { p.Level = 5; p.Recipes["evo_pearl"] = 5; });
            CharacterManagementController heroes = OpenHeroes();
            Character hero = heroes.SelectedCharacter;
            EvolutionData next = hero.GetEvolutionData().GetNextEvoData();
            int soft = client.UserStat.SoftCurrency;

            heroes.OnClickEvolve();

            Assert.True(Pump(() => hero.Evolution == next.ID), "the hero did not evolve");
            Assert.Contains(next.Skin, hero.AvailableSkins);
            // All five pearls are consumed.
            Assert.Equal(0, InventoryManager.Instance.GetQuantity("evo_pearl"));
            // The essence cost is the required item keyed "sc" in the next evolution's data.
            Assert.Equal(soft - next.CharacterRequiredItems.First(i => i.Key == "sc").GetValue(), (int)client.UserStat.SoftCurrency);
            Assert.Equal((int)next.GemSlotsUnlocked, (int)hero.GetEvolutionData().GemSlotsUnlocked);
        }

        [Fact]
        public void CraftingAGemTakesItsRecipeAndItsCost()
        {
            OnServer(p => { p.Level = 2; p.Gems["gem_ruby_1"] = 2; });
            GemData ruby2 = GamedataManager.Instance.Gamedata.Gems.FindByPK("gem_ruby_2");
            int soft = client.UserStat.SoftCurrency;
            Hub().OpenGemCrafting();
            GemCraftController craft = Find<GemCraftController>();

            // Two frames let the screen settle on its first selection before it is read.
            Player.RunFrames(2);
            // It opens on the highest tier the player's level allows; the player then taps the tier-2 cell.
            GemData shown = GamedataManager.Instance.Gamedata.Gems.Items.Last(g => g.Type == ruby2.Type && g.RequiredLevel <= client.UserStat.Level);
            Assert.Equal(shown.GetLocalizedName(), craft.SelectedGemName.text);
            Find<GemCraftCellController>(c => c.GemNameText.text == ruby2.GetLocalizedName()).OnClick();
            craft.OnCraftGem();

            Assert.True(Pump(() => InventoryManager.Instance.GetQuantity("gem_ruby_2") == 1), "the gem was not crafted");
            Assert.Equal(0, InventoryManager.Instance.GetQuantity("gem_ruby_1"));
            // Crafting costs the tier-2 gem's Upcost, and both tier-1 rubies are used as its
            // recipe.
            Assert.Equal(soft - ruby2.Upcost, (int)client.UserStat.SoftCurrency);
            lock (server.State) Assert.Equal(1, Account.Gems["gem_ruby_2"]);
        }

        [Fact]
        public void SellingAnItemPaysItsPrice()
        {
            OnServer(p => p.Recipes["evo_pearl"] = 3);
            // Reads the sell price per pearl before anything changes.
            int price = GamedataManager.Instance.Gamedata.Items.FindByPK("evo_pearl").GetSellValue(), soft = client.UserStat.SoftCurrency;
            new GameObject("WorldHUDBottomBar").AddComponent<WorldHUDBottomBarController>().OpenInventory();
            InventoryWidgetController pearls = Find<InventoryWidgetController>(w => w.Name.text == "evo_pearl");

            pearls.OnClick();
            InventorySellPopupController sell = Find<InventorySellPopupController>();
            // One increase takes the amount from one pearl to two, so the shown total is 2 ×
            // price.
            sell.OnIncrease();
            Assert.Equal("x " + 2 * price, sell.Amount.text);
            sell.OnClick();

            Assert.True(Pump(() => client.UserStat.SoftCurrency == soft + 2 * price), "the sale was not paid");
            Assert.Equal(1, InventoryManager.Instance.GetQuantity("evo_pearl"));
            // The refetch inside OnServer lets the assertion read the account's gem and potion
            // lists after the sale.
            OnServer(p => Assert.False(p.Gems.ContainsKey("evo_pearl") || p.Potions.ContainsKey("evo_pearl"), "the sale wrote into other lists"));
            // The inventory list must refresh itself to show the one pearl left.
            Assert.True(Pump(() => UnityEngine.Object.FindObjectsOfType<InventoryWidgetController>().Any(w => w.Name.text == "evo_pearl" && w.Amount.text == "x1")),
                "the list does not show what is left");
        }
    }
}
