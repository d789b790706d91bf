/*
 * Builds an ability-choice result for an actor. GetInterests keeps the actor's ability controllers
 * that are both equipped and usable, in controller order. Run then wraps them with the manager's
 * AIAbilityWeighting so they can be scored.
 */
using UnityEngine;
using BELNEZA.Client.Gamedata;
using BELNEZA.Keystone.DynamicAI;
using System.Collections.Generic;
using System;

public class AIGetAbilityTask : AITaskBase
{
    public override AITaskResultBase Run(AIInterestBase source)
    {
        AIAbilityWeighting weighting = AIManager.Instance.GetWeighting<AIAbilityWeighting>();
        AIAbilityTaskResult r = new AIAbilityTaskResult(source, GetInterests(source), weighting);
        return r;
    }

    public override AIInterestBase[] GetInterests(AIInterestBase source)
    {
        AIActorInterest actor = source as AIActorInterest;
        List<AbilityController> abilities = new List<AbilityController>();

        for(int i = 0; i < actor.Actor.AbilityControllers.Count ; i++)
        {
            AbilityController controller = actor.Actor.AbilityControllers[i];
            // A controller must be both equipped and usable; one that fails either check never
            // reaches scoring.
            if(!actor.Actor.EquippedAbilities.Contains(controller)) { continue; }
            if(!controller.CanUse(actor.Actor)) { continue; }
            abilities.Add(controller);
        }

        return AIAbilityInterest.Convert(abilities.ToArray());
    }
}
