/*
 * Scores a task's candidate interests with a weighting and picks the one whose score lies nearest
 * a target. A single candidate gets 100 without consulting the weighting. Two or more candidates
 * are each scored once, with duplicates skipped, and no candidates leave the table empty.
 */
using UnityEngine;

using System.Collections.Generic;
using System.Linq;

namespace BELNEZA.Keystone.DynamicAI
{
	/// <summary>
	/// Base class that houses the results from a given Task.
	/// </summary>
	public class AITaskResultBase
	{
		public AIInterestBase Source { get; private set; }
		public AIInterestBase[] Interests
		{
			get
			{
				return WeightedInterests.Keys.ToArray();
			}
		}
		public Dictionary<AIInterestBase, int> WeightedInterests { get; private set; } 
		public AIWeightingBase Weighting { get; private set; }

		public AITaskResultBase(AIInterestBase source, AIInterestBase[] interests, AIWeightingBase weighting)
		{
			WeightedInterests = new Dictionary<AIInterestBase, int>();
			// Setup is virtual and runs inside this constructor, so an override runs before the
			// body of any derived constructor.
			Setup(source, interests, weighting);
		}

		protected virtual void Setup(AIInterestBase source, AIInterestBase[] interests, AIWeightingBase weighting)
		{
			Source = source;
			Weighting = weighting;

			if (interests.Length == 1)
			{
				WeightedInterests.Add(interests[0], 100);

				return;
			}

			if (interests.Length > 1)
			{
				foreach (AIInterestBase interest in interests)
				{
					if (WeightedInterests.ContainsKey(interest))
					{
						continue;
					}

					WeightedInterests.Add(interest, weighting.GetWeighting(source, interest));
				}
			}
		}

		/// <summary>
		/// Gets the closest interest from the target weight.
		/// </summary>
		/// <returns>The closest interest.</returns>
		/// <param name="targetWeight">Target weight.</param>
		public T GetClosestInterest<T>(int targetWeight = 100) where T : AIInterestBase
		{
			if (WeightedInterests.Count == 0)
			{
				return default(T);
			}

			// Keeps whichever entry is strictly closer to the target, so on a tie the later entry
			// wins. For example, a target of 100 with A=80 and B=95 picks B. A type mismatch
			// returns null.
			AIInterestBase interest = WeightedInterests.Aggregate((arg1, arg2) => Mathf.Abs(arg1.Value - targetWeight) < Mathf.Abs(arg2.Value - targetWeight) ? arg1 : arg2).Key;

			return interest as T;
		}

		public virtual int AverageWeighting()
		{
			if (Interests.Length == 0)
			{
				return 0;
			}

			int weightings = 0;
			int count = 0;
			foreach (AIInterestBase interest in Interests)
			{
				// Asks the weighting again rather than reading the stored scores, so the average
				// can differ from them. Integer division truncates, so 50 and 51 give 50.
				weightings += Weighting.GetWeighting(Source, interest);
				count++;
			}

			return weightings / count;
		}
	}
}
