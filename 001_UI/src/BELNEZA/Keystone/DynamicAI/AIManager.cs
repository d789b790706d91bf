using UnityEngine;

using System.Collections.Generic;

namespace BELNEZA.Keystone.DynamicAI
{
	/// <summary>
	/// Singleton class that manages the repositories for AITasks and AIWeightings.
	///
	/// This is a core class that serves the foundations for utilizing the Keystone AI system.
	/// </summary>
	public class AIManager : MonoBehaviour
	{
		public static AIManager Instance { get; private set; }

		/// <summary>
		/// Only one component per concrete type is useful, since lookups return the first match.
		/// </summary>
		private List<AITaskBase> TaskRepository = new List<AITaskBase>();
		private List<AIWeightingBase> WeightingRepository = new List<AIWeightingBase>();

		public void Awake()
		{
			// The repositories fill during Awake, so callers that use Instance in their own Awake
			// may find it null or empty, depending on execution order.
			Instance = this;

			// Load everything up.
			LoadTasks();
			// Each load replaces the list wholesale, so a second Awake discards the earlier
			// contents.
			LoadWeightings();
		}

		/// <summary>
		/// Starts a new task by the given class type.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <returns>The task.</returns>
		/// <param name="source"></param>
		public AITaskResultBase StartTask<T>(AIInterestBase source) where T : AITaskBase
		{
			// Returns null when no prefab under the tasks path carries a component of type T.
			AITaskBase task = GetTask<T>();

			// In theory this should never be null.
			if (task == null)
			{
				return null;
			}

			return task.Run(source);
		}

		/// <summary>
		/// Finds a task by the given class type.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		public T GetTask<T>() where T : AITaskBase
		{
			for (int i = 0; i < TaskRepository.Count; i++)
			{
				AITaskBase task = TaskRepository[i];

				// This is an "is" check, so asking for a base type returns the first subclass
				// found, in the order Resources.LoadAll returns them.
				if (task is T)
				{
					return (task as T);
				}
			}

			return default(T);
		}

		/// <summary>
		/// Finds a weighting by the given class type.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		public T GetWeighting<T>() where T : AIWeightingBase
		{
			for (int i = 0; i < WeightingRepository.Count; i++)
			{
				AIWeightingBase weighting = WeightingRepository[i];

				if (weighting is T)
				{
					return (weighting as T);
				}
			}

			return default(T);
		}

		#region Load

		/// <summary>
		/// Loads all tasks from the Resources directory.
		/// </summary>
		private void LoadTasks()
		{
			TaskRepository = AIUtility.Load<AITaskBase>(AIConstants.AI_TASKS_PATH);
		}

		/// <summary>
		/// Loads all weightings from the Resources directory.
		/// </summary>
		private void LoadWeightings()
		{
			WeightingRepository = AIUtility.Load<AIWeightingBase>(AIConstants.AI_WEIGHTINGS_PATH);
		}

		#endregion
	}
}
