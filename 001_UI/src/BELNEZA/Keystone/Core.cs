/*
 * Sets up a persistent root: Awake keeps this GameObject across scene loads and attaches the
 * game's manager components to it.
 */
using UnityEngine;

namespace BELNEZA.Keystone
{
	/// <summary>
	/// Initializes core game objects
	/// </summary>
	public class Core : MonoBehaviour
	{
		void Awake()
		{
			// Done first, so each manager added below lives on this object and survives scene
			// changes too.
			DontDestroyOnLoad(gameObject);

            gameObject.AddComponent<AssetManager>();
            gameObject.AddComponent<AuthenticateAndroid>();
            gameObject.AddComponent<BELNEZA.Client.ClientManager>();
            gameObject.AddComponent<BELNEZA.Client.GamedataManager>();
            gameObject.AddComponent<BELNEZA.Telemetry.TelemetryManager>();
            gameObject.AddComponent<CampaignManager>();
            gameObject.AddComponent<CharacterManager>();            
			gameObject.AddComponent<MainThreadManager>();            
			gameObject.AddComponent<PerformanceStats>();            
			gameObject.AddComponent<LocalizationManager>();            
		}
	}
}
