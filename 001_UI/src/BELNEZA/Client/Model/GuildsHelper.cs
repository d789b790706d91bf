/*
 * Turns a guild user status into display text by localizing "ID_GUILD_USER_STATUS_" followed by
 * the enum's name.
 */
namespace BELNEZA.Client.Model
{
    public class GuildsHelper
    {
        public static string GetLocalizedGuildUserStatus(GuildUserStatus status)
        {
            var localizationKey = "ID_GUILD_USER_STATUS_" + status.ToString();
            return LocalizationManager.Instance.Localize(localizationKey);
        }
    }
}
