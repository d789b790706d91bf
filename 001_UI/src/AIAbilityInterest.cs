/*
 * Wraps an AbilityController as a dynamic AI interest, so that abilities can be handed to the AI
 * alongside other interests.
 */
using System;

public class AIAbilityInterest : BELNEZA.Keystone.DynamicAI.AIInterestBase
{
	public AIAbilityInterest(AbilityController ability)
	{
		this.Ability = ability;
	}

	public AbilityController Ability
	{
		get;
		private set;
	}

	/// <summary>
	/// Builds an array of the same length with one new wrapper per ability at the same index; an
	/// empty input gives an empty result.
	/// </summary>
	public static AIAbilityInterest[] Convert(AbilityController[] abilities)
	{
		var result = new AIAbilityInterest[abilities.Length];
		for (int i = 0; i < abilities.Length; ++i)
		{
			result[i] = new AIAbilityInterest(abilities[i]);
		}
		return result;
	}
	
	public override string ToString()
	{
		return string.Format("[AIAbilityInterest: Ability={0}]", Ability);
	}
}
