/*
 * Finds a particle object by exact name, skipping empty slots; returns null when none matches.
 */
using UnityEngine;

public class ParticleLibrary : MonoBehaviour
{
	public GameObject[] ParticleList;

	public GameObject GetParticle(string id)
	{
		for (int i = 0; i < ParticleList.Length; i++)
		{
			if (ParticleList[i] == null || ParticleList[i].name != id)
				continue;

			return ParticleList[i];
		}

		return null;
	}
}
