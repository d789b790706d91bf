/*
 * Wraps an ActorController as a dynamic AI interest, the actor counterpart of the ability
 * interest.
 */
using System;

public class AIActorInterest : BELNEZA.Keystone.DynamicAI.AIInterestBase
{
	public AIActorInterest(ActorController actor)
	{
		this.Actor = actor;
	}

	public ActorController Actor
	{
		get;
		private set;
	}

	/// <summary>
	/// Creates one wrapper per actor at the matching index, so the result has the same length and
	/// order as the input.
	/// </summary>
	public static AIActorInterest[] Convert(ActorController[] actors)
	{
		var result = new AIActorInterest[actors.Length];
		for (int i = 0; i < actors.Length; ++i)
		{
			result[i] = new AIActorInterest(actors[i]);
		}
		return result;
	}
	
	public override string ToString()
	{
		return string.Format("[AIActorInterest: Actor={0}]", Actor);
	}
}
