/*
 * Wraps a short-keyed gift entry as a consumable. The quantity comes straight from the JSON, while
 * the type, icon, name, description and sell value are each looked up again in Consumables by Key
 * on every call.
 */
namespace BELNEZA.Client.Model
{
	using Newtonsoft.Json;
	using BELNEZA.Client.Gamedata;

	public class GiftItem : IConsumable
	{
		[JsonProperty("k")]
		public string Key;

		[JsonProperty("v")]
		public int Quantity;

		public string GetID()
		{
			return this.Key;
		}

		public Consumables.Types ConsumableType()
		{
			return Consumables.FindItemByKey(this.Key).ConsumableType();
		}

		public string GetIcon()
		{
			return Consumables.FindItemByKey(this.Key).GetIcon();
		}

		public int GetQuantity()
		{
			return this.Quantity;
		}

		public string GetLocalizedName()
		{
			return Consumables.FindItemByKey(this.Key).GetLocalizedName();
		}

		public string GetLocalizedDescription()
		{
			return Consumables.FindItemByKey(this.Key).GetLocalizedDescription();
		}

		public int GetSellValue()
		{
			return Consumables.FindItemByKey(this.Key).GetSellValue();
		}
	}
}
