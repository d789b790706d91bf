using Fizz;
using Fizz.Common;
using UnityEngine;

/// <summary>
/// Manages a connection to Fizz by automatically handling initialization.
/// </summary>
public class FizzManager : MonoBehaviour
{
    // Replace this with your own AppKey and AppSecret
    // These values can be found on the project dashboards page in the Fizz Developer portal
    static string APP_ID = "YOUR_FIZZ_APP_ID";
    static string APP_SECRET = "YOUR_FIZZ_APP_SECRET";

    // The actual FizzClient instance that is used to interact with Fizz
    static readonly IFizzClient _client = new FizzClient(APP_ID, APP_SECRET);

    /// <summary>
    /// Get the running instance of Fizz
    /// </summary>
    public static IFizzClient FizzClient
    {
        get { return _client; }
    }


    /// <summary>
    /// Unity calls this once per frame while the component is enabled; the client is pumped only
    /// here, so without one active FizzManager in the scene its callbacks never run.
    /// </summary>
    void Update()
    {
        _client.Update();
    }

    /// <summary>
    /// Opens Fizz and associates a UserId with the channel
    /// </summary>
    public static void Open(string userId)
    {
        // Connection runs asynchronously; the callback gets a null exception on success.
        _client.Open(userId, LocalizationManager.Locale, FizzServices.Analytics, ex =>
        {
            if (ex != null)
            {
                FizzLogger.E("Failed to connect: " + ex.Message);
            }
            else
            {
                // Version tags are set only after a successful open.
                _client.Ingestion.BuildVersion = BELNEZA.Client.AppVersion.APP_VERSION;
                _client.Ingestion.CustomDimesion01 = $"{BuildInfo.Number}";
            }
        });
    }

    void OnApplicationQuit()
    {
        // Close is asynchronous, and failures are only logged.
        _client.Close(ex =>
        {
            if (ex != null)
            {
                FizzLogger.E("Failed to close: " + ex.Message);
            }
        });
    }
}
