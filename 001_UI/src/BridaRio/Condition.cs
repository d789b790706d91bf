/*
 * Represents one serialized test of a game variable against a value held in typed fields, together
 * with the logic that combines many such tests. Check resolves a variable id and an operator
 * through Variables and reads the actual value from an IConditional. It then builds the required
 * value and passes when Variables.Compare agrees with ExpectedOutcome. The static CheckAll
 * overloads apply a list of conditions with AND or OR logic, and each condition picks the
 * IConditionals it tests through GetFocusConditionals. UpdateConditionText fills a cached id,
 * operator and value text for display.
 */
using System.Collections.Generic;
using UnityEngine;
using BELNEZA.Keystone;

namespace BridaRio
{
	[System.Serializable]
	public class Condition : IRenderable  
	{
		public enum LogicTypes
		{
			AND,
			OR
		}

		public enum ConditionFocusTypes
		{
			CONDITIONAL,
			CONDITIONAL_TARGETS,		 
			SOURCE,
			CONDITIONAL_IMMEDIATE_TARGETS
		}
		
		public string ConditionText;
		public int VariableIDIndex;
		public int VariableComparisonIndex;
		public int VariableOperatorIndex;
		/// <summary>
		/// Used only for ENUM. UpdateConditionText resolves it against the enum type given by
		/// VariableIDIndex and writes the result into EnumValue.
		/// </summary>
		public int EnumValueIndex;
		/// <summary>
		/// Of the typed value fields, only the one that matches the comparison type is read when
		/// the required value is built. ENUM, STRING and LIST all go through the wrapper's string
		/// member.
		/// </summary>
		public float FloatValue;
		public float PercentageValue;
		public int IntValue;
		public bool BoolValue;
	 
		/// <summary>
		/// Check passes when the comparison result equals this value. Setting it to false inverts
		/// the test, so a comparison that yields false then passes.
		/// </summary>
		public bool ExpectedOutcome = true;

		public string ConditionStateValue = string.Empty;
		public string EnumValue = string.Empty;
		public string StringValue = string.Empty;
		public string ListValue = string.Empty;

        /// <summary>
        /// FocusOrigin picks which IConditionals CheckAll tests. FocusCoreType is both the core
        /// type that Check requires of each of them (NONE accepts any) and the type that
        /// GetFocusConditionals searches upward for.
        /// </summary>
        public ConditionFocusTypes FocusOrigin;
		public GameplayCommon.CoreTypes FocusCoreType = GameplayCommon.CoreTypes.ABILITY;

		/// <summary>
		/// Display cache filled by UpdateConditionText. ConditionRequirementsString reads these
		/// fields directly, so they are empty there until one of the VarID, VarOP or VarVal getters
		/// has run.
		/// </summary>
		private string _varID;
		private string _varOP;
		private string _varVal;
        private BridaRioConfig _editorConfig;
		
		public string DisplayName
		{
			get
			{
				return ConditionRequirementsString ();
			}
		}

		public bool Collapsed { get; set; }

		/// <summary>
		/// Each of these getters refreshes all three cached strings whenever its own one is empty.
		/// A STRING condition with an empty StringValue therefore recomputes on every VarVal read.
		/// </summary>
		public string VarOP
		{
			get
			{
				if(string.IsNullOrEmpty(_varOP))
				{
					UpdateConditionText();
				}
				return _varOP;
			}
		}

		public string VarID 
		{
			get
			{
				if(string.IsNullOrEmpty(_varID))
				{
					UpdateConditionText();
				}
				return _varID;
			}
		}

		public string VarVal 
		{
			get
			{
				if(string.IsNullOrEmpty(_varVal))
				{
					UpdateConditionText();
				}
				return _varVal;
			}
		}


		public bool Check(IConditional source, string id, string op, Variables.ComparisonTypes comparisonType)
		{
			if (source == null)
            {
	            return false;
            }

			// A wrong core type fails outright, before ExpectedOutcome is applied, so an inverted
			// condition does not pass on a mismatched source.
			if (source.CoreType != FocusCoreType && FocusCoreType != GameplayCommon.CoreTypes.NONE)
			{
				Debug.LogError("Condition failed because source ("+ source.CoreType+") was not correct core type ("+FocusCoreType+")!");
				return false;
			}

			Variables.ComparisonTypeWrapper actualValue = source.GetVariable(comparisonType, id);
		   
			Variables.ComparisonTypeWrapper required = GetValueFromComparisonType(comparisonType);    
	 
			return Variables.Compare(actualValue, required, op) == ExpectedOutcome;
		}

