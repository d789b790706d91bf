/*
 * Inventory entry made of an item id and a count; GetConsumable resolves the id through
 * Consumables on each call.
 */
namespace BELNEZA.Client.Model
{
	using Newtonsoft.Json;
	using BELNEZA.Client.Gamedata;

	public class InventoryItem
	{
		[JsonProperty("id")]
		public string ID;

		[JsonProperty("qty")]
		public int Quantity;

		public IConsumable GetConsumable()
		{
			return Consumables.FindItemByKey(this.ID);
		}
	}
}
