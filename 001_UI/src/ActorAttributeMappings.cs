/*
 * Maps short attribute ID strings onto ActorController fields, so battle effects can read and
 * change actor stats by ID. AdjustAttributeByOutputInfo takes an effect's output and handles the
 * IDs that need actor calls: revive, heal or damage, stun, shield and mana fill. It sends every
 * other ID to AdjustAttributeByID. That method combines the current value with the amount through
 * CalcUsingModType, clamps the result to the stat's range and writes it back. Both return the
 * signed change applied, not the new value. GetAttributeByID reads current or initial values from
 * a live actor, or computes base stats for a Character from level growth plus equipped gems.
 */
using System.Collections.Generic;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client.Model;
using BELNEZA.Keystone;
using UnityEngine;

public static class ActorAttributeMappings
{
	/// <summary>
	/// The switch statements below match on literal strings rather than these constants, so
	/// changing a value here has to be repeated in every case label that uses it.
	/// </summary>
	public const string HEALTH = "hp";

	public const string MAX_HEALTH = "mxhp";

	public const string SPECIAL = "special";

	public const string REVIVE = "rev";

	public const string MANA = "mana";

	public const string TURN_GAUGE = "turn_gauge";

	public const string STRENGTH = "str";

	public const string DEFENSE = "def";

	public const string EVASION = "eva";

	public const string LUCK = "luck";

	public const string CRIT_DAMAGE = "critdmg";

	public const string SHIELD = "shld";

	public const string THORNS = "thrn";

	public const string INITIATIVE = "init";

	public const string POWER_BOOST = "pow_boost";

	public const string ATTRIBUTE_BOOST = "att_boost";

	public const string CRITICAL_MITIGATE = "critmit";

	public const string ARMOR_REDUCTION = "armreduc";

	public const string INT_REDUCTION = "intreduc";

	public const string DEX_REDUCTION = "dexreduc";

	public const string STRENGTH_REDUCTION = "strreduc";

	public const string RANGED_REDUCTION = "rangereduc";

	public const string MELEE_REDUCTION = "meleereduc";

	public const string STUN = "stun";

	public const string SLEEP = "sleep";

	public const string KNOCKBACK = "knockback";

	public const string CHILL = "chill";

	public const string BLEED = "bleed";

	public const string BURN = "burn";

	public const string EXHAUST = "exhaust";

	public const string SLOW = "slow";

	public const string POISON = "poison";

	public const string DISEASE = "disease";

	public const string BLIND = "blinded";

	public const string SUPER_BLIND = "overwhelmed";

	public const string IMPALED = "impaled";

	public const string ACID_BURN = "acidburn";

	public const string SLUMBER = "slumber";

	public const string SHAKEN = "shaken";

	public const string ENRAGE = "enrage";

	public const string HASTE = "haste";

	public const string TAUNT = "taunt";

	public const string NEGATE = "negate";

	public const string PRECISION = "precision";

	public const string CRIT_PRECISION = "critprecision";

	public const string PROTECT = "protect";

	public const string MANA_GENERATION = "man_gen";

	public const string OVERKILL = "overkill";

	public const string LAST_TARGET = "last_target";

	public const string STUNNED_BY = "stunned_by";

	/// <summary>
	/// Group IDs; of these, only "dot" is handled by code in this class, in
	/// GetCurrentAttributeByID.
	/// </summary>
	public const string AILMENTS = "ailment";

	public const string DOTS = "dot";

	public const string PERKS = "perk";

	public const string BUFFS = "buff";

	public const string DEBUFFS = "debuff";

	public const string ALL = "all";

	/// <summary>
	/// Each getter builds a new array on every call, so a caller can change the returned array
	/// without affecting later calls.
	/// </summary>
	public static string[] AllAilmentIDs
	{
		get
		{
			return new string[]
			{
				"stun",
				"sleep",
				"knockback",
				"chill",
				"bleed",
				"burn",
				"exhaust",
				"slow",
				"exhaust",
				"poison",
				"disease",
				"blinded",
				"overwhelmed",
				"impaled",
				"acidburn",
				"slumber"
			};
		}
	}

	/// <summary>
	/// These five IDs are the same families counted for "dot" in GetCurrentAttributeByID; changing
	/// one list without the other makes them disagree.
	/// </summary>
	public static string[] AllDOTIDs
	{
		get
		{
			return new string[]
			{
				"bleed",
				"burn",
				"poison",
				"impaled",
				"acidburn"
			};
		}
	}