		public bool Check(IConditional source)
		{
			if (source == null)
			{
				return false;
			}

			if (source.CoreType != FocusCoreType && FocusCoreType != GameplayCommon.CoreTypes.NONE)
			{
				Debug.LogError("Condition failed because source (" + source.CoreType + ") was not correct core type (" + FocusCoreType + ")!");
				return false;
			}

			Variables.ComparisonTypes comparisonType = (Variables.ComparisonTypes)VariableComparisonIndex;
			string VarID =  Variables.GetVariableByIndexAndType(VariableIDIndex, comparisonType);
			string VarOP =  Variables.GetOperatorByIndex(VariableOperatorIndex, comparisonType);

			Variables.ComparisonTypeWrapper actualValue = source.GetVariable(comparisonType, VarID);
		 
			Variables.ComparisonTypeWrapper required = GetValueFromComparisonType(comparisonType);    
	 
			return Variables.Compare(actualValue, required, VarOP) == ExpectedOutcome;
		}


	    /// <summary>
	    /// For CONDITIONAL and SOURCE, the object is replaced by its nearest ancestor of
	    /// conditionalType when it is not already that type. If no such ancestor exists, the null
	    /// is added to the list and Check then fails on it. The two target cases return the lists
	    /// the conditional supplies, and any other focus type gives an empty list.
	    /// </summary>
	    public static List<IConditional> GetFocusConditionals(IConditional conditional, ConditionFocusTypes focusType, GameplayCommon.CoreTypes conditionalType, IConditional source)
	    {
	        List<IConditional> conditionals = new List<IConditional>();
	        switch (focusType)
	        {
	            case ConditionFocusTypes.CONDITIONAL:
	            {
	                if (conditional.CoreType != conditionalType)
	                {
	                    conditional = Trigger.SearchUpwards(conditional, conditionalType);
	                }
	                conditionals.Add(conditional);
	                break;
	            }
	            case ConditionFocusTypes.CONDITIONAL_TARGETS:
	            {
	                conditionals = conditional.GetTargets();
	                break;
	            }
	            case ConditionFocusTypes.SOURCE:
	            {
	                if (source.CoreType != conditionalType)
	                {
	                    source = Trigger.SearchUpwards(source, conditionalType);
	                }
	                conditionals.Add(source);
	                break;
	            }
	            case ConditionFocusTypes.CONDITIONAL_IMMEDIATE_TARGETS:
	            {
	                conditionals = conditional.GetLastImmediateTargets();
	                break;
	            }
	        }
	        return conditionals;
	    }
	 
		/// <summary>
		/// Variant that takes a prepared list, used only for CONDITIONAL_IMMEDIATE_TARGETS
		/// conditions. A null or empty conditions list passes. A list that holds only null entries
		/// returns false for both logic types, because result never leaves its starting value.
		/// </summary>
		public static bool CheckAll(IConditional conditional, List<IConditional> conditionals, List<Condition> conditions, LogicTypes logicType, IConditional source)
		{
		    if (conditions == null || conditions.Count == 0)
		    {
		        return true;
		    }
     
		    // if it's an and and it starts as true, we'll iterate through until we find one false - so it'll start as true
		    // if it's an or and it starts as false, we'll iterate through until we find one true - so it'll start as false
		    bool result = false;
		    for (int i = 0; i < conditions.Count; i++)
		    {
		        Condition condition = conditions[i];

			  if(condition == null)
			     continue;
            
		        bool hasPassed = false;

		        List<IConditional> focusConditionals = conditionals;
		        if (condition.FocusOrigin != ConditionFocusTypes.CONDITIONAL_IMMEDIATE_TARGETS)
		        {
		            focusConditionals = GetFocusConditionals(conditional, condition.FocusOrigin, condition.FocusCoreType,
		                source);
		        }

		        // A condition passes only if every focus conditional passes. The loop stops at the
		        // first failure, and an empty focus list leaves hasPassed false.
		        foreach (IConditional c in focusConditionals)
		        {	      
		            hasPassed = condition.Check(c);
		            if (!hasPassed)
		            {
		                break;
		            }
		        }

		        // hasPassed already includes ExpectedOutcome through Check, so a condition
		        // counts as met here when Check returned true.
		        bool shouldPass = true;
		        // For AND, result tracks the latest condition and the check below stops at the
		        // first failure, so [pass, fail, pass] returns false after the second entry. For
		        // OR, the first passing condition returns true at once; if none passes, result
		        // stays false.
		        switch (logicType)
		        {
		            case LogicTypes.AND:
		                result = (hasPassed == shouldPass);
		                break;

		            case LogicTypes.OR:
		                if (hasPassed == shouldPass)
		                {
		                    return true;
		                }
		                break;
		        }
		        if (!result && logicType == LogicTypes.AND)
		        {
		            break;
		        }
		    }
		 
		    return result;
		}   

