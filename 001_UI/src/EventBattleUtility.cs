/*
 * Tracks how much health each character has used in the rainbow road event, reads rainbow event
 * timing, and decides how rainbow road potions are listed, priced and applied. Used health is
 * stored on each character as RainbowUsedHealth, and current health is derived as max health minus
 * that value. The potion path runs through IsPotionUsable and then UpdateCharacterWithPotion,
 * which reads and writes used health through the getter and setter here. Timing queries scan the
 * campaign's closest rainbow events in list order and return -1 when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BELNEZA.Client;
using static BELNEZA.Client.Consumables;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client.Model;
using UnityEngine;

public class EventBattleUtility
{
    public static int GetCharacterHealthUsed(string characterId)
    {
        BELNEZA.Client.Model.Character character = CharacterManager.Instance.GetCharacterByID(characterId);
        // Unknown IDs report zero used health, which means full health.
        if (character == null)
        {
            return 0;
        }
        int healthUsed = character.RainbowUsedHealth.GetValue();
        // Negative stored values are clamped, so callers never derive current health above max.
        if (healthUsed < 0)
        {
            healthUsed = 0;
        }
        return healthUsed;
    }

    public static void SetCharacterHealthUsed(string characterId, int healthUsed)
    {
        BELNEZA.Client.Model.Character character = CharacterManager.Instance.GetCharacterByID(characterId);
        // Unknown IDs are ignored, and the value is stored without clamping.
        if (character == null)
        {
            return;
        }
        character.RainbowUsedHealth = healthUsed;
    }

    public static void ResetAllCharactersHealth()
    {
        for (int i = 0; i < CharacterManager.Instance.Characters.Count; i++)
        {
            CharacterManager.Instance.Characters[i].RainbowUsedHealth = 0;
        }
    }

    public static void ResetCharacterHealth(string characterId)
    {
        BELNEZA.Client.Model.Character character = CharacterManager.Instance.GetCharacterByID(characterId);
        if (character == null)
        {
            return;
        }
        character.RainbowUsedHealth = 0;
    }

    /// <summary>
    /// Get end time for running rainbow event, -1 if not found any
    /// </summary>
    public static long GetRainbowEventEndTime()
    {
        if (ClientManager.Instance == null)
        {
            return -1;
        }

        // check if current event is running
        List<RainbowRoadEvent> closestEvents = CampaignManager.Instance.ClosestRainbowEvents;
        if (closestEvents == null)
        {
            return -1;
        }

        double currentTime = ClientManager.Instance.GetUTCTime();
        // The first event in list order whose inclusive Start to End window contains now wins.
        for (int i = 0; i < closestEvents.Count; i++)
        {
            if (currentTime >= closestEvents[i].Start && currentTime <= closestEvents[i].End)
            {
                return closestEvents[i].End;
            }
        }
        return -1;
    }

    /// <summary>
    /// Gets next rainbow start time in the list. If no future rainbow event, the value will be -1
    /// </summary>
    public static long GetNextRainbowStartTime()
    {
        if (ClientManager.Instance == null)
        {
            return -1;
        }

        // check until next rainbow event to unlock next rainbow
        List<RainbowRoadEvent> closestEvents = CampaignManager.Instance.ClosestRainbowEvents;
        if (closestEvents == null)
        {
            return -1;
        }

        double currentTime = ClientManager.Instance.GetUTCTime();
        // Returns the first upcoming Start in list order, which is the soonest only if the list is
        // sorted by start.
        for (int i = 0; i < closestEvents.Count; i++)
        {
            if (currentTime < closestEvents[i].Start)
            {
                return closestEvents[i].Start;
            }
        }
        return -1;
    }

    public static bool ShouldListPotionInScreen(ItemData item)
    {
        if (item.ConsumableType() != Types.RainbowRoadPotion)
        {
            return false;
        }

        // The constant is a comma-separated ID list whose entries are matched exactly as split,
        // with no trimming, and the revive item is excluded even if listed.
        List<string> potionConstants = new List<string>(GamedataManager.Instance.Gamedata.Constants.GetStringConstant("rainbow_road_potion_list").Split(','));
        return item.ID != GamedataManager.Instance.Gamedata.Constants.GetStringConstant("rainbow_road_revive") && potionConstants.Contains(item.ID);
    }

    public static string GetPriceForPotion(ItemData item)
    {
        // Product IDs are the item ID prefixed with event_, so item abc maps to event_abc.
        Product product = ProductsManager.Instance.GetProductById(string.Format("event_{0}", item.ID));
        if (product == null)
        {
            Debug.LogError("Couldn't find product with id" + string.Format("event_{0}", item.ID));

            return string.Empty;
        }

        // The localized sprite template gets 2 as its index, followed by the product price.
        return string.Format(LocalizationManager.Instance.Localize("<sprite=\"currency\" index={0}>") + "{1}", 2, product.Price);
    }

    public static bool IsPotionUsable(BELNEZA.Client.Model.Character character, string itemId)
    {
        // Any other item is always usable, but the health potion is usable only once the character
        // has used some health.
        return (!itemId.Equals("rainbow_health_potion")) || 
            (itemId.Equals("rainbow_health_potion") && character.RainbowUsedHealth != 0);
    }

    public static int GetRainbowHealthRestoreFromPotion(BELNEZA.Client.Model.Character character, string itemId)
    {
        if (!itemId.Equals("rainbow_health_potion"))
        {
            return 0;
        }
        // Integer division rounds down, so max health 101 restores 50.
        return character.GetMaxHealth() / 2;
    }

    public static void UpdateCharacterWithPotion(BELNEZA.Client.Model.Character character, string itemId)
    {
        if (itemId.Equals("rainbow_health_potion"))
        {
            int healthIncrease = GetRainbowHealthRestoreFromPotion(character, itemId);
            int maxHealth = character.GetMaxHealth();
            int usedHealth = GetCharacterHealthUsed(character.ID);
            // With max 100 and used 70, current is 30, plus 50 gives 80, so used becomes 20. With
            // used 20, 130 caps at 100 and used becomes 0.
            int currentHealth = maxHealth - usedHealth;
            int newCurrentHealth = currentHealth + healthIncrease;
            if (newCurrentHealth > maxHealth)
            {
                newCurrentHealth = maxHealth;
            }
            SetCharacterHealthUsed(character.ID, maxHealth - newCurrentHealth);
        }
    }
}
