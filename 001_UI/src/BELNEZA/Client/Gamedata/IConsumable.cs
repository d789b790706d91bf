namespace BELNEZA.Client.Gamedata
{
    /// <summary>
    /// Anything that can be granted, dropped, sold or shown as a reward: characters, companions,
    /// abilities, gems, items, item types, gift items and product drops.
    /// </summary>
    public interface IConsumable
    {
        string GetID();

        /// <summary>
        /// Which indexed subgroup of Consumables the entry belongs to.
        /// </summary>
        Consumables.Types ConsumableType();

        int GetQuantity();

        string GetLocalizedName();

        string GetLocalizedDescription();

        /// <summary>
        /// Path of the thumbnail sprite.
        /// </summary>
        string GetIcon();

        int GetSellValue();
    }
}
