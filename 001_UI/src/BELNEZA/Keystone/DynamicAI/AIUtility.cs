using UnityEngine;

using System.Collections.Generic;

namespace BELNEZA.Keystone.DynamicAI
{
	/// <summary>
	/// Utility class for DynamicAI. Contains a generic Load method.
	/// </summary>
	public static class AIUtility
	{
		/// <summary>
		/// Loads the GameObjects attached to a given class T within a Resources directory. The class T must be attached to the GameObject at some point in the hierarchy.
		/// </summary>
		/// <param name="path">Path like Resources/{path}</param>
		/// <typeparam name="T">Class for which GameObjects to find</typeparam>
		public static List<T> Load<T>(string path)
		{
			// Loads every asset under Resources/{path}, subfolders included, and keeps only the
			// GameObjects that carry T on their root.
			Object[] objects = Resources.LoadAll(path);

			List<T> components = new List<T>();

			for (int i = 0; i < objects.Length; i++)
			{
				GameObject obj = objects[i] as GameObject;

				if (obj == null)
				{
					continue;
				}

				// Because T is unconstrained, an interface type works as well.
				T component = obj.GetComponent<T>();

				if (component == null)
				{
					continue;
				}

				components.Add(component);
			}

			return components;
		}
	}
}
