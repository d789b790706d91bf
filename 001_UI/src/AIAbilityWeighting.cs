/*
 * Scores an ability interest by handing the configured AIAbilityScheme array to the base
 * EnumerateSchemes.
 */
using UnityEngine;
using BELNEZA.Keystone.DynamicAI;

public class AIAbilityWeighting : AIWeightingBase
{
    public AIAbilityScheme[] Schemes = new AIAbilityScheme[0]; 

    public override int GetWeighting(AIInterestBase source, AIInterestBase interest)
    {
        return EnumerateSchemes(Schemes, source, interest);
    }
}
