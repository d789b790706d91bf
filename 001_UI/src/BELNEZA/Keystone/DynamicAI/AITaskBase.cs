using UnityEngine;


namespace BELNEZA.Keystone.DynamicAI
{
	/// <summary>
	/// A single task requirement. Tasks facilitate the actual AI functionality, using an AIInterestBase as the base data source.
	/// Tasks are an essential part of the process of (1) searching for the closest interest based on the task's interest function,
	/// and (2) returning a list of results to be processed by its given Weighting parameter.
	///
	/// Tasks must be attached to a GameObject in a Scene.
	/// </summary>
	public abstract class AITaskBase : MonoBehaviour
	{
		/// <summary>
		/// Expected to build an AITaskResultBase from GetInterests and a weighting.
		/// </summary>
		public abstract AITaskResultBase Run(AIInterestBase source);
		
		/// <summary>
		/// Interests found for this source; the result assumes the array is not null.
		/// </summary>
		public abstract AIInterestBase[] GetInterests(AIInterestBase source);
	}
}
