/*
 * One reward drop read from JSON. Unlike GiftItem, its consumable type is the stored number cast
 * directly, while the icon, name and description come from Consumables.FindByProduct on each call.
 */
namespace BELNEZA.Client.Model
{
	using Newtonsoft.Json;
	using BELNEZA.Client.Gamedata;

	public class ProductDrop : IConsumable
	{
		[JsonProperty("type")]
		public int Type;

		[JsonProperty("key")]
		public string Key;

		[JsonProperty("value")]
		public int Quantity;

		[JsonProperty("bonus")]
		public int Bonus;

		public string GetID()
		{
			return this.Key;
		}

		public Consumables.Types ConsumableType()
		{
			return (Consumables.Types)this.Type;
		}

		public string GetIcon()
		{
			return Consumables.FindByProduct(this).GetIcon();
		}

		public int GetQuantity()
		{
			return this.Quantity;
		}

		public string GetLocalizedName()
		{
			return Consumables.FindByProduct(this).GetLocalizedName();
		}

		public string GetLocalizedDescription()
		{
			return Consumables.FindByProduct(this).GetLocalizedDescription();
		}

		public int GetSellValue()
		{
			// Drops carry no sell value here; this always returns 0.
			return 0;
		}
	}
}
