/*
 * Maps gameplay enums to UI assets: sprite names for ability, affinity and element icons, numeric
 * indices into an inline sprite set for rich text, and localization keys for rarity names. The
 * ability-type methods delegate ATTACK to their affinity counterparts, so an attack's icon is
 * decided by affinity alone. Unknown values mostly log an error and return a neutral result, an
 * empty string or -1, rather than throwing, so callers must handle those results.
 */
using UnityEngine;

namespace UI
{
	public class AbilityUIHelper
	{
		/// <summary>
		/// HEAL and SHIELD get fixed icons whatever the affinity; only ATTACK reads affinityType,
		/// e.g. ATTACK with DEX yields icon_attack_dex.
		/// </summary>
		public static string GetSpriteNameByAbilityType(GameplayCommon.AbilityTypes abilityType, GameplayCommon.AffinityTypes affinityType)
		{
			string spriteName = string.Empty;
			switch (abilityType)
			{
				case GameplayCommon.AbilityTypes.HEAL:
					spriteName = "icon_heal";
					break;
				case GameplayCommon.AbilityTypes.SHIELD:
					spriteName = "icon_defense";
					break;
				case GameplayCommon.AbilityTypes.ATTACK:
					spriteName = GetSpriteNameByAffinityType(affinityType);
					break;
				default:
					Debug.LogError("Unknown Ability Type");
					break;
			}
			return spriteName;
		}

		/// <summary>
		/// Has no default branch, so an unhandled element returns an empty name without logging,
		/// unlike the other lookups.
		/// </summary>
		public static string GetSpriteNameByElementType(GameplayCommon.ElementTypes elementType)
		{
			string spriteName = string.Empty;
			switch (elementType)
			{
			case GameplayCommon.ElementTypes.FIRE:
				spriteName = "icon_element_fire";
				break;
			case GameplayCommon.ElementTypes.ICE:
				spriteName = "icon_element_ice";
				break;
			case GameplayCommon.ElementTypes.LIGHTNING:
				spriteName = "icon_element_lightning";
				break;
			case GameplayCommon.ElementTypes.EARTH:
				spriteName = "icon_element_earth";
				break;
			case GameplayCommon.ElementTypes.SHADOW:
				spriteName = "icon_element_shadow";
				break;
			}
			return spriteName;
		}

		public static string GetSpriteNameByAffinityType(GameplayCommon.AffinityTypes affinityType)
		{
			string spriteName = string.Empty;
			switch (affinityType)
			{
				case GameplayCommon.AffinityTypes.ARM:
					spriteName = "icon_attack_arm";
					break;
				case GameplayCommon.AffinityTypes.DEX:
					spriteName = "icon_attack_dex";
					break;
				case GameplayCommon.AffinityTypes.INT:
					spriteName = "icon_attack_int";
					break;
				case GameplayCommon.AffinityTypes.STR:
					spriteName = "icon_attack_str";
					break;
				default:
					Debug.LogError("Unknown Affinity Type");
					break;
			}
			return spriteName;
		}

		/// <summary>
		/// Returns an index rather than a name: HEAL 12, SHIELD 11, and ATTACK one of 7 to 10 by
		/// affinity; -1 marks an unknown ability or affinity.
		/// </summary>
		public static int GetInlineIconByAbilityType(GameplayCommon.AbilityTypes abilityType, GameplayCommon.AffinityTypes affinityType)
		{
			int index = -1;
			switch (abilityType)
			{
				case GameplayCommon.AbilityTypes.HEAL:
					index = 12;
					break;
				case GameplayCommon.AbilityTypes.SHIELD:
					index = 11;
					break;
				case GameplayCommon.AbilityTypes.ATTACK:
					index = GetInlineIconByAffinityType(affinityType);
					break;
				default:
					Debug.LogError("Unknown Ability Type");
					break;
			}
			return index;
		}

