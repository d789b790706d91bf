using UnityEngine;
using BELNEZA.Client.Gamedata;
using System.Linq;
using BELNEZA.Keystone.DynamicAI;

public class AIGetTargetTask : AITaskBase
{
    public override AITaskResultBase Run(AIInterestBase source)
    {
        AITargetWeighting weighting = AIManager.Instance.GetWeighting<AITargetWeighting>();
        AITargetTaskResult r = new AITargetTaskResult(source, GetInterests(source), weighting);
        return r;
    }

    public override AIInterestBase[] GetInterests(AIInterestBase source)
    {
        AIAbilityInterest abilityInterest = source as AIAbilityInterest;
        // Candidates are the whole faction for the ability, passed straight through without
        // filtering.
        ActorController[] controllers = abilityInterest.Ability.Actor.GetActorsOfFaction(abilityInterest.Ability.AbilityFactionType, true).ToArray();
        // Do not use "GetAbilityControllers" since we technically also want to get dead people so we can do stat checks on them.
        return AIActorInterest.Convert(controllers);
    }
}