	public static string[] AllPerkIDs
	{
		get
		{
			return new string[]
			{
				"negate",
				"taunt",
				"haste",
				"negate",
				"precision",
				"critprecision",
				"protect",
				"man_gen"
			};
		}
	}

	public static string[] AllBuffIDs
	{
		get
		{
			return new string[]
			{
				"hp",
				"str",
				"def",
				"eva",
				"luck",
				"thrn",
				"init",
				"pow_boost",
				"att_boost",
				"armreduc",
				"strreduc",
				"dexreduc",
				"intreduc",
				"rangereduc",
				"meleereduc"
			};
		}
	}

	/// <summary>
	/// Applies one effect output to actor and returns the change made. It returns 0 and leaves the
	/// actor untouched when outputInfo, its Source or its Controller is null, or when Data is
	/// missing and the controller supplies none. Data taken from the controller stays set on the
	/// caller's outputInfo.
	/// </summary>
	public static int AdjustAttributeByOutputInfo(ActorController actor, OutputData outputInfo)
	{
		if (outputInfo == null)
		{
			return 0;
		}
		if (outputInfo.Source == null)
		{
			return 0;
		}
		if (outputInfo.Controller == null)
		{
			return 0;
		}
		if (outputInfo.Data == null)
		{
			if (outputInfo.Controller.GetPropertyData() == null)
			{
				return 0;
			}
			outputInfo.Data = outputInfo.Controller.GetPropertyData();
		}
		int change = 0;
		int updated = 0;
		int outputValue = outputInfo.OutputValue;
		string tID = outputInfo.Data.TID;
		GameplayCommon.ModTypes modType = outputInfo.Data.ModType;
		switch (tID)
		{
		case "sleep":
			// Sleep is a 0/1 flag: with ADD, sleep 0 plus an output of 3 gives 3, which is clamped
			// to 1, so the change is 1.
			updated = Mathf.Clamp(ActorAttributeMappings.CalcUsingModType((int)actor.Sleep, outputValue, modType), 0, 1);
			change = (int)((SafeInt)updated - actor.Sleep);
			actor.Sleep = updated;
			break;
		case "rev":
			// ReviveActor runs first, then health is set from MaxHealth combined with the output
			// and capped at MaxHealth. For example, with SET and MaxHealth 500, an output of 250
			// gives 250 health and an output of 800 gives 500. The change is measured against
			// Health as ReviveActor left it.
			BattleManager.Instance.ReviveActor(actor, null, false);
			updated = Mathf.Clamp(ActorAttributeMappings.CalcUsingModType((int)actor.MaxHealth, outputValue, modType), 0, (int)actor.MaxHealth);
			change = (int)((SafeInt)updated - actor.Health);
			actor.Health = updated;
			break;
		case "man_gen":
			// Mana generation ignores modType: the raw output is clamped to 0..10 and passed to
			// FillMana, and the returned change stays 0.
			updated = Mathf.Clamp(outputValue, 0, 10);
			actor.FillMana(updated);
			break;
		case "hp":
			// Only the returned change is computed here; Heal or Damage updates health itself with
			// the full output. A positive OutputValue heals, and zero or a negative value goes to
			// Damage.
			updated = ActorAttributeMappings.CalcUsingModType((int)actor.Health, outputValue, modType);
			change = (int)((SafeInt)updated - actor.Health);
			if (outputInfo.OutputValue > 0)
			{
				actor.Heal(outputInfo);
			}
			else
			{
				actor.Damage(outputInfo);
			}
			break;
		case "knockback":
			// Ribbon movement is kept in -1..1, and only a positive result triggers Knockback.
			updated = Mathf.Clamp(ActorAttributeMappings.CalcUsingModType((int)actor.RibbonMovement, outputValue, modType), -1, 1);
			change = (int)((SafeInt)updated - actor.RibbonMovement);
			actor.RibbonMovement = updated;
			if ((int)actor.RibbonMovement > 0)
			{
				actor.Knockback();
			}
			break;
		case "stun":
			// Stun ignores modType and skips zero or negative values; the returned change stays 0.
			if (outputValue > 0)
			{
				actor.Stun(outputValue, outputInfo.Source);
			}
			break;
		case "shld":
			// An existing shield is cleared, together with MaxShield, before the new value is
			// computed, so a new shield replaces the old one rather than stacking. A shield of 30
			// followed by ADD 50 gives 50, and the change is 50.
			if ((int)actor.Shield > 0)
			{
				actor.Shield = 0;
				actor.MaxShield = 0;
			}
			updated = Mathf.Clamp(ActorAttributeMappings.CalcUsingModType((int)actor.Shield, outputValue, modType), 0, int.MaxValue);
			change = (int)((SafeInt)updated - actor.Shield);
			actor.AddShield(updated);
			// MaxShield takes the resulting shield when it is not already positive, which includes
			// every case where the reset above ran.
			if (actor.MaxShield <= (SafeInt)0)
			{
				actor.MaxShield = actor.Shield;
			}
			break;
		default:
			// All other IDs go through the shared ID path, with the output value as the amount.
			change = ActorAttributeMappings.AdjustAttributeByID(actor, tID, outputValue, modType);
			break;
		}
		return change;
	}