		/// <summary>
		/// Same evaluation, but the focus conditionals always come from GetFocusConditionals. AND
		/// returns false at the first failure and OR returns true at the first pass. If the loop
		/// finishes, AND gives true and OR gives false, so a list of only nulls gives true for AND.
		/// </summary>
		public static bool CheckAll(IConditional conditional, List<Condition> conditions, LogicTypes logicType, IConditional source)
		{
			if(conditions == null || conditions.Count == 0)
			{
				return true;
			}
			for(int i=0; i < conditions.Count; i++)
			{
				Condition condition = conditions[i];
				if (condition == null)
					continue;
				bool hasPassed = false;
				foreach (IConditional c in GetFocusConditionals(conditional, condition.FocusOrigin, condition.FocusCoreType, source))
				{
					hasPassed = condition.Check(c);
					if (!hasPassed)
					{
						break;
					}
				}
				switch (logicType)
				{
					case Condition.LogicTypes.AND:
						if (!hasPassed)
						{
							return false;
						}
						break;

					case Condition.LogicTypes.OR:
						if (hasPassed)
						{
							return true;
						}
						break;
				}
			}
			return logicType == Condition.LogicTypes.AND;
		}

		/// <summary>
		/// BOOL is true only for exactly "true", which is case-sensitive. FLOAT and PERCENTAGE use
		/// Convert with the invariant culture, INT with the current culture: null yields 0 and
		/// malformed text throws FormatException.
		/// </summary>
		public void ConvertStringToValues(string s, Variables.ComparisonTypes comparisonType)
		{	
		   // ENUM, STRING and LIST keep the text exactly as given, and NONE changes nothing. The
		   // display cache is not refreshed here.
		   switch(comparisonType)
		   {
			   	case Variables.ComparisonTypes.BOOL:
			        BoolValue = s == "true" ? true : false;
			   		break;

		       case Variables.ComparisonTypes.ENUM:
				   this.EnumValue = s;
				        break;
					
			   case Variables.ComparisonTypes.STRING:
				        this.StringValue = s;
						break;

			   case Variables.ComparisonTypes.FLOAT:
			        this.FloatValue = System.Convert.ToSingle(s, System.Globalization.CultureInfo.InvariantCulture);
					break;

			   case Variables.ComparisonTypes.PERCENTAGE:
					this.PercentageValue = System.Convert.ToSingle(s, System.Globalization.CultureInfo.InvariantCulture);
					break;

			   case Variables.ComparisonTypes.INT:
				   IntValue = System.Convert.ToInt32(s);
						break;

				case Variables.ComparisonTypes.LIST:
						ListValue = s;
						break;
			}                                                                                                                                                              
		}
 
