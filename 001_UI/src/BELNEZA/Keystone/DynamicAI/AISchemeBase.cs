using UnityEngine;


namespace BELNEZA.Keystone.DynamicAI
{
	/// <summary>
	/// Abstract base class that handles the notion of generating an individual 'score' for selecting a new Interest.
	/// </summary>
	public abstract class AISchemeBase
	{
		/// <summary>
		/// Returning false leaves the scheme out of both the sum and the divisor in the average.
		/// </summary>
		public virtual bool CanEvaluate(AIInterestBase source, AIInterestBase interest)
		{
			return true;
		}

		public abstract int Evaluate(AIInterestBase source, AIInterestBase interest);
	}
}