	/// <summary>
	/// Changes one stat on actor by ID and returns the new value minus the old one. A null actor or
	/// an empty id returns 0. An ID with no case here, such as "hp", "stun" or "shld", changes
	/// nothing and returns 0.
	/// </summary>
	public static int AdjustAttributeByID(ActorController actor, string id, int amount, GameplayCommon.ModTypes modType)
	{
		if (actor == null || string.IsNullOrEmpty(id))
		{
			return 0;
		}
		int change = 0;
		int updated = 0;
		switch (id)
		{
		case "sleep":
			updated = Mathf.Clamp(ActorAttributeMappings.CalcUsingModType((int)actor.Sleep, amount, modType), 0, 1);
			change = (int)((SafeInt)updated - actor.Sleep);
			actor.Sleep = updated;
			break;
		case "turn_gauge":
			// The turn gauge stays in 0..1000: a gauge of 950 with ADD 100 becomes 1000, and the
			// change is 50, not 100.
			updated = Mathf.Clamp(ActorAttributeMappings.CalcUsingModType((int)actor.TurnGauge, amount, modType), 0, 1000);
			change = (int)((SafeInt)updated - actor.TurnGauge);
			actor.TurnGauge = updated;
			break;
		case "mana":
			updated = Mathf.Clamp(ActorAttributeMappings.CalcUsingModType(actor.CurrentMana, amount, modType), 0, 10);
			change = updated - actor.CurrentMana;
			actor.CurrentMana = updated;
			// Only gains count toward TotalManaFilled, and only the clamped part: mana 8 with ADD
			// 5 becomes 10 and adds 2.
			if (amount > 0)
			{
				actor.TotalManaFilled += change;
			}
			break;
		case "mxhp":
			// Max health never drops below 1; current health is not adjusted here.
			updated = Mathf.Clamp(ActorAttributeMappings.CalcUsingModType((int)actor.MaxHealth, amount, modType), 1, int.MaxValue);
			change = (int)((SafeInt)updated - actor.MaxHealth);
			actor.MaxHealth = updated;
			break;
		case "str":
			updated = Mathf.Clamp(ActorAttributeMappings.CalcUsingModType((int)actor.Strength, amount, modType), 0, int.MaxValue);
			change = (int)((SafeInt)updated - actor.Strength);
			actor.Strength = updated;
			break;
		case "def":
			updated = Mathf.Clamp(ActorAttributeMappings.CalcUsingModType((int)actor.Defense, amount, modType), 0, int.MaxValue);
			change = (int)((SafeInt)updated - actor.Defense);
			actor.Defense = updated;
			break;
		case "luck":
			updated = Mathf.Clamp(ActorAttributeMappings.CalcUsingModType((int)actor.Luck, amount, modType), 0, int.MaxValue);
			change = (int)((SafeInt)updated - actor.Luck);
			actor.Luck = updated;
			break;
		case "eva":
			updated = Mathf.Clamp(ActorAttributeMappings.CalcUsingModType((int)actor.Evasion, amount, modType), 0, int.MaxValue);
			change = (int)((SafeInt)updated - actor.Evasion);
			actor.Evasion = updated;
			break;
		case "special":
			// Special is capped by the actor class's maximum rather than by a fixed number.
			updated = Mathf.Clamp(ActorAttributeMappings.CalcUsingModType(actor.CurrentSpecial, amount, modType), 0, actor.ActorClass.GetMaxSpecial());
			change = updated - actor.CurrentSpecial;
			actor.CurrentSpecial = updated;
			break;
		case "pow_boost":
			updated = Mathf.Clamp(ActorAttributeMappings.CalcUsingModType((int)actor.PowerBoost, amount, modType), 0, int.MaxValue);
			change = (int)((SafeInt)updated - actor.PowerBoost);
			actor.PowerBoost = updated;
			break;
		case "att_boost":
			updated = Mathf.Clamp(ActorAttributeMappings.CalcUsingModType((int)actor.AttackBoost, amount, modType), 0, int.MaxValue);
			change = (int)((SafeInt)updated - actor.AttackBoost);
			actor.AttackBoost = updated;
			break;
		case "critmit":
			updated = Mathf.Clamp(ActorAttributeMappings.CalcUsingModType((int)actor.CriticalMitigation, amount, modType), 0, int.MaxValue);
			change = (int)((SafeInt)updated - actor.CriticalMitigation);
			actor.CriticalMitigation = updated;
			break;
		case "blinded":
		{
			// The size of amount is not used: CalcUsingModType receives IntSign(amount) times 25,
			// and the resulting miss chance is not clamped.
			int newValue = ActorAttributeMappings.CalcUsingModType((int)actor.MissChance, GameplayUtility.IntSign(amount) * 25, modType);
			change = (int)((SafeInt)newValue - actor.MissChance);
			actor.MissChance = newValue;
			break;
		}
		case "overwhelmed":
		{
			// Works like "blinded" but with a factor of 100.
			int newValue2 = ActorAttributeMappings.CalcUsingModType((int)actor.MissChance, GameplayUtility.IntSign(amount) * 100, modType);
			change = (int)((SafeInt)newValue2 - actor.MissChance);
			actor.MissChance = newValue2;
			break;
		}
		case "armreduc":
			// All six damage-reduction stats are kept within 0..100.
			updated = Mathf.Clamp(ActorAttributeMappings.CalcUsingModType((int)actor.ArmDamageReduction, amount, modType), 0, 100);
			change = (int)((SafeInt)updated - actor.ArmDamageReduction);
			actor.ArmDamageReduction = updated;
			break;
		case "dexreduc":
			updated = Mathf.Clamp(ActorAttributeMappings.CalcUsingModType((int)actor.DexDamageReduction, amount, modType), 0, 100);
			change = (int)((SafeInt)updated - actor.DexDamageReduction);
			actor.DexDamageReduction = updated;
			break;
		case "intreduc":
			updated = Mathf.Clamp(ActorAttributeMappings.CalcUsingModType((int)actor.IntDamageReduction, amount, modType), 0, 100);
			change = (int)((SafeInt)updated - actor.IntDamageReduction);
			actor.IntDamageReduction = updated;
			break;
		case "strreduc":
			updated = Mathf.Clamp(ActorAttributeMappings.CalcUsingModType((int)actor.StrDamageReduction, amount, modType), 0, 100);
			change = (int)((SafeInt)updated - actor.StrDamageReduction);
			actor.StrDamageReduction = updated;
			break;
		case "rangereduc":
			updated = Mathf.Clamp(ActorAttributeMappings.CalcUsingModType((int)actor.RangedDamageReduction, amount, modType), 0, 100);
			change = (int)((SafeInt)updated - actor.RangedDamageReduction);
			actor.RangedDamageReduction = updated;
			break;
		case "meleereduc":
			updated = Mathf.Clamp(ActorAttributeMappings.CalcUsingModType((int)actor.MeleeDamageReduction, amount, modType), 0, 100);
			change = (int)((SafeInt)updated - actor.MeleeDamageReduction);
			actor.MeleeDamageReduction = updated;
			break;
		case "thrn":
			updated = Mathf.Clamp(ActorAttributeMappings.CalcUsingModType((int)actor.Thorns, amount, modType), 0, int.MaxValue);
			change = (int)((SafeInt)updated - actor.Thorns);
			actor.Thorns = updated;
			break;
		case "init":
			updated = Mathf.Clamp(ActorAttributeMappings.CalcUsingModType((int)actor.Initiative, amount, modType), 0, int.MaxValue);
			change = (int)((SafeInt)updated - actor.Initiative);
			actor.Initiative = updated;
			break;
		case "critdmg":
			updated = Mathf.Clamp(ActorAttributeMappings.CalcUsingModType((int)actor.CriticalDamage, amount, modType), 0, int.MaxValue);
			change = (int)((SafeInt)updated - actor.CriticalDamage);
			actor.CriticalDamage = updated;
			break;
		case "precision":
			// Precision, crit precision and protect are 0/1 flags, so repeated grants do not raise
			// them above 1.
			updated = Mathf.Clamp(ActorAttributeMappings.CalcUsingModType((int)actor.PrecisionCount, amount, modType), 0, 1);
			change = (int)((SafeInt)updated - actor.PrecisionCount);
			actor.PrecisionCount = updated;
			break;
		case "critprecision":
			updated = Mathf.Clamp(ActorAttributeMappings.CalcUsingModType((int)actor.CritPrecisionCount, amount, modType), 0, 1);
			change = (int)((SafeInt)updated - actor.CritPrecisionCount);
			actor.CritPrecisionCount = updated;
			break;
		case "protect":
			updated = Mathf.Clamp(ActorAttributeMappings.CalcUsingModType((int)actor.ProtectCount, amount, modType), 0, 1);
			change = (int)((SafeInt)updated - actor.ProtectCount);
			actor.ProtectCount = updated;
			break;
		// Same handling as the knockback case in AdjustAttributeByOutputInfo.
		case "knockback":
			updated = Mathf.Clamp(ActorAttributeMappings.CalcUsingModType((int)actor.RibbonMovement, amount, modType), -1, 1);
			change = (int)((SafeInt)updated - actor.RibbonMovement);
			actor.RibbonMovement = updated;
			if ((int)actor.RibbonMovement > 0)
			{
				actor.Knockback();
			}
			break;
		}
		return change;
	}

