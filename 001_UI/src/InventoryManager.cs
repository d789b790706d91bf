/*
 * Holds the player's inventory locally and keeps it in step with server replies. Fetch, sell,
 * craft and potion calls all pass the returned inventory to UpdateInventory. After the first load,
 * UpdateInventory merges the reply into the same Inventory object and its lists rather than
 * replacing them. The Update*Recipes/Gems/Potions methods apply count deltas instead. Gem-crafting
 * notifications are recomputed after full updates and gem deltas. GetPVPChestsConfig builds the
 * arena chest state and sets or clears the arena notification as a side effect.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using BELNEZA.Client;
using BELNEZA.Client.Model;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client.Service;
using BELNEZA.Events;

public class InventoryManager : MonoBehaviour
{
    private static InventoryManager _instance;

    public static InventoryManager Instance
    {
        get { return _instance; }
    }

    /// <summary>
    /// ActiveChests holds one entry per owned unit of each PVP chest product. ChestToken is the
    /// inventory token for the configured chest token id.
    /// </summary>
    public class PVPChestsConfig
    {
        public InventoryToken ChestToken;
        public bool TimerInProgress;
        public List<Product> ActiveChests;
    }

    private Inventory _inventory;
    public Inventory Inventory
    {
        get { return _inventory; }
    }

    public void Awake()
    {
        _instance = this;
    }

    public void GetInventory(Action<ResponseError, Inventory> callback)
    {
        ClientManager.Instance.UserInventoryService.GetInventory((ResponseError err, Inventory inventory) =>
        {
            if (err != null)
            {
                callback(err, null);
                return;
            }
            UpdateInventory(inventory);
            // The callback receives the merged _inventory, not the raw server object.
            callback(null, _inventory);
        });
    }

    public void SellItem(string itemId, int quantity, Action<ResponseError> callback)
    {
        ClientManager.Instance.UserInventoryService.SellItem(itemId, quantity, (ResponseError err, Inventory result) =>
        {
            UpdateInventoryCallback(callback, err, result);
        });
    }

    public void CraftGem(string gemId, int quantity, Action<ResponseError> callback)
    {
        ClientManager.Instance.UserInventoryService.CraftGem(gemId, quantity, (ResponseError err, Inventory result) =>
        {
            UpdateInventoryCallback(callback, err, result);
        });
    }

    public void UsePotion(string potionId, string targetId, Action<ResponseError> callback)
    {
        ClientManager.Instance.UserInventoryService.UsePotion(potionId, targetId, (ResponseError err, UsePotionResponse response) =>
        {
            if (err != null)
            {
                callback(err);
                return;
            }
            UpdateInventory(response.Inventory);
            // The server's answer holds the inventory only: the heroes a potion changed are fetched again.
            CharacterManager.Instance.GetCharacters((error, characters) => callback(error));
        });
    }

    /// <summary>
    /// Shared by SellItem and CraftGem. An error leaves the inventory untouched; otherwise it is
    /// merged before the callback runs with null.
    /// </summary>
    private void UpdateInventoryCallback(Action<ResponseError> callback, ResponseError error, Inventory inventory)
    {
        if (error != null)
        {
            callback(error);
            return;
        }
        UpdateInventory(inventory);
        callback(null);
    }

    /// <summary>
    /// The first call adopts the object as given. Later calls merge gems, recipes and potions and
    /// replace the tokens outright. UpdateGemNotifications reads the gamedata gem table, so
    /// gamedata must be loaded first.
    /// </summary>
    public void UpdateInventory(Inventory inventory)
    {
        if (_inventory == null)
        {
            _inventory = inventory;
        }
        else
        {
            UpdateInventoryItems(inventory.Gems, _inventory.Gems);
            UpdateInventoryItems(inventory.Recipes, _inventory.Recipes);
            UpdateInventoryItems(inventory.Potions, _inventory.Potions);
            _inventory.Tokens = inventory.Tokens;
        }
        UpdateGemNotifications();
    }

    /// <summary>
    /// Merges by ID in place. For example, old [A:2, B:1] and updated [A:5, C:3] give A quantity 5
    /// on the existing object, C appended, and B zeroed and removed, leaving [A:5, C:3]. A
    /// duplicate ID in either list makes Dictionary.Add throw.
    /// </summary>
    private void UpdateInventoryItems(List<InventoryItem> updatedItems, List<InventoryItem> oldItems)
    {
        Dictionary<string, InventoryItem> itemsIds = new Dictionary<string, InventoryItem>();
        for (int i = 0; i < oldItems.Count; i++)
        {
            itemsIds.Add(oldItems[i].ID, oldItems[i]);
        }
        Dictionary<string, InventoryItem> updatedItemIds = new Dictionary<string, InventoryItem>();
        for (int i = 0; i < updatedItems.Count; i++)
        {
            updatedItemIds.Add(updatedItems[i].ID, updatedItems[i]);
        }

        for (int i = 0; i < updatedItems.Count; i++)
        {
            if (!itemsIds.ContainsKey(updatedItems[i].ID))
            {
                oldItems.Add(updatedItems[i]);
                continue;
            }
            itemsIds[updatedItems[i].ID].Quantity = updatedItemIds[updatedItems[i].ID].Quantity;
        }

        List<InventoryItem> removeItemsList = new List<InventoryItem>();

        // Items appended above are present in updatedItemIds, so this pass removes only IDs
        // missing from the reply. Each removed item's own Quantity is also set to 0.
        for (int i = 0; i < oldItems.Count; i++)
        {
            if (!updatedItemIds.ContainsKey(oldItems[i].ID))
            {
                itemsIds[oldItems[i].ID].Quantity = 0;
                removeItemsList.Add(oldItems[i]);
            }
        }
        for (int i = 0; i < removeItemsList.Count; i++)
        {
            oldItems.Remove(removeItemsList[i]);
        }
    }

    /// <summary>
    /// The values are deltas added to the existing quantity, so negatives reduce it. An unknown id
    /// is appended with the delta as its quantity. This requires _inventory to be loaded. Unlike
    /// gem deltas, it does not refresh gem notifications.
    /// </summary>
    public void UpdateInventoryRecipes(Dictionary<string, int> updatedRecipes)
    {
        foreach (string recipeId in updatedRecipes.Keys)
        {
            bool exist = false;
            for(int i = 0; i < _inventory.Recipes.Count; i++)
            {
                if(_inventory.Recipes[i].ID == recipeId)
                {
                    exist = true;
                    _inventory.Recipes[i].Quantity += updatedRecipes[recipeId];
                }
            }
            if(!exist)
            {
                _inventory.Recipes.Add(new InventoryItem { ID = recipeId, Quantity = updatedRecipes[recipeId] });
            }
        }
    }

    /// <summary>
    /// Same delta rule as the recipe method. Afterwards it recomputes the gem-crafting
    /// notifications, since gem counts can change what is craftable.
    /// </summary>
    public void UpdateInventoryGems(Dictionary<string, int> updatedGems)
    {
        foreach (string gemId in updatedGems.Keys)
        {
            bool exist = false;
            for (int i = 0; i < _inventory.Gems.Count; i++)
            {
                if (_inventory.Gems[i].ID == gemId)
                {
                    exist = true;
                    _inventory.Gems[i].Quantity += updatedGems[gemId];
                }
            }
            if (!exist)
            {
                _inventory.Gems.Add(new InventoryItem { ID = gemId, Quantity = updatedGems[gemId] });
            }
        }
        UpdateGemNotifications();
    }
    /// <summary>
    /// Same delta rule, with no notification refresh.
    /// </summary>
    public void UpdateInventoryPotions(Dictionary<string, int> updatedPotions)
    {
        foreach (string potionId in updatedPotions.Keys)
        {
            bool exist = false;
            for (int i = 0; i < _inventory.Potions.Count; i++)
            {
                if (_inventory.Potions[i].ID == potionId)
                {
                    exist = true;
                    _inventory.Potions[i].Quantity += updatedPotions[potionId];
                }
            }
            if (!exist)
            {
                _inventory.Potions.Add(new InventoryItem { ID = potionId, Quantity = updatedPotions[potionId] });
            }
        }
    }

    /// <summary>
    /// Gems above the user's level are skipped, and their notifications are left as they were. For
    /// each remaining gem, craftable is reset and becomes false as soon as one required item falls
    /// short. For example, needing 3 of an item while holding 2 removes that gem's notification;
    /// holding 3 or more of every item stores it, keyed by the gem id.
    /// </summary>
    private void UpdateGemNotifications()
    {
        bool craftable = true;
        for (int i = 0; i < GamedataManager.Instance.Gamedata.Gems.Items.Count; i++)
        {
            GemData gems = GamedataManager.Instance.Gamedata.Gems.Items[i];
            if (gems == null || gems.RequiredLevel > ClientManager.Instance.UserStat.Level)
            {
                continue;
            }
            craftable = true;

            for (int j = 0; j < gems.RequiredItems.Count; j++)
            {
                if (GetQuantity(gems.RequiredItems[j].Key) < gems.RequiredItems[j].GetValue())
                {
                    craftable = false;
                    break;
                }
            }
            if (craftable)
            {
                //Add craftable
                NotificationsManager.Instance.StoreNewNotification(NotificationType.GEM_CRAFTING, gems.ID, gems);
            }
            else
            {
                NotificationsManager.Instance.RemoveNotification(NotificationType.GEM_CRAFTING, gems.ID);
            }
        }
    }
    /// <summary>
    /// Exact id match, searched in gems, then potions, then recipes. The first hit's quantity is
    /// returned; 0 comes back when nothing matches or no inventory is loaded.
    /// </summary>
    public int GetQuantity(string id)
    {
        if (_inventory != null)
        {
            InventoryItem gemItem = _inventory.Gems.Find(item => item.ID.Equals(id));
            if (gemItem != null)
            {
                return gemItem.Quantity;
            }
            InventoryItem potionItem = _inventory.Potions.Find(item => item.ID.Equals(id));
            if (potionItem != null)
            {
                return potionItem.Quantity;
            }

            InventoryItem recipeItem = _inventory.Recipes.Find(item => item.ID.Equals(id));
            if (recipeItem != null)
            {
                return recipeItem.Quantity;
            }
        }

        return 0;
    }
    /// <summary>
    /// Prefix match in the same search order. It returns the quantity of only the first item whose
    /// ID starts with id, not a sum over all matches. An empty id matches any item.
    /// </summary>
    public int GetAnyQuantity(string id)
    {
        if (_inventory != null)
        {
            InventoryItem gemItem = _inventory.Gems.Find(item => item.ID.StartsWith(id));
            if (gemItem != null)
            {
                return gemItem.Quantity;
            }
            InventoryItem potionItem = _inventory.Potions.Find(item => item.ID.StartsWith(id));
            if (potionItem != null)
            {
                return potionItem.Quantity;
            }

            InventoryItem recipeItem = _inventory.Recipes.Find(item => item.ID.StartsWith(id));
            if (recipeItem != null)
            {
                return recipeItem.Quantity;
            }
        }

        return 0;
    }

    /// <summary>
    /// Returns null until an inventory is loaded.
    /// </summary>
    public PVPChestsConfig GetPVPChestsConfig()
    {
        if (_inventory == null)
        {
            return null;
        }
        PVPChestsConfig config = new PVPChestsConfig();

        string pvpChestPK = GamedataManager.Instance.Gamedata.Constants.GetPVPChestTokenId();
        config.ChestToken = _inventory.GetToken(pvpChestPK);

        List<Product> pvpChests = ProductsManager.Instance.FilterByCategory(ProductsManager.ProductCategory.PVP_CHEST);
        config.ActiveChests = new List<Product>();
        bool tokenExpired = false;
        for (int i = 0; i < pvpChests.Count; i++)
        {
            // A chest's owned count comes from its recipe name. A count of 2 adds the product to
            // ActiveChests twice.
            int quantity = GetQuantity(pvpChests[i].RecipeName);
            if (quantity > 0)
            {
                for (int j = 0; j < quantity; j++)
                {
                    config.ActiveChests.Add(pvpChests[i]);
                }
                // The token is checked only against chests the user owns. An expiry time later
                // than the current UTC time means a timer is running; any other expiry marks the
                // token as expired.
                if (config.ChestToken != null && config.ChestToken.ReferenceId.Equals(pvpChests[i].ID))
                {
                    if(config.ChestToken.ExpiresAt > ClientManager.Instance.GetUTCTime())
                    {
                        config.TimerInProgress = true;
                    }
                    else
                    {
                        tokenExpired = true;
                    }
                }
            }
        }

        string starChestRecipeId = GamedataManager.Instance.Gamedata.Constants.GetPVPStarChestRecipe();
        int requiredCount = GamedataManager.Instance.Gamedata.Constants.GetStarChestRequiredCount();
        int chestStarRecipeCount = GetQuantity(starChestRecipeId);
        bool hasStarChest = false;
        if (chestStarRecipeCount >= requiredCount)
        {
            hasStarChest = true;
        }
        // The arena notification is stored when a token has expired or the star-chest recipe count
        // has reached the required count. Otherwise every arena notification is removed.
        if (tokenExpired || hasStarChest)
        {
            NotificationsManager.Instance.StoreNewNotification(NotificationType.ARENA, "hasChest");
        }
        else
        {
            NotificationsManager.Instance.RemoveAllNotifications(NotificationType.ARENA);
        }
        return config;
    }
}
