/*
 * Holds the named variable lists and operator lists that conditions choose from, and evaluates a
 * condition by sending two ComparisonTypeWrapper values and an operator string to a typed
 * comparer. ComparisonTypes ties these together: it picks the variable list, the allowed operators
 * and which wrapper field Compare reads. Editors or data can pick a variable or operator by list
 * index through the index getters, which return an empty string when the index is out of range.
 * Because these lookups go by position, reordering any array or enum changes what a stored index
 * resolves to.
 */
using UnityEngine;
using System.Collections.Generic;
using GameplayCommon;

namespace BridaRio
{
	public static class Variables
	{
		/// <summary>
		/// Builds a new array on every read by joining the lists in float, int, string, enum, bool,
		/// list order; a name that is in more than one list, such as "hp" in both the int and float
		/// lists, appears more than once.
		/// </summary>
		public static string[] AllVariables
		{
			get
			{
				List<string> temp = new List<string>();
				temp.AddRange(FloatVariables);
				temp.AddRange(IntVariables);
				temp.AddRange(StringVariables);
				temp.AddRange(EnumVariables);
				temp.AddRange(BoolVariables);
				temp.AddRange(ListStringVariables);

				return temp.ToArray();
			}
		}

		/// <summary>
		/// Several of these names are also in FloatVariables, so the comparison type, not the name,
		/// decides which wrapper field is read.
		/// </summary>
		public static string[] IntVariables = new string[] {
			"cooldown",
			"special_cost",
			"special_add",
			"special",
			"rarity",
			"hp",
			"mxhp",
			"shld",
			"mxshld",
			"strength",
			"intelligence",
			"initiative",
			"will",
			"accuracy",
			"evasion",
			"magic_evasion",
			"resist",
			"luck",
			"fortitude",
			"thorns"
		};

		public static string[] FloatVariables = new string[] {
			"hp",
			"mxhp",
			"shld",
			"mxshld",
			"strength",
			"intelligence",
			"initiative",
			"will",
			"accuracy",
			"evasion",
			"magic_evasion",
			"resist",
			"luck",
			"fortitude",
			"thorns"
		};

		public static string[] StringVariables = new string[] {
			"id",
			"owner",
			"last_emote",
		};

		public static string[] ListStringVariables = new string[] {
			"prev_events",
			"active_property_families",
			"active_property_ids",
			"removed_last_turn_property_ids",
		};

		public static string[] BoolVariables = new string[] {
			"empowered",
			"stun",
			"sleep",
			"chill",
			"bleed",
			"burn",
			"exhaust",
			"slow",
			"poison",
			"haste",
			"taunt",
			"protect",
			"shaken",
		};

		/// <summary>
		/// Filled with the names of the nested EnumTypes members in declaration order, so index 0
		/// is "CLASS_TYPE"; each name then selects a value list through GetVariableListByEnumType.
		/// </summary>
		public static string[] EnumVariables = System.Enum.GetNames(typeof(Variables.EnumTypes));

		/// <summary>
		/// The only variables offered for PERCENTAGE comparisons, which use the float operators and
		/// the wrapper's F field.
		/// </summary>
		public static string[] PercentageVariables = new string[] {
			"hp",
			"shld",
		};
		#region OperatorHandling

		public static string[] BoolOperators = new string[] {
			"==",
			"!="
		};
		public static string[] IntOperators = new string[] {
			"==",
			"!=",
			"<=",
			">=",
			"<",
			">"
		};
		public static string[] FloatOperators = new string[] {
			"==",
			"!=",
			"<=",
			">=",
			"<",
			">"
		};
		public static string[] StringOperators = new string[] {
			"==",
			"!="
		};
		public static string[] ListOperators = new string[] {
			"==",
			"!="
		};


		/// <summary>
		/// ENUM shares the string operators and PERCENTAGE shares the float ones; NONE falls
		/// through to a single "none" entry.
		/// </summary>
		public static string[] GetOperatorsForComparisonType (ComparisonTypes comparisonType)
		{
			switch(comparisonType)
			{
			case ComparisonTypes.BOOL:
				return BoolOperators;
			case ComparisonTypes.STRING:
			case ComparisonTypes.ENUM:
				return StringOperators;
			case ComparisonTypes.FLOAT:
			case ComparisonTypes.PERCENTAGE:
				return FloatOperators;
			case ComparisonTypes.INT:
				return IntOperators;
			case ComparisonTypes.LIST:
				return ListOperators;
			default:
				return new string[] { "none" };
			}
		}