	/// <summary>
	/// Reads a stat from actor by ID; getInitial selects starting values instead of current ones. A
	/// null actor returns 0 before either lookup runs.
	/// </summary>
	public static int GetAttributeByID(ActorController actor, string id, bool getInitial = false)
	{
		if (actor == null)
		{
			return 0;
		}
		if (getInitial)
		{
			return ActorAttributeMappings.GetInitialAttributeByID(actor, id);
		}
		return ActorAttributeMappings.GetCurrentAttributeByID(actor, id);
	}

	/// <summary>
	/// Covers only hp, str, def, eva, luck and init and returns 0 for any other ID; for hp the
	/// starting value reported is MaxHealth.
	/// </summary>
	private static int GetInitialAttributeByID(ActorController actor, string id)
	{
		string text = id;
		if (text != null)
		{
			if (!(text == "hp"))
			{
				if (!(text == "str"))
				{
					if (!(text == "def"))
					{
						if (!(text == "eva"))
						{
							if (!(text == "luck"))
							{
								if (text == "init")
								{
									return (int)actor.InitialInitiative;
								}
							}
							else
							{
								return (int)actor.InitialLuck;
							}
						}
						else
						{
							return (int)actor.InitialEvasion;
						}
					}
					else
					{
						return (int)actor.InitialDefense;
					}
				}
				else
				{
					return (int)actor.InitialStrength;
				}
			}
			else
			{
				return (int)actor.MaxHealth;
			}
		}
		return 0;
	}

