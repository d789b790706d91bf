/*
 * Scores a target interest by handing the configured AITargetScheme array to the base
 * EnumerateSchemes.
 */
using UnityEngine;
using BELNEZA.Keystone.DynamicAI;

public class AITargetWeighting : AIWeightingBase
{
    public AITargetScheme[] Schemes = new AITargetScheme[0];

    public override int GetWeighting(AIInterestBase source, AIInterestBase interest)
    {
        return EnumerateSchemes(Schemes, source, interest);
    }
}
