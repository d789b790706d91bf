/*
 * Describes one item from JSON and exposes it through IConsumable, with its integer Type doubling
 * as the consumable kind. When the item has no icon of its own, GetIcon falls back to the item
 * type's icon, looked up in the ItemTypes table.
 */
using Newtonsoft.Json;
using UnityEngine;
using System;
using BELNEZA.Keystone;

namespace BELNEZA.Client.Gamedata
{
    public class ItemData : IConsumable
    {
        [JsonProperty("id")]
        public string ID;

        [JsonProperty("fid")]
        public string FriendlyName;

        [JsonProperty("did")]
        public string Description;

        [JsonProperty("type")]
        public int Type;

        [JsonProperty("item_id")]
        public string ItemId;

        [JsonProperty("qty")]
		[JsonConverter(typeof(SafeIntJsonConverter))]
        public SafeInt Quantity;

        [JsonProperty("amt")]
		[JsonConverter(typeof(SafeIntJsonConverter))]
        public SafeInt Amount;

        [JsonProperty("sell_value")]
 		[JsonConverter(typeof(SafeIntJsonConverter))]
        public SafeInt SellValue;

        [JsonProperty("icon")]
        public string Icon;

        [JsonProperty("is_hidden")]
        public bool IsHidden;

        [JsonProperty("card_path")]
        public string CardPath;

        public string GetID()
        {
            return ID;
        }

        /// <summary>
        /// With Icon set, the path is the folder Icon plus the file icon_ID, e.g. Icon potions and
        /// ID p1 give UI/CommonIcons/potions/icon_p1. Without it, the type's icon is used, and null
        /// is returned when Type has no record.
        /// </summary>
        public string GetIcon ()
        {
            if (Icon == null)
            {
                ItemTypeData typeData = GamedataManager.Instance.Gamedata.ItemTypes.FindByPK(Type);
                if (typeData == null)
                {
                    return null;
                }
                return "UI/CommonIcons/" + typeData.Icon;
            }
            else
            {
                return "UI/CommonIcons/" + Icon + "/icon_" + ID;
            }
        }

        /// <summary>
        /// Type values must line up with the Consumables.Types enum, because an enum cast does not
        /// check the range.
        /// </summary>
        public Consumables.Types ConsumableType()
        {
            return (Consumables.Types) Type;
        }

        public int GetQuantity()
        {
            return (int)Quantity;
        }

        /// <summary>
        /// Makes a shallow field copy of ID, the names, Type, ItemId, Quantity, Icon and SellValue,
        /// while Amount, IsHidden and CardPath keep their defaults in the copy.
        /// </summary>
        public ItemData Clone ()
        {
            return new ItemData {
                ID = this.ID,
                FriendlyName = this.FriendlyName,
                Description = this.Description,
                Type = this.Type,
                ItemId = this.ItemId,
                Quantity = this.Quantity,
                Icon = this.Icon,
                SellValue = this.SellValue
            };
        }

        public string GetLocalizedName()
        {
            return LocalizationManager.Instance.Localize(FriendlyName);
        }

        public string GetLocalizedDescription()
        {
            return LocalizationManager.Instance.Localize(Description);
        }

        public int GetSellValue()
        {
            return (int)SellValue;
        }
    }
}
