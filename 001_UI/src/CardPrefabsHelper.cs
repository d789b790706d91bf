using System;
using System.Linq;
using UnityEngine;
using UI;
using static BELNEZA.Client.Consumables;
/// <summary>
/// Calculate the UI card prefab to use for a consumable or item
/// </summary>
public class CardPrefabsHelper
{
    // Look up path in gamedata for an items.
    // If it's not found, fallback to categories.
    public static string GetCardPrefabPathForConsumable(Types consumableType, string itemId)
    {
        // Every branch of the switch below assigns a path, so the result is never empty.
        string prefabPath = string.Empty;

        // Check if gamedata mentions a specific prefab for the itemId.
        if (!string.IsNullOrEmpty(itemId))
        {
            // An item-specific CardPath in gamedata takes priority, but only when that prefab
            // exists; otherwise the type-based choice below applies.
            var itemData = BELNEZA.Client.GamedataManager.Instance.Gamedata.Items.FindByPK(itemId);
            if (itemData != null && !string.IsNullOrEmpty(itemData.CardPath))
            {
                prefabPath = "UI/ItemCards/" + itemData.CardPath;
                if (UIManager.PrefabExists(prefabPath))
                    return prefabPath;

                // Otherwise set to empty to fallthrough to generic picker below.
                prefabPath = string.Empty;
            }
        }

        switch (consumableType)
        {
            case Types.Gem:
                prefabPath = "UI/ItemCards/GemCard";
                break;
            case Types.Recipe:
                prefabPath = "UI/ItemCards/EvoPearlCard";
                if (!string.IsNullOrEmpty(itemId))
                {
                    // These are case-sensitive substring tests and "key" is checked first, so an
                    // id like "gacha_key" gets KeyCard.
                    if (itemId.Contains("key"))
                    {
                        // Key
                        prefabPath = "UI/ItemCards/KeyCard";
                    }
                    else if (itemId.Contains("gacha"))
                    {
                        prefabPath = "UI/ItemCards/GachaCard";
                    }
                }
                break;
            case Types.TeamXP:
            case Types.SoftCurrency:
            case Types.HardCurrency:
            case Types.PrismCurrency:
                prefabPath = "UI/ItemCards/CurrencyCard";
                break;
            case Types.XPPotion:
            case Types.PvEEnergyPotion:
            case Types.PvPEnergyPotion:
            case Types.TalentXPPotion:
            case Types.RevivePotion:
            case Types.PVEEnergyRefill:
            case Types.PVPEnergyRefill:
            case Types.RainbowRoadPotion:
                prefabPath = "UI/ItemCards/PotionCard";
                break;
            case Types.Ability:
            case Types.Companion:
                prefabPath = "UI/Hud/AbilityCardButton";
                break;
            case Types.Character:
				// The hero card is used only when the id resolves through CharacterManager. An
				// empty id, no manager or an unknown id all give the enemy card.
				if (!string.IsNullOrEmpty (itemId) && CharacterManager.Instance != null && CharacterManager.Instance.GetCharacterByID (itemId) != null) {
					prefabPath = "UI/0.0_Global/Card_Hero";//To path for hero cards
				}else{
					prefabPath = "UI/ItemCards/EnemyCard";//To path for enemy cards
				}
                break;
            default:
                // Any type not listed above ends up here.
                prefabPath = "UI/2.0_Campaign/TreasureSummaryWidget";
                break;
        }
        return prefabPath;
    }
}