	/// <summary>
	/// A null or empty ID, a null actor or an unknown ID yields 1 rather than 0, unlike the
	/// initial-value lookup.
	/// </summary>
	private static int GetCurrentAttributeByID(ActorController actor, string id)
	{
		if (string.IsNullOrEmpty(id))
		{
			return 1;
		}
		if (actor == null)
		{
			return 1;
		}
		string text = id;
		if (text != null)
		{
			if (!(text == "hp"))
			{
				if (!(text == "mxhp"))
				{
					if (!(text == "special"))
					{
						if (!(text == "str"))
						{
							if (!(text == "def"))
							{
								if (!(text == "eva"))
								{
									if (!(text == "luck"))
									{
										if (!(text == "shld"))
										{
											if (!(text == "thrn"))
											{
												if (!(text == "init"))
												{
													if (!(text == "pow_boost"))
													{
														if (!(text == "att_boost"))
														{
															if (!(text == "stun"))
															{
																if (!(text == "mana"))
																{
																	switch (text)
																	{
																	case "burn":
																	case "acidburn":
																	case "bleed":
																	case "poison":
																	case "disease":
																	case "blinded":
																	case "overwhelmed":
																	case "impaled":
																	case "shaken":
																	case "slow":
																	case "chill":
																		// For these status families the result is the count
																		// of matching properties on the actor, not a stat
																		// value.
																		return actor.PropertiesControl.CountByFamily(id);
																	case "dot":
																	{
																		List<string> families = new List<string>
																		{
																			"burn",
																			"bleed",
																			"poison",
																			"impaled",
																			"acidburn"
																		};
																		// "dot" counts properties in any of the five
																		// damage-over-time families, the same set as
																		// AllDOTIDs.
																		return actor.PropertiesControl.CountByFamilies(families);
																	}
																	}
																	return 1;
																}
																return actor.CurrentMana;
															}
															return (int)actor.StunCount;
														}
														return (int)actor.AttackBoost;
													}
													return (int)actor.PowerBoost;
												}
												return (int)actor.Initiative;
											}
											return (int)actor.Thorns;
										}
										return (int)actor.Shield;
									}
									else
									{
										return (int)actor.Luck;
									}
								}
								else
								{
									return (int)actor.Evasion;
								}
							}
							else
							{
								return (int)actor.Defense;
							}
						}
						else
						{
							return (int)actor.Strength;
						}
					}
					else
					{
						return actor.CurrentSpecial;
					}
				}
				else
				{
					return (int)actor.MaxHealth;
				}
			}
			else
			{
				return (int)actor.Health;
			}
		}
		return 1;
	}

