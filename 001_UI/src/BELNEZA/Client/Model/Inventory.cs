/*
 * Client model of a player's inventory read from JSON: gems, recipes and potions as InventoryItem
 * lists, plus tokens. Items are looked up across the three item lists in that fixed order, either
 * by consumable type or by ID, and tokens are looked up separately by ID.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace BELNEZA.Client.Model
{
    public class Inventory
    {
        [JsonProperty("id")]
        public string ID;

        [JsonProperty("gems")]
        public List<InventoryItem> Gems;

        [JsonProperty("recipes")]
        public List<InventoryItem> Recipes;

        [JsonProperty("potions")]
        public List<InventoryItem> Potions;        
        
        [JsonProperty("tokens")]
        public List<InventoryToken> Tokens;

        public Inventory()
        {
        }

        /// <summary>
        /// Results keep the order gems, then recipes, then potions; all three lists must be
        /// non-null, and items without a consumable are skipped.
        /// </summary>
        public List<InventoryItem> GetItemsOfType(Consumables.Types type)
        {
            List<InventoryItem> itemsReturn = new List<InventoryItem>();
            for (int i = 0; i < Gems.Count; i++)
            {
                if (!IsItemValid(Gems[i]))
                    continue;

                if (Gems[i].GetConsumable().ConsumableType() == type)
                {                    
                    itemsReturn.Add(Gems[i]);                    
                }
            }

            for (int i = 0; i < Recipes.Count; i++)
            {
                if (!IsItemValid(Recipes[i]))
                    continue;

                if (Recipes[i].GetConsumable().ConsumableType() == type)
                {
                    itemsReturn.Add(Recipes[i]);
                }
            }

            for (int i = 0; i < Potions.Count; i++)
            {
                if (!IsItemValid(Potions[i]))
                    continue;

                if (Potions[i].GetConsumable().ConsumableType() == type)
                {
                    itemsReturn.Add(Potions[i]);
                }
            }
            return itemsReturn;
        }

        /// <summary>
        /// Used to know which of my items (if any) matches the ID of a requirement I need.
        /// </summary>
        /// <returns>Quantity of an item with matching id <paramref name="itemId"/> </returns>
        /// <param name="itemId">Item identifier.</param>
        public int GetItemQuantity(string itemId)
        {
            // The first item whose ID matches wins, searching gems, then recipes, then potions; no
            // consumable check is made here, and 0 is returned when no list holds the ID.
            foreach (InventoryItem item in Gems)
            {
                if (item.ID == itemId)
                {
                    return item.Quantity;
                }
            }

            foreach (InventoryItem item in Recipes)
            {
                if (item.ID == itemId)
                {
                    return item.Quantity;
                }
            }

            foreach (InventoryItem item in Potions)
            {
                if (item.ID == itemId)
                {
                    return item.Quantity;
                }
            }

            return 0;
        }

        public InventoryToken GetToken(string tokenId)
        {
            // A missing token list is treated like an empty one and gives null.
            if (Tokens == null)
                return null;

            for (int i = 0; i < Tokens.Count; i++)
            {
                // The first token with an equal Id is returned, compared with string.Equals, so
                // matching is case-sensitive.
                if (Tokens[i].Id.Equals(tokenId))
                    return Tokens[i];
            }

            return null;
        }

        private bool IsItemValid(InventoryItem item)
        {
            // An item counts as valid only when it resolves to a consumable; GetItemsOfType relies
            // on this before calling ConsumableType.
            if (item.GetConsumable() == null)
                return false;

            return true;
        }
    }
}
