/*
 * Holds the client version string as one static, writable field.
 */
namespace BELNEZA.Client
{
    public class AppVersion
    {
        public static string APP_VERSION = "v3.1.5";
    }
}
