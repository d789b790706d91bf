/*
 * Describes one item type keyed by integer ID, which also serves as its consumable kind, and
 * carries a quantity only through ValueOf. For the soft, hard and PVP currency kinds, the name and
 * description come from the matching item record in the Items table. Other kinds fall back to the
 * raw Description text.
 */
using Newtonsoft.Json;

namespace BELNEZA.Client.Gamedata
{
    public class ItemTypeData : IConsumable
    {
        [JsonProperty("id")]
        public int ID;

        [JsonProperty("desc")]
        public string Description;

        [JsonProperty("icon")]
        public string Icon;

        /// <summary>
        /// Has a private setter, so within the shown code only ValueOf assigns it.
        /// </summary>
        public int Quantity { get; private set; }

        /// <summary>
        /// Returns a new copy of data's ID, Description and Icon with the given quantity, leaving
        /// the shared table record unchanged.
        /// </summary>
        public static ItemTypeData ValueOf(ItemTypeData data, int quantity)
        {
            ItemTypeData typeData = new ItemTypeData {
                ID = data.ID,
                Description = data.Description,
                Icon = data.Icon,
                Quantity = quantity,
            };

            return typeData;
        }

        public string GetID()
        {
            return ID.ToString();
        }

        public string GetIcon ()
        {
            return "UI/CommonIcons/" + Icon;
        }

        public Consumables.Types ConsumableType()
        {
            return (Consumables.Types) ID;
        }

        public int GetQuantity()
        {
            return Quantity;
        }

        public string GetLocalizedName()
        {
            ItemData itemData = GetItemData();
            if (itemData != null)
            {
                return itemData.GetLocalizedName();
            }

            return Description;
        }

        public string GetLocalizedDescription()
        {
            ItemData itemData = GetItemData();
            if (itemData != null)
            {
                return itemData.GetLocalizedDescription();
            }

            return Description;
        }

        public int GetSellValue()
        {
            return 0;
        }

        /// <summary>
        /// Maps the three currency kinds to the item ids sc, hc and pc and fetches that item, while
        /// any other kind, or a missing item, gives null.
        /// </summary>
        private ItemData GetItemData()
        {
            ItemData itemData = null;
            string itemName = string.Empty;
            Consumables.Types type = this.ConsumableType();
            switch (type)
            {
                case Consumables.Types.SoftCurrency:
                {
                    itemName = "sc";
                    break;
                }

                case Consumables.Types.HardCurrency:
                {
                    itemName = "hc";
                    break;
                }

                case Consumables.Types.PVPCurrency:
                {
                    itemName = "pc";
                    break;
                }

                default:
                {
                    break;
                }
            }

            if (!string.IsNullOrEmpty(itemName))
            {
                itemData = GamedataManager.Instance.Gamedata.Items.FindByPK(itemName);
            }

            return itemData;
        }
    }
}