		/// <summary>
		/// Only a's type picks the comparer and the field read from both wrappers, so b is expected
		/// to carry the same type. LIST checks whether b's string S is a member of a's list L
		/// rather than comparing two lists; a type with no case logs an error and yields true.
		/// </summary>
		public static bool Compare (ComparisonTypeWrapper a, ComparisonTypeWrapper b, string op)
		{
			switch(a.ComparisonType)
			{
			case ComparisonTypes.FLOAT:
			case ComparisonTypes.PERCENTAGE:
				return CompareFloat(a.F, b.F, op);
			case ComparisonTypes.INT:
				return CompareInt(a.I, b.I, op);
			case ComparisonTypes.BOOL:
				return CompareBool(a.B, b.B, op);
			case ComparisonTypes.ENUM:
				return CompareString(a.S, b.S, op);
			case ComparisonTypes.STRING:
				return CompareString(a.S, b.S, op);
			case ComparisonTypes.LIST:
				return CompareList(a.L, b.S, op);
			default:
				Debug.LogError("Comparison fell through: " + a.ComparisonType);
				return true;
			}
		}

		/// <summary>
		/// Uses exact float equality for "==" and "!="; an operator string with no case returns
		/// false, as in the other comparers.
		/// </summary>
		public static bool CompareFloat(float a, float b, string op)
		{
			switch(op)
			{
			case "==":
				return a == b;
			case "!=":
				return a != b;
			case ">=":
				return a >= b;
			case "<=":
				return a <= b;
			case ">":
				return a > b;
			case "<":
				return a < b;
			default:
				return false;
			}
		}

		public static bool CompareString(string a, string b, string op)
		{
			switch(op)
			{
			case "==":
				return a == b;
			case "!=":
				return a != b;
			default:
				return false;
			}
		}

		/// <summary>
		/// "==" means a contains b and "!=" means it does not, e.g. the list {"burn"} with "burn"
		/// is true for "==" and false for "!=".
		/// </summary>
		public static bool CompareList(List<string> a, string b, string op)
		{
			switch(op)
			{
			case "==":
				return a.Contains(b);
			case "!=":
				return !a.Contains(b);
			default:
				return false;
			}
		}

		public static bool CompareInt(int a, int b, string op)
		{
			switch(op)
			{
			case "==":
				return a == b;
			case "!=":
				return a != b;
			case ">=":
				return a >= b;
			case "<=":
				return a <= b;
			case ">":
				return a > b;
			case "<":
				return a < b;
			default:
				return false;
			}
		}

		public static bool CompareBool(bool a, bool b, string op)
		{
			switch(op)
			{
			case "==":
				return a == b;
			case "!=":
				return a != b;
			default:
				return false;
			}
		}

		// getter for variable in position 'index' in some list of type 'type'
		public static string GetVariableByIndexAndType(int index, ComparisonTypes type)
		{
			// Index 2 with BOOL gives "chill"; a negative or too large index gives an empty string
			// instead of throwing.
			string[] variableList = GetVariableListByComparisonType(type);

			if (variableList.Length > 0 && index >= 0 && index < variableList.Length)
			{
				return variableList[index];
			}

			return string.Empty;
		}

