/// <summary>
/// A task result for abilities that passes source, interests and weighting unchanged to the base
/// result.
/// </summary>
public class AIAbilityTaskResult : BELNEZA.Keystone.DynamicAI.AITaskResultBase
{
	public AIAbilityTaskResult(BELNEZA.Keystone.DynamicAI.AIInterestBase source, BELNEZA.Keystone.DynamicAI.AIInterestBase[] interests, BELNEZA.Keystone.DynamicAI.AIWeightingBase weighting) : base(source, interests, weighting)
	{
	}
}
