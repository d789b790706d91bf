using UnityEngine;


namespace BELNEZA.Keystone.DynamicAI
{
	/// <summary>
	/// Abtract base class that finalizes a score for a given Interest.
	/// 
	/// Scores range from 0-100. 
	/// </summary>
	public abstract class AIWeightingBase : MonoBehaviour
	{
		/// <summary>
		/// The upper bound is inclusive, because 1 is added below for the int overload of
		/// Random.Range.
		/// </summary>
		public int HighVariance = 1;
		public int LowVariance = -1;

		/// <summary>
		/// Generates a score for a given Interest based on its Schemes.
		/// </summary>
		/// <returns>The weighting.</returns>
		/// <param name="source">Source.</param>
		/// <param name="interest">Interest.</param>
		public virtual int EnumerateSchemes(AISchemeBase[] schemes, AIInterestBase source, AIInterestBase interest)
		{
			int schemeCount = 0;
			int totalScore = 0;

			foreach (AISchemeBase scheme in schemes)
			{
				if (!scheme.CanEvaluate(source, interest))
				{
					continue;
				}

				totalScore += scheme.Evaluate(source, interest);
				schemeCount++;
			}

			// When every scheme is skipped, the result is 0 and no variance is added.
			if (schemeCount == 0)
			{
				return 0;
			}

			// Average, plus jitter in [Low, High], clamped to 0..100. For example, scores 40 and
			// 61 average to 50, and with jitter +1 give 51.
			return Mathf.Clamp((totalScore / schemeCount) + Random.Range(LowVariance, HighVariance + 1), 0, 100);
		}

		public abstract int GetWeighting(AIInterestBase source, AIInterestBase interest);
	}
}
