/// <summary>
/// A task result for targets that passes source, interests and weighting unchanged to the base
/// result.
/// </summary>
public class AITargetTaskResult : BELNEZA.Keystone.DynamicAI.AITaskResultBase
{
	public AITargetTaskResult(BELNEZA.Keystone.DynamicAI.AIInterestBase source, BELNEZA.Keystone.DynamicAI.AIInterestBase[] interests, BELNEZA.Keystone.DynamicAI.AIWeightingBase weighting) : base(source, interests, weighting)
	{
	}
}