		public static string GetOperatorByIndex(int index, ComparisonTypes comparisonType)
		{
			string[] operators = GetOperatorsForComparisonType(comparisonType);

			if (index >= 0 && index < operators.Length)
			{
				return operators[index];
			}

			return string.Empty;
		}
		/// <summary>
		/// Resolves an index into the member names of the enum chosen by type, e.g. RANGE_TYPE with
		/// index 0 returns the first declared RangeTypes name; an out-of-range index gives an empty
		/// string.
		/// </summary>
		public static string GetEnumByIndex(int index, EnumTypes type)
		{
			string[] enumList = GetVariableListByEnumType(type);

			if (index >= 0 && index < enumList.Length)
			{
				return enumList[index];
			}

			return string.Empty;
		}
		/// <summary>
		/// Each case returns a fresh array from System.Enum.GetNames; an EnumTypes value with no
		/// case gets null.
		/// </summary>
		public static string[] GetVariableListByEnumType(EnumTypes type)
		{
			switch(type)
			{
				case EnumTypes.ABILITY_TYPE :
	  				return System.Enum.GetNames(typeof(AbilityTypes));
  				case EnumTypes.AFFINITY_TYPE :
  					return System.Enum.GetNames(typeof(AffinityTypes));
  				case EnumTypes.ELEMENT_TYPE :
  					return System.Enum.GetNames(typeof(ElementTypes));
  				case EnumTypes.CLASS_TYPE :
  					return System.Enum.GetNames(typeof(ClassTypes));
 				case EnumTypes.ACTIVATION_TYPE :
  					return System.Enum.GetNames(typeof(ActivationTypes));
  				case EnumTypes.RANGE_TYPE :
  					return System.Enum.GetNames(typeof(RangeTypes));
  				case EnumTypes.PROPERTY_TYPE :
  					return System.Enum.GetNames(typeof(PropertyTypes));
  				case EnumTypes.FACTION_TYPE :
	  				return System.Enum.GetNames(typeof(FactionTypes));
				case EnumTypes.OUTPUT_TYPE :
		  			return System.Enum.GetNames(typeof(OutputTypes));
				case EnumTypes.TARGET_TYPE :
		  			return System.Enum.GetNames(typeof(TargetTypes));
				default:
					return null;
			}
		}
		/// <summary>
		/// NONE and values with no case get the one-element {"none"} array, matching the operator
		/// placeholder.
		/// </summary>
		public static string[] GetVariableListByComparisonType(ComparisonTypes type)
		{
			switch(type)
			{
			case ComparisonTypes.BOOL:
				return BoolVariables;
			case ComparisonTypes.ENUM:
				return EnumVariables;
			case ComparisonTypes.FLOAT:
				return FloatVariables;
			case ComparisonTypes.INT:
				return IntVariables;
			case ComparisonTypes.STRING:
				return StringVariables;
			case ComparisonTypes.PERCENTAGE:
				return PercentageVariables;
			case ComparisonTypes.LIST:
				return ListStringVariables;
			default:
				return new string[] { "none" };
			}
		}

		#endregion

		public enum EnumTypes
		{
			CLASS_TYPE,
			AFFINITY_TYPE,
			ELEMENT_TYPE,
			ACTIVATION_TYPE,
			RANGE_TYPE,
			PROPERTY_TYPE,
			FACTION_TYPE,
			OUTPUT_TYPE,
			TARGET_TYPE,
			ABILITY_TYPE,
		}

		public enum ComparisonTypes
		{
			NONE,
			BOOL,
			FLOAT,
			INT,
			PERCENTAGE,
			STRING,
			ENUM,
			LIST
		}

		public class ComparisonTypeWrapper
		{
			public ComparisonTypes ComparisonType;
			public float F;
			public int I;
			public bool B;
			public string S;
			public List<string> L = new List<string>();

			/// <summary>
			/// Formats the type name with the active field in parentheses, e.g. INT with I = 5
			/// gives "INT(5)"; NONE gives an empty string.
			/// </summary>
			public override string ToString()
			{
				switch(ComparisonType)
				{
				case ComparisonTypes.BOOL:
					return this.ComparisonType.ToString() + "(" + this.B.ToString() + ")";
				case ComparisonTypes.STRING:
				case ComparisonTypes.ENUM:
					return this.ComparisonType.ToString() + "(" + this.S.ToString() + ")";
				case ComparisonTypes.FLOAT:
				case ComparisonTypes.PERCENTAGE:
					return this.ComparisonType.ToString() + "(" + this.F.ToString() + ")";
				case ComparisonTypes.INT:
					return this.ComparisonType.ToString() + "(" + this.I.ToString() + ")";
				case ComparisonTypes.LIST:
					return this.ComparisonType.ToString() + "(" + this.L.ToString() + ")";
				default:
					return string.Empty;
				}
			}
		}


	}
}
