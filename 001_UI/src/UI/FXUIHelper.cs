/*
 * Maps each consumable's type to a flight category and asks the top bar for one flight per
 * category. Several rewards of one kind play a single flight.
 */
using System.Collections.Generic;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;

namespace UI
{
    /// <summary>
    /// Shortcuts for the flying reward effects.
    /// </summary>
    public static class FXUIHelper
    {
        /// <summary>
        /// One flight to the top bar per kind of reward: essence, emeralds, team XP, energy, or the
        /// generic effect for anything else.
        /// </summary>
        public static void PlayTopBarFlyFX(List<IConsumable> consumables)
        {
            if (consumables == null)
            {
                return;
            }
            // Holds the categories already played. Example: essence, essence, emeralds, gem plays
            // ESSENCE, EMERALDS, GENERIC.
            List<FXFlyingType> played = new List<FXFlyingType>();
            for (int i = 0; i < consumables.Count; i++)
            {
                // Null entries in the list are skipped.
                if (consumables[i] == null)
                {
                    continue;
                }
                FXFlyingType type = GetFlyingType(consumables[i].ConsumableType());
                if (played.Contains(type))
                {
                    continue;
                }
                played.Add(type);
                GlobalTopBarController.PlayFlyFX(type);
            }
        }

        private static FXFlyingType GetFlyingType(Consumables.Types type)
        {
            switch (type)
            {
                case Consumables.Types.SoftCurrency:
                    return FXFlyingType.ESSENCE;
                case Consumables.Types.HardCurrency:
                    return FXFlyingType.EMERALDS;
                case Consumables.Types.TeamXP:
                    return FXFlyingType.PLAYER_XP;
                // Both energy types share one flight.
                case Consumables.Types.PvEEnergyPotion:
                case Consumables.Types.PVEEnergyRefill:
                    return FXFlyingType.ENERGY;
                default:
                    return FXFlyingType.GENERIC;
            }
        }
    }
}