		/// <summary>
		/// Besides building the label, this sets GUI.color to green for PASS or red for FAIL, and
		/// that colour stays in effect for the IMGUI drawing that follows. A NONE comparison yields
		/// "PASS  ALWAYS".
		/// </summary>
		private string ConditionRequirementsString()
		{
			string text = string.Empty;
	   
			if (this.ExpectedOutcome)
			{
				GUI.color = Color.green;
				text += "PASS";
			}
			else
			{
				GUI.color = Color.red;
				text += "FAIL";
			}

			Variables.ComparisonTypes comparisonType = (Variables.ComparisonTypes)VariableComparisonIndex;
			switch (comparisonType)
			{
					case Variables.ComparisonTypes.NONE:
						text += "  ALWAYS";
						return text;

		        default:
		        {
			    	
		        }
		        break;
			}

		       
			text += "  when  ";
	 
			string value = this._varVal;
			// Values longer than 12 characters are cut to their first 9 characters plus "...", so
			// a 20-character value becomes 12 characters long.
			if (!string.IsNullOrEmpty(value) && value.Length > 12)
			{
				value = value.Substring(0, 9) + "...";
			}

			text = text + "( " + this.FocusOrigin + " . " + this.FocusCoreType + " . " + _varID + "  " + _varOP + "  " + value + " )";

			return text;
		}
	 
		
		public string GetText()
		{
			return ConditionRequirementsString();
		}

		public bool Render()
		{
			// Nothing to render for now...
			bool changed = false;
		 
			return changed;
		}
		
		
		private void UpdateConditionText()
		{
			Variables.ComparisonTypes comparisonType = (Variables.ComparisonTypes)VariableComparisonIndex;
			_varID = Variables.GetVariableByIndexAndType(VariableIDIndex, comparisonType);
			_varOP = Variables.GetOperatorByIndex(VariableOperatorIndex, comparisonType);
     
			switch(comparisonType)
			{
				case Variables.ComparisonTypes.BOOL:
					_varVal = BoolValue.ToString();
					break;

				case Variables.ComparisonTypes.ENUM:
					Variables.EnumTypes enumType = (Variables.EnumTypes)VariableIDIndex;
					// This overwrites EnumValue, the field that Check compares against. Once this
					// has run, the required enum value therefore comes from EnumValueIndex.
					this.EnumValue = Variables.GetEnumByIndex(this.EnumValueIndex, enumType);
					_varVal = this.EnumValue;
					break;

				case Variables.ComparisonTypes.FLOAT:
					_varVal = FloatValue.ToString();
					break;

				case Variables.ComparisonTypes.PERCENTAGE:
					// PercentageValue is a fraction: 0.25 shows as "25%", followed by " max_" and
					// the variable id.
					_varVal = (PercentageValue * 100).ToString() + "%" + " max_" + _varID;
					break;

				case Variables.ComparisonTypes.INT:
					_varVal = IntValue.ToString();
					break;

				case Variables.ComparisonTypes.STRING:
					_varVal =StringValue;
					break;

				case Variables.ComparisonTypes.LIST:
					_varVal = ListValue;
					break;
			}
		}
	 
		private bool BoolButton(bool v)
		{
			return v;
		}
 

	    /// <summary>
	    /// Starts from a fresh wrapper and sets only the member for the given type, with PERCENTAGE
	    /// sharing F with FLOAT. For NONE, only ComparisonType is set.
	    /// </summary>
	    private Variables.ComparisonTypeWrapper GetValueFromComparisonType(Variables.ComparisonTypes comparisonType)
	    {
	        Variables.ComparisonTypeWrapper value = new Variables.ComparisonTypeWrapper();
	        switch (comparisonType)
	        {
	            case Variables.ComparisonTypes.BOOL:
	                value.B = BoolValue;
	                break;

	            case Variables.ComparisonTypes.ENUM:
	                value.S = EnumValue;
	                break;

	            case Variables.ComparisonTypes.FLOAT:
	                value.F = FloatValue;
	                break;

	            case Variables.ComparisonTypes.PERCENTAGE:
	                value.F = PercentageValue;
	                break;

	            case Variables.ComparisonTypes.INT:
	                value.I = IntValue;
	                break;

	            case Variables.ComparisonTypes.STRING:
	                value.S = StringValue;
	                break;

	            case Variables.ComparisonTypes.LIST:
	                value.S = ListValue;
	                break;
	        }
	        value.ComparisonType = comparisonType;
	        return value;
	    }
	}
}