	/// <summary>
	/// Computes base stats for a Character outside battle: the stat data's growth at the
	/// character's level, plus the equipped gems' value for that stat. An empty id returns 0, and
	/// any other unlisted ID returns 1.
	/// </summary>
	public static int GetAttributeByID(Character character, string id)
	{
		if (string.IsNullOrEmpty(id))
		{
			return 0;
		}
		// Stat data and gems are looked up before the ID is checked, even for IDs that end up
		// returning 1.
		StatData statData = GamedataManager.Instance.Gamedata.Stats.FindByPK(character.GetEvolutionData().Stat);
		List<GemData> equippedGems = character.GetEquippedGems();
		string text = id;
		if (text != null)
		{
			if (!(text == "hp"))
			{
				if (!(text == "str"))
				{
					if (!(text == "def"))
					{
						if (!(text == "eva"))
						{
							if (!(text == "luck"))
							{
								if (text == "init")
								{
									return statData.Growth(StatDataType.Initiative, (int)character.Level, -1) + character.GetGemValueByStatDataType(StatDataType.Initiative, equippedGems);
								}
							}
							else
							{
								return statData.Growth(StatDataType.Luck, (int)character.Level, -1) + character.GetGemValueByStatDataType(StatDataType.Luck, equippedGems);
							}
						}
						else
						{
							return statData.Growth(StatDataType.Evasion, (int)character.Level, -1) + character.GetGemValueByStatDataType(StatDataType.Evasion, equippedGems);
						}
					}
					else
					{
						return statData.Growth(StatDataType.Defense, (int)character.Level, -1) + character.GetGemValueByStatDataType(StatDataType.Defense, equippedGems);
					}
				}
				else
				{
					return statData.Growth(StatDataType.Strength, (int)character.Level, -1) + character.GetGemValueByStatDataType(StatDataType.Strength, equippedGems);
				}
			}
			else
			{
				return statData.Growth(StatDataType.Health, (int)character.Level, -1) + character.GetGemValueByStatDataType(StatDataType.Health, equippedGems);
			}
		}
		return 1;
	}

	/// <summary>
	/// Combines the current value a with the amount b according to the mod type. ADD gives a+b (10
	/// and 5 give 15). ADDMULT adds IntPercentMod(a, b) to a, and MULTIPLY returns IntPercentMod(a,
	/// b) alone. BOOL gives 1 when b is positive and 0 otherwise, and SET returns b. Any other mod
	/// type returns 0, which callers then clamp and write.
	/// </summary>
	public static int CalcUsingModType(int a, int b, GameplayCommon.ModTypes t)
	{
		int result = 0;
		switch (t)
		{
		case GameplayCommon.ModTypes.ADD:
			result = a + b;
			break;
		case GameplayCommon.ModTypes.ADDMULT:
			result = a + GameplayUtility.IntPercentMod(a, b);
			break;
		case GameplayCommon.ModTypes.MULTIPLY:
			result = GameplayUtility.IntPercentMod(a, b);
			break;
		case GameplayCommon.ModTypes.BOOL:
			result = (b > 0) ? 1 : 0;
			break;
		case GameplayCommon.ModTypes.SET:
			result = b;
			break;
		}
		return result;
	}
}
