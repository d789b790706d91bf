/*
 * Maps gamedata keys and product drops to IConsumable entries and applies dropped consumables to
 * the client's managers. Key lookups search companions, characters, abilities, gems and then
 * items, and the first table holding the key wins. GetRewardConsumables hands out copies carrying
 * the reward quantity so shared gamedata entries keep their values. UpdateClientWithDrops sums
 * drops per type and id, passes each non-empty group to the character, product or inventory
 * manager, then reports analytics and refreshes upgrade notifications.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace BELNEZA.Client
{
	public class Consumables
	{
		/// <summary>
		/// Some names share a value: PVPCurrency equals PrismCurrency (8), and IAPCurrency and
		/// RealCurrency equal InAppPurchase (19). No member has the value 5, 9 or 10.
		/// </summary>
		public enum Types
		{
			Character = 1,
			Skin = 2,
			Ability = 3,
			TeamXP = 4,
			SoftCurrency = 6,
			HardCurrency = 7,
			PrismCurrency = 8,
			PVPCurrency = PrismCurrency,
			SkillPoint = 11,
			Gem = 12,
			Recipe = 13,
			XPPotion = 14,
			PvEEnergyPotion = 15,
			PvPEnergyPotion = 16,
			TalentXPPotion = 17,
			RevivePotion = 18,
			InAppPurchase = 19,
			IAPCurrency = InAppPurchase,
			RealCurrency = InAppPurchase,
			PVEEnergyRefill = 20,
			PVPEnergyRefill = 21,
			Companion = 22,
			RainbowRoadPotion = 23,
		}

		public Consumables()
		{
		}

		/// <summary>
		/// Returns the entry from the first table in the search order that holds the key, or null
		/// when no table does.
		/// </summary>
		public static Gamedata.IConsumable FindItemByKey(string key)
		{
			var gamedata = GamedataManager.Instance.Gamedata;
            var companion = gamedata.Companions.FindByPK(key);
            if (companion != null) return companion;

            var character = gamedata.Characters.FindByPK(key);
			if (character != null) return character;

			var ability = gamedata.Abilities.FindByPK(key);
			if (ability != null) return ability;

			var gem = gamedata.Gems.FindByPK(key);
			if (gem != null) return gem;

			var item = gamedata.Items.FindByPK(key);
			if (item != null) return item;

			return null;
		}

		// The rewards results are not Consumables, so we need to convert it to Consumables.
		// This method is to make sure the return result is unmodifiable reference of the Gamedata.
		// The reason is that every time we want to add new result to inventory, we may update the remaining amount from the result.
		// So we need to keep the result as raw as possible. Otherwise it may cause infinity add reward happened.
		public static List<Gamedata.IConsumable> GetRewardConsumables(List<Gamedata.GamedataKeyValueStringInteger> rewards)
		{
			var gamedata = GamedataManager.Instance.Gamedata;

            var consumables = new List<Gamedata.IConsumable>();
            for (var i = 0; i < rewards.Count; ++i)
            {
                // Each match is copied by serializing it and deserializing it to its concrete data
                // type, so setting the quantity changes only the copy. A key found in no table is
                // skipped, so the list can be shorter than rewards.
                var companion = gamedata.Companions.FindByPK(rewards[i].Key);
                if (companion != null)
                {
                    var json = JsonConvert.SerializeObject(companion);
                    var item = JsonConvert.DeserializeObject<Gamedata.CompanionData>(json);
                    item.Quantity = rewards[i].GetValue();
                    consumables.Add(item);
                    continue;
                }

                var character = gamedata.Characters.FindByPK(rewards[i].Key);
                if (character != null)
                {
                    var json = JsonConvert.SerializeObject(character);
                    var item = JsonConvert.DeserializeObject<Gamedata.CharacterData>(json);
                    item._quantity = rewards[i].GetValue();
                    consumables.Add(item);
					continue;
                }

                var ability = gamedata.Abilities.FindByPK(rewards[i].Key);
                if (ability != null)
                {
					var json = JsonConvert.SerializeObject(ability);
					var item = JsonConvert.DeserializeObject<Gamedata.AbilityData>(json);
					item._quantity = rewards[i].GetValue();
					consumables.Add(item);
					continue;
				}

				var gem = gamedata.Gems.FindByPK(rewards[i].Key);
				if (gem != null)
				{
					var json = JsonConvert.SerializeObject(gem);
					var item = JsonConvert.DeserializeObject<Gamedata.GemData>(json);
					item._quantity = rewards[i].GetValue();
					consumables.Add(item);
					continue;
				}

				var prop = gamedata.Items.FindByPK(rewards[i].Key);
				if (prop != null)
				{
					var json = JsonConvert.SerializeObject(prop);
					var item = JsonConvert.DeserializeObject<Gamedata.ItemData>(json);
					item.Quantity = rewards[i].GetValue();
					consumables.Add(item);
					continue;
				}
			}

			return consumables;
		}

		public static Gamedata.IConsumable FindByProduct(Model.ProductDrop drop)
		{
			// A null key marks a currency or potion drop. The item type is looked up by the drop's
			// numeric type, and ValueOf builds an entry with the drop's quantity.
			if (drop.Key == null)
			{
				// the reward is currency or potion
				var param = (Types)drop.ConsumableType();
				var itemType = GamedataManager.Instance.Gamedata.ItemTypes.FindByPK((int)param);

				return Gamedata.ItemTypeData.ValueOf(itemType, drop.Quantity);
			}

			return FindItemByKey(drop.Key);
		}

		/// <summary>
		/// Yields one entry per key in the same order, with null for any key no table holds.
		/// </summary>
		public static List<Gamedata.IConsumable> FindItems(List<string> keys)
		{
			var ret = new List<Gamedata.IConsumable>();
			for (var i = 0; i < keys.Count; ++i)
				ret.Add(FindItemByKey(keys[i]));
			return ret;
		}

		public static void UpdateClientWithDrops(List<Gamedata.IConsumable> drops, string action_src = "placeholder")
		{
			// A null list returns before any analytics or manager update, including the
			// notification refresh.
			if (drops == null)
				return;

			// analytics
			var invReports = new List<AnalyticsManager.InventoryInfo>();


			var abilities = new Dictionary<string, int>();
			var companions = new Dictionary<string, int>();
			var recipes = new Dictionary<string, int>();
			var gems = new Dictionary<string, int>();
			var potions = new Dictionary<string, int>();

			for (var i = 0; i < drops.Count; ++i)
			{
				var drop = drops[i];
				var id = drop.GetID();
				var quantity = drop.GetQuantity();

				// send analytics
				var invReport = new AnalyticsManager.InventoryInfo();
				invReport.eventType = "inventory_gain_f";
				// Drops without an id, such as currencies, are reported under their type name,
				// e.g. "SoftCurrency".
				if (string.IsNullOrEmpty(id))
					invReport.target = drop.ConsumableType().ToString();
				else
					invReport.target = id;
				invReport.target_quantity = quantity;
				invReport.action 	= action_src;
				invReports.Add(invReport);



				// Repeated ids are summed, e.g. gem drops "g1"×2 and "g1"×3 give gems["g1"] = 5
				// and a single inventory update. Types without a case, such as currencies,
				// characters and skins, are only reported to analytics.
				switch (drop.ConsumableType())
				{
					case Consumables.Types.Ability:
						if (abilities.ContainsKey(id))
							abilities[id] += quantity;
						else
							abilities.Add(id, quantity);
						break;
					case Consumables.Types.Companion:
						if (companions.ContainsKey(id))
							companions[id] += quantity;
						else
							companions.Add(id, quantity);
						break;
					case Consumables.Types.Recipe:
						// consume quantity of unlocked character items to unlock new character in all cases
						CharacterManager.Instance.UnlockCharacterByRecipe(id);
						if (recipes.ContainsKey(id))
							recipes[id] += quantity;
						else
							recipes.Add(id, quantity);
					
						break;
					case Consumables.Types.Gem:
						if (gems.ContainsKey(id))
							gems[id] += quantity;
						else
							gems.Add(id, quantity);
						break;
					case Consumables.Types.XPPotion:
					case Consumables.Types.PvEEnergyPotion:
					case Consumables.Types.PvPEnergyPotion:
					case Consumables.Types.TalentXPPotion:
					case Consumables.Types.RevivePotion:
					case Consumables.Types.PVEEnergyRefill:
					case Consumables.Types.PVPEnergyRefill:
					case Consumables.Types.RainbowRoadPotion:
						if (potions.ContainsKey(id))
							potions[id] += quantity;
						else
							potions.Add(id, quantity);
						break;
				}
			}

			// Each manager is called only when its group is non-empty. Recipes go to the products
			// manager before the inventory manager.
			if (abilities.Count > 0)
				CharacterManager.Instance.UpdateCharactersWithAbilities(abilities);

			if (companions.Count > 0)
				CharacterManager.Instance.UpdateCompanions(companions);

			if (recipes.Count > 0)
			{
				ProductsManager.Instance.UpdateProductsWithRecipes(recipes);
				InventoryManager.Instance.UpdateInventoryRecipes(recipes);
			}

			if (gems.Count > 0)
				InventoryManager.Instance.UpdateInventoryGems(gems);

			if (potions.Count > 0)
				InventoryManager.Instance.UpdateInventoryPotions(potions);
			
			// report analytics event after data is updated solely
			for (int i = 0; i < invReports.Count; ++i)
			{
				AnalyticsManager.Instance.ReportInventoryEvent(invReports[i]);
			}

			// Notifications are refreshed after every group has been applied, even when no drop
			// matched a case.
			CharacterManager.Instance.UpdateUpgradableNotifications();
		}

		public static bool IsCurrency(Gamedata.IConsumable consumable)
		{
			return IsCurrency(consumable.ConsumableType());
		}

		public static bool IsCurrency(Types type)
		{
			// PrismCurrency shares its value with PVPCurrency, so both count as currency.
			return (type == Types.SoftCurrency || type == Types.HardCurrency || type == Types.PrismCurrency);
		}

		/// <summary>
		/// For an int-based enum, GetHashCode returns the underlying value, so this matches by
		/// number. An unknown number such as 5 falls back to SoftCurrency.
		/// </summary>
		public static Types GetType(int type)
		{
			foreach (Types item in System.Enum.GetValues(typeof(Types)))
			{
				if (item.GetHashCode() == type)
					return item;
			}

			return Types.SoftCurrency;
		}

		// return the stored character drop when a recipe is dropped
		public static Model.ProductDrop GetCharacterDropFromRecipe(string recipeId)
		{
            // Requiring "_recipe_item" guarantees an underscore, so IndexOf cannot return -1. The
            // character id is the text before the first underscore, e.g. "hero_recipe_item" gives
            // "hero". An id starting with an underscore yields an empty string and returns null.
            if (!string.IsNullOrEmpty(recipeId) && recipeId.Contains("_recipe_item"))
            {
                // Strip the character part out of the id, and then get character
                string characterProductId = recipeId.Substring(0, recipeId.IndexOf('_'));
                if (!string.IsNullOrEmpty(characterProductId))
                {
                    Model.Character character = CharacterManager.Instance.GetCharacterByID(characterProductId);
                    if (character != null)
                    {
                        // The drop uses the stored character's own ID, with quantity 1 and the
                        // Character type.
                        return new Model.ProductDrop() { Key = character.ID, Quantity = 1, Type = (int)Types.Character };
                    }
                }
            }

			return null;
		}

	}
}
