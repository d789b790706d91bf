// Stand-in for the game's server: the heroes, their abilities, loadouts, evolutions, skins and gem sockets, the companions
// (001_UI CharacterService) and the inventory's own routes (UserInventoryService: list, sell, gem crafting, potions).
// Heroes are kept in Player.Characters and companions in Player.Companions in the client's Model.Character/Companion
// shapes; card copies granted elsewhere (Player.Cards) are taken into them here. Costs, copies, levels, recipes, prices
// and potion effects come from gamedata.json (characters, abilities, companions, evolution, stats, gems, items,
// featureunlock, the ability/companion level, cost and upgrade-xp tables, playerexperience, charactertalentexperience).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public class CharacterRoutes : IRouteModule
    {
        static readonly string[] HeroClasses = { "OPHELIA", "SCARECROW", "TINMAN", "LION", "JACK" };
        static readonly string[] Rarities = { "com", "unc", "rar", "epi", "leg" };
        const string BadRequest = "ID_ERROR_PROCESSING_REQUEST", Short = "ID_ERROR_NOT_ENOUGH_CURRENCY";

        public void Register(Routes r)
        {
            r.Route("GET", "/user/characters", c => c.Ok(new JObject { ["characters"] = Heroes(c).DeepClone(), ["companions"] = c.Player.Companions.DeepClone() }));
            r.Route("GET", "/user/companions", c => { Heroes(c); return c.Ok(Companions(c)); });
            r.Route("POST", "/character/ability/select", SelectAbilities);
            r.Route("POST", "/character/companions/select", SelectCompanions);
            r.Route("POST", "/character/ability/level-up", c => LevelUpAbility(c, c.Bool("max")));
            r.Route("POST", "/companion/level-up", c => LevelUpCompanion(c, c.Bool("max")));
            r.Route("POST", "/companion/level-up-max", c => LevelUpCompanion(c, true));
            r.Route("POST", "/character/ability/evolve", EvolveAbility);
            r.Route("POST", "/character/evolve", EvolveHero);
            r.Route("POST", "/character/skin/select", SelectSkin);
            r.Route("POST", "/character/gem/socket", c => Socket(c, true));
            r.Route("POST", "/character/gem/remove", c => Socket(c, false));
            r.Route("GET", "/inventory", c => c.Ok(c.Player.InventoryJson()));
            r.Route("POST", "/inventory/sell", Sell);
            r.Route("POST", "/inventory/gem/craft", Craft);
            r.Route("POST", "/inventory/potion/use", UsePotion);
        }

        // ---- the roster ----------------------------------------------------------------------------------------

        /// <summary>The player's heroes, made at the first call (every hero of the game data; the four base heroes
        /// unlocked), with the card copies granted since taken in: a hero card unlocks its hero, an ability or companion
        /// card adds a copy (the first copy also unlocks it, at level 1, and a new companion is selected where a hero has room),
        /// as the client's CharacterManager counts them; each at the account's level and experience.</summary>
        internal static JArray Heroes(Call c)
        {
            Player p = c.Player;
            foreach (JObject row in c.Data.Items("characters").Where(r => HeroClasses.Contains((string)r["cls"])))
                if (Hero(p, (string)row["id"]) == null)
                    p.Characters.Add(NewHero(c, row));
            foreach (var (key, qty) in p.Cards.ToList())
            {
                JObject row;
                if (c.Data.Find("companions", key) != null)
                {
                    if (Companion(p, key) is JObject owned)
                        owned["acc"] = (int)owned["acc"] + qty;
                    else
                    {
                        p.Companions.Add(new JObject { ["id"] = key, ["level"] = 1, ["acc"] = qty });
                        // A new companion joins every hero with a free companion slot (a team is a hero and two).
                        foreach (JArray sel in p.Characters.Select(h => h["sel_companions"]).OfType<JArray>().Where(sel => sel.Count < 2))
                            sel.Add(key);
                    }
                }
                else if ((row = c.Data.Find("abilities", key)) != null)
                {
                    JObject hero = Hero(p, ((string)row["cls"]).ToLowerInvariant());
                    if (hero == null)
                        continue;
                    if (Owned(hero, key) is JObject card)
                        card["acc"] = (int)card["acc"] + qty;
                    else
                        ((JArray)hero["abilities"]).Add(Card(key, qty, (string)hero["evo"]));
                }
                else if (Hero(p, key) is JObject hero)
                    hero["unlocked"] = true;
                else
                    continue;
                p.Cards.Remove(key);
            }
            // A hero the player owns is at the account's level (the client's Character.CopyCharacter).
            foreach (JObject hero in p.Characters.OfType<JObject>())
            {
                hero["level"] = p.Level;
                hero["xp"] = p.Xp;
            }
            return p.Characters;
        }

        static JObject NewHero(Call c, JObject row)
        {
            string evo = (string)row["eid"], skin = (string)c.Data.Find("evolution", evo)?["skin"];
            var abilities = new[] { (string)row["base_abil"] }.Concat(row["initial_abils"]?.Select(t => (string)t) ?? Enumerable.Empty<string>())
                .Where(id => c.Data.Find("abilities", id) != null).Distinct().ToList();
            var selected = abilities.Where(id => Innate(c, id)).Concat(abilities.Where(id => !Innate(c, id)).Take(Slots(c)));
            return new JObject
            {
                ["gamedata_id"] = row["id"], ["_id"] = c.Player.Id, ["level"] = c.Player.Level, ["evo"] = evo, ["xp"] = 0, ["atyp"] = row["atyp"],
                ["abilities"] = new JArray(abilities.Select(id => Card(id, 0, evo))), ["sel_abilities"] = new JArray(selected),
                ["sel_companions"] = new JArray(), ["gems"] = new JArray(), ["skins"] = skin == null ? new JArray() : new JArray(skin), ["sel_skin"] = skin,
                ["talent_level"] = 1, ["talent_xp"] = 0, ["rainbow_used_health"] = 0, ["unlocked"] = Array.IndexOf(HeroClasses, (string)row["cls"]) < 4,
            };
        }

        static JObject Card(string id, int copies, string evo) => new() { ["id"] = id, ["level"] = 1, ["evo"] = evo, ["acc"] = copies };

        static JObject Hero(Player p, string id) => p.Characters.OfType<JObject>().FirstOrDefault(h => (string)h["gamedata_id"] == id);

        static JObject Owned(JObject hero, string ability) => hero["abilities"].OfType<JObject>().FirstOrDefault(a => (string)a["id"] == ability);

        static JObject Companion(Player p, string id) => p.Companions.OfType<JObject>().FirstOrDefault(co => (string)co["id"] == id);

        static JObject Companions(Call c) => new() { ["companions"] = c.Player.Companions.DeepClone() };

        static bool Innate(Call c, string ability) => (string)c.Data.Find("abilities", ability)?["activation"] == "INNATE";

        /// <summary>Ability slots open at the player's level (featureunlock ABIL_SLOT_n).</summary>
        static int Slots(Call c) => c.Data.Items("featureunlock").Count(f => ((string)f["id"]).StartsWith("ABIL_SLOT_") && (int)f["lvl"] <= c.Player.Level);

        static List<string> Ids(Call c, string key) => (c.Body[key] as JArray)?.Select(t => (string)t).ToList();

        // ---- loadouts and skins --------------------------------------------------------------------------------

        /// <summary>{chr_id, abilities}: the hero's own abilities, each once, its base ability among them and no more of
        /// the others than the slots the player's level has opened.</summary>
        static Reply SelectAbilities(Call c)
        {
            Heroes(c);
            JObject hero = Hero(c.Player, c.Str("chr_id"));
            List<string> ids = Ids(c, "abilities");
            if (hero == null || ids == null || ids.Distinct().Count() != ids.Count || ids.Any(id => Owned(hero, id) == null)
                || !ids.Contains((string)c.Data.Find("characters", (string)hero["gamedata_id"])?["base_abil"]) || ids.Count(id => !Innate(c, id)) > Slots(c))
                return c.Error(400, BadRequest);
            hero["sel_abilities"] = new JArray(ids);
            return c.Ok(hero.DeepClone());
        }

        /// <summary>{chr_id, companions}: owned companions, each once.</summary>
        static Reply SelectCompanions(Call c)
        {
            Heroes(c);
            JObject hero = Hero(c.Player, c.Str("chr_id"));
            List<string> ids = Ids(c, "companions");
            if (hero == null || ids == null || ids.Distinct().Count() != ids.Count || ids.Any(id => Companion(c.Player, id) == null))
                return c.Error(400, BadRequest);
            hero["sel_companions"] = new JArray(ids);
            return c.Ok(hero.DeepClone());
        }

        /// <summary>{chr_id, skin}: one of the skins the hero's evolutions have given it.</summary>
        static Reply SelectSkin(Call c)
        {
            Heroes(c);
            JObject hero = Hero(c.Player, c.Str("chr_id"));
            string skin = c.Str("skin");
            if (hero == null || !hero["skins"].Any(s => (string)s == skin))
                return c.Error(400, BadRequest);
            hero["sel_skin"] = skin;
            return c.Ok(hero.DeepClone());
        }

        // ---- level-ups -----------------------------------------------------------------------------------------

        /// <summary>{ability, max}: one level (or as many as the copies, the essence and the player's level allow).</summary>
        static Reply LevelUpAbility(Call c, bool max)
        {
            string id = c.Str("ability");
            JObject hero = Heroes(c).OfType<JObject>().FirstOrDefault(h => Owned(h, id) != null);
            JObject row = c.Data.Find("abilities", id ?? "");
            if (hero == null || row == null)
                return c.Error(400, BadRequest);
            string error = LevelUp(c, Owned(hero, id), (int?)row["rarity"] ?? 1, "ability", max);
            return error != null ? c.Error(400, error) : c.Ok(hero.DeepClone());
        }

        /// <summary>{companion, max}: as an ability, from the companion tables; answers every companion.</summary>
        static Reply LevelUpCompanion(Call c, bool max)
        {
            Heroes(c);
            string id = c.Str("companion");
            JObject companion = Companion(c.Player, id), row = c.Data.Find("companions", id ?? "");
            if (companion == null || row == null)
                return c.Error(400, BadRequest);
            string error = LevelUp(c, companion, (int?)row["rarity"] ?? 1, "companion", max);
            return error != null ? c.Error(400, error) : c.Ok(Companions(c));
        }

        /// <summary>Each level N+1 takes the copies ({table}levelrequirements) and the essence ({table}costrequirements)
        /// of the card's rarity, may not pass the player's level nor the table's end (-1), and gives the player the
        /// team experience of {table}upgradexp. The error of the first level that cannot be taken, null if one was.</summary>
        static string LevelUp(Call c, JObject card, int rarity, string table, bool max)
        {
            Player p = c.Player;
            string col = Rarities[Math.Clamp(rarity, 1, 5) - 1];
            for (int done = 0; ; done++)
            {
                int target = (int)card["level"] + 1, acc = (int)card["acc"];
                int copies = (int?)c.Data.Find(table + "levelrequirements", target.ToString())?["req_abil_" + col] ?? -1;
                int cost = (int?)c.Data.Find(table + "costrequirements", target.ToString())?["req_ess_" + col] ?? -1;
                if (copies < 0 || cost < 0 || target > p.Level || acc < copies || p.Soft < cost)
                    return done > 0 ? null : copies >= 0 && cost >= 0 && target <= p.Level && acc >= copies ? Short : BadRequest;
                card["acc"] = acc - copies;
                card["level"] = target;
                p.Soft -= cost;
                AddTeamXp(c, (int?)c.Data.Find(table + "upgradexp", target.ToString())?["upg_xp_" + col] ?? 0);
                if (!max)
                    return null;
            }
        }

        /// <summary>Team experience; each level reached raises the energy pool and grants the level's rewards.</summary>
        static void AddTeamXp(Call c, int xp)
        {
            Player p = c.Player;
            p.Xp += xp;
            for (JObject next; (next = c.Data.Find("playerexperience", (p.Level + 1).ToString())) != null && p.Xp >= (int)next["exp_req"];)
            {
                p.Xp -= (int)next["exp_req"];
                p.Level++;
                p.PveMax = (int?)next["e_pve_max"] ?? p.PveMax;
                foreach (JObject r in next["rewards"]?.OfType<JObject>() ?? Enumerable.Empty<JObject>())
                    p.Grant(c.Data, (string)r["k"], int.TryParse((string)r["v"], out int n) ? n : 0);
            }
        }

        // ---- evolutions ----------------------------------------------------------------------------------------

        /// <summary>{chr_id}: the hero's next evolution, at its player level, for its chr_req_items; it brings that
        /// evolution's skin and gem slots.</summary>
        static Reply EvolveHero(Call c)
        {
            Heroes(c);
            JObject hero = Hero(c.Player, c.Str("chr_id"));
            JObject next = hero == null ? null : Next(c, (string)hero["evo"]);
            if (next == null || c.Player.Level < ((int?)next["level_req"] ?? 0) || hero["unlocked"]?.Value<bool>() != true)
                return c.Error(400, BadRequest);
            if (!Spend(c, next["chr_req_items"], null))
                return c.Error(400, Short);
            hero["evo"] = next["id"];
            if ((string)next["skin"] is string skin && !hero["skins"].Any(s => (string)s == skin))
                ((JArray)hero["skins"]).Add(skin);
            return c.Ok(new JObject { ["character"] = hero.DeepClone(), ["inventory"] = c.Player.InventoryJson() });
        }

        /// <summary>{ability}: the ability follows its hero's evolutions, one at a time, each for the abil_req_items of
        /// that evolution (a key naming the ability itself takes its copies).</summary>
        static Reply EvolveAbility(Call c)
        {
            string id = c.Str("ability");
            JObject hero = Heroes(c).OfType<JObject>().FirstOrDefault(h => Owned(h, id) != null);
            JObject card = hero == null ? null : Owned(hero, id);
            JObject next = card == null ? null : Next(c, (string)card["evo"]);
            if (next == null || (int)c.Data.Find("evolution", (string)hero["evo"])["level"] < (int)next["level"])
                return c.Error(400, BadRequest);
            if (!Spend(c, next["abil_req_items"], card))
                return c.Error(400, Short);
            card["evo"] = next["id"];
            return c.Ok(new JObject { ["character"] = hero.DeepClone(), ["inventory"] = c.Player.InventoryJson() });
        }

        static JObject Next(Call c, string evo) => c.Data.Find("evolution", (string)c.Data.Find("evolution", evo ?? "")?["next_id"] ?? "");

        /// <summary>Takes the {k, v} requirements times n (currencies from the stats, the rest from the inventory, the
        /// card's own id from its copies); false, taking nothing, when one is short.</summary>
        static bool Spend(Call c, JToken requirements, JObject card, int n = 1)
        {
            var needs = (requirements?.OfType<JObject>() ?? Enumerable.Empty<JObject>())
                .Select(r => (Key: (string)r["k"], Qty: n * (int.TryParse((string)r["v"], out int v) ? v : 0))).ToList();
            if (needs.Any(x => Held(c, x.Key, card) < x.Qty))
                return false;
            foreach (var (key, qty) in needs)
                Take(c, key, qty, card);
            return true;
        }

        static int Held(Call c, string key, JObject card)
        {
            Player p = c.Player;
            if (card != null && (string)card["id"] == key)
                return (int)card["acc"];
            switch (ItemType(c, key))
            {
                case 6: return p.Soft;
                case 7: return p.Premium + p.Iap;
                case 8: return p.Prism;
                default: return p.Gems.GetValueOrDefault(key) + p.Recipes.GetValueOrDefault(key) + p.Potions.GetValueOrDefault(key);
            }
        }

        static void Take(Call c, string key, int qty, JObject card)
        {
            Player p = c.Player;
            if (card != null && (string)card["id"] == key)
            {
                card["acc"] = (int)card["acc"] - qty;
                return;
            }
            switch (ItemType(c, key))
            {
                case 6: p.Soft -= qty; return;
                case 7: int fromPremium = Math.Min(p.Premium, qty); p.Premium -= fromPremium; p.Iap -= qty - fromPremium; return;
                case 8: p.Prism -= qty; return;
            }
            foreach (var d in new[] { p.Gems, p.Recipes, p.Potions })
                if (d.TryGetValue(key, out int held))
                {
                    int taken = Math.Min(held, qty);
                    d[key] = held - taken;
                    qty -= taken;
                }
        }

        static int ItemType(Call c, string key) => (int?)c.Data.Find("items", key ?? "")?["type"] ?? 0;

        // ---- gems ----------------------------------------------------------------------------------------------

        /// <summary>{chr_id, gem_id}: socketing takes a gem from the inventory into a free slot (the hero's evolution's
        /// gem_slots_unlocked) for its socket_cost; removing puts it back for its remove_cost. Both in essence.</summary>
        static Reply Socket(Call c, bool socket)
        {
            Heroes(c);
            Player p = c.Player;
            JObject hero = Hero(p, c.Str("chr_id"));
            string gem = c.Str("gem_id");
            JObject row = c.Data.Find("gems", gem ?? "");
            if (hero == null || row == null)
                return c.Error(400, BadRequest);
            var gems = (JArray)hero["gems"];
            int slots = (int?)c.Data.Find("evolution", (string)hero["evo"])?["gem_slots_unlocked"] ?? 0;
            bool possible = socket ? p.Gems.GetValueOrDefault(gem) > 0 && gems.Count < slots : gems.Any(g => (string)g == gem);
            if (!possible)
                return c.Error(400, BadRequest);
            int cost = (int?)row[socket ? "socket_cost" : "remove_cost"] ?? 0;
            if (p.Soft < cost)
                return c.Error(400, Short);
            p.Soft -= cost;
            if (socket)
            {
                p.Gems[gem]--;
                gems.Add(gem);
            }
            else
            {
                gems.Remove(gems.First(g => (string)g == gem));
                p.Gems[gem] = p.Gems.GetValueOrDefault(gem) + 1;
            }
            return c.Ok(new JObject { ["character"] = hero.DeepClone(), ["inventory"] = p.InventoryJson() });
        }

        /// <summary>{gem_id, qty}: qty gems for qty times the gem's req_items and upcost (essence), from its req_level.</summary>
        static Reply Craft(Call c)
        {
            Player p = c.Player;
            string gem = c.Str("gem_id");
            JObject row = c.Data.Find("gems", gem ?? "");
            int qty = c.Int("qty");
            if (row == null || qty < 1 || p.Level < ((int?)row["req_level"] ?? 0))
                return c.Error(400, BadRequest);
            var costs = new JArray(row["req_items"]?.OfType<JObject>() ?? Enumerable.Empty<JObject>());
            int upcost = (int?)row["upcost"] ?? 0;
            if (upcost > 0)
                costs.Add(new JObject { ["k"] = c.Data.Items("items").FirstOrDefault(i => (int?)i["type"] == 6)?["id"], ["v"] = upcost.ToString() });
            if (!Spend(c, costs, null, qty))
                return c.Error(400, Short);
            p.Gems[gem] = p.Gems.GetValueOrDefault(gem) + qty;
            return c.Ok(p.InventoryJson());
        }

        // ---- inventory -----------------------------------------------------------------------------------------

        /// <summary>{item_id, qty}: held items with a sell value (gems, items) are sold for qty times it in essence.</summary>
        static Reply Sell(Call c)
        {
            Player p = c.Player;
            string id = c.Str("item_id") ?? "";
            int qty = c.Int("qty");
            int price = (int?)(c.Data.Find("gems", id) ?? c.Data.Find("items", id))?["sell_value"] ?? 0;
            if (qty < 1 || price <= 0 || ItemType(c, id) is 6 or 7 or 8 || Held(c, id, null) < qty)
                return c.Error(400, BadRequest);
            Take(c, id, qty, null);
            p.Soft += price * qty;
            return c.Ok(p.InventoryJson());
        }

        /// <summary>{potion_id, target_id}: uses one potion by its item type and amount (amt): team experience (14), PVE
        /// energy (15 adds amt, 20 refills), PVP energy (16, 21 refill), a hero's talent experience (17), a hero's Rainbow
        /// Road revive (18, all health back) or health (23, half of its health back).</summary>
        static Reply UsePotion(Call c)
        {
            Heroes(c);
            Player p = c.Player;
            string id = c.Str("potion_id") ?? "";
            JObject row = c.Data.Find("items", id), hero = Hero(p, c.Str("target_id") ?? "");
            int type = ItemType(c, id), amount = (int?)row?["amt"] ?? 0;
            if (row == null || p.Potions.GetValueOrDefault(id) < 1 || (type is 17 or 18 or 23 && hero == null))
                return c.Error(400, BadRequest);
            switch (type)
            {
                case 14: AddTeamXp(c, amount); break;
                case 15: p.PveExtra += amount; break;
                case 20: p.PveRecover = State.Now(); break;
                case 16: case 21: p.PvpRecover = State.Now(); break;
                case 17:
                    int level = (int)hero["talent_level"], xp = (int)hero["talent_xp"] + amount;
                    for (JObject next; (next = c.Data.Find("charactertalentexperience", (level + 1).ToString())) != null && xp >= (int)next["exp_req"]; level++)
                        xp -= (int)next["exp_req"];
                    hero["talent_level"] = level;
                    hero["talent_xp"] = xp;
                    break;
                case 18: hero["rainbow_used_health"] = 0; break;
                case 23: hero["rainbow_used_health"] = Math.Max(0, (int)hero["rainbow_used_health"] - MaxHealth(c, hero) / 2); break;
                default: return c.Error(400, BadRequest);
            }
            p.Potions[id]--;
            return c.Ok(new JObject { ["inventory"] = p.InventoryJson() });
        }

        /// <summary>The hero's health as the client counts it (Character.GetMaxHealth): its evolution's stat grown to the
        /// player's level (grow_lvl_cap, grow_chr_pow) plus its gems' health.</summary>
        static int MaxHealth(Call c, JObject hero)
        {
            JObject stat = c.Data.Find("stats", (string)c.Data.Find("evolution", (string)hero["evo"])?["stat"] ?? "");
            int min = (int?)stat?["hp_base"] ?? 0, max = (int?)stat?["hp_max"] ?? 0, cap = c.Data.IntConstant("grow_lvl_cap", 60);
            double fraction = cap <= 1 ? 1 : Math.Round((Math.Clamp(c.Player.Level, 1, cap) - 1) / (double)(cap - 1), 3);
            int health = c.Player.Level == 1 ? min : Math.Clamp((int)(min + (max - min) * Math.Round(Math.Pow(fraction, c.Data.IntConstant("grow_chr_pow", 120) / 100.0), 3)), min, max);
            return health + hero["gems"].Sum(g => (int?)c.Data.Find("gems", (string)g)?["hp"] ?? 0);
        }
    }
}