		/// <summary>
		/// The four affinities map to consecutive indices, ARM 7, DEX 8, INT 9 and STR 10; any
		/// other value logs and returns -1.
		/// </summary>
		public static int GetInlineIconByAffinityType(GameplayCommon.AffinityTypes affinityType)
		{
			int index = -1;
			switch (affinityType)
			{
				case GameplayCommon.AffinityTypes.ARM:
					index = 7;
					break;
				case GameplayCommon.AffinityTypes.DEX:
					index = 8;
					break;
				case GameplayCommon.AffinityTypes.INT:
					index = 9;
					break;
				case GameplayCommon.AffinityTypes.STR:
					index = 10;
					break;
				default:
					Debug.LogError("Unknown Affinity Type");
					break;
			}
			return index;
		}

		/// <summary>
		/// Returns a ready-to-embed rich-text sprite tag, not a bare index, using the same 7 to 10
		/// numbers as GetInlineIconByAffinityType; LION, for example, yields &lt;sprite="currency"
		/// index=10&gt;.
		/// </summary>
		public static string GetInlineAffinityByClass(GameplayCommon.ClassTypes classType)
		{
			string inlineIcon = string.Empty;

			switch(classType)
			{
			case GameplayCommon.ClassTypes.LION:
				inlineIcon = 10.ToString();
				break;
			case GameplayCommon.ClassTypes.OPHELIA:
				inlineIcon = 8.ToString();
				break;
			case GameplayCommon.ClassTypes.TINMAN:
				inlineIcon = 7.ToString();
				break;
			case GameplayCommon.ClassTypes.SCARECROW:
				inlineIcon = 9.ToString();
				break;
			case GameplayCommon.ClassTypes.JACK:
				inlineIcon = 8.ToString();
				break;
			// Unlike the other lookups, an unhandled class still gets index 8, so this method
			// always returns a usable tag.
			default:
					Debug.LogError("Unhandled class type: " + classType + " - showing placedholder affinity icon");
				inlineIcon = 8.ToString();
				break;
			}

			inlineIcon = string.Format("<sprite=\"currency\" index={0}>", inlineIcon);

			return inlineIcon;
		}

		/// <summary>
		/// Picks the key table by card type, then the key by rarity 1 to 5, and localizes it; e.g.
		/// a COMPANION of rarity 4 localizes ID_COMPANION_RARITY_EPIC.
		/// </summary>
		public static string GetLocalizedRarity(int rarity, ICardType cardType = ICardType.ABILITY)
		{
			string rarityLoc = string.Empty;
            switch (cardType)
            {
                case ICardType.COMPANION:
                    switch (rarity)
                    {
                        default:
                            Debug.LogError("Unknown rarity type: " + rarity);
                            break;
                        case 1:
                            rarityLoc = "ID_COMPANION_RARITY_COMMON";
                            break;
                        case 2:
                            rarityLoc = "ID_COMPANION_RARITY_UNCOMMON";
                            break;
                        case 3:
                            rarityLoc = "ID_COMPANION_RARITY_RARE";
                            break;
                        case 4:
                            rarityLoc = "ID_COMPANION_RARITY_EPIC";
                            break;
                        case 5:
                            rarityLoc = "ID_COMPANION_RARITY_LEGENDARY";
                            break;
                    }
                    break;
                // The default label shares this block with ABILITY, so any card type other than
                // COMPANION uses the button rarity keys.
                default:
                case ICardType.ABILITY:
                    switch (rarity)
                    {
                        default:
                            Debug.LogError("Unknown rarity type: " + rarity);
                            break;
                        case 1:
                            rarityLoc = "ID_BUTTON_COMMON";
                            break;
                        case 2:
                            rarityLoc = "ID_BUTTON_UNCOMMON";
                            break;
                        case 3:
                            rarityLoc = "ID_BUTTON_RARE";
                            break;
                        case 4:
                            rarityLoc = "ID_BUTTON_EPIC";
                            break;
                        case 5:
                            rarityLoc = "ID_BUTTON_LEGENDARY";
                            break;
                    }
                    break;
            }
			// Reached even when the rarity was unknown, in which case the empty key is passed to
			// Localize.
			return LocalizationManager.Instance.Localize(rarityLoc);
		}
	}
}
