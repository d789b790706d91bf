namespace BELNEZA.Client.Model
{
	using BELNEZA.Client.Gamedata;

	/// <summary>
	/// What the store screens need from anything that can be bought: a store product or a special
	/// shop item.
	/// </summary>
	public interface IGenericProduct
	{
		string GenericProductID { get; }

		float GenericProductPrice { get; }

		Consumables.Types GenericProductCurrencyType { get; }

		Consumables.Types GenericProductConsumableType { get; }

		/// <summary>
		/// The consumable the purchase grants.
		/// </summary>
		IConsumable GenericProductGetConsumble { get; }
	}
}
