using BELNEZA.Client;
using BELNEZA.Client.Model;
using BELNEZA.Client.Service;
using BELNEZA.Events;
using BELNEZA.Keystone.UI;

namespace UI
{
    /// <summary>
    /// Controller responsible for driving the guild info popup.
    /// </summary>
    public class GuildInfoPopupController : WindowController
    {
        /// <summary>
        /// Display for the guild information.
        /// </summary>
        public GuildInfoDisplayController GuildDisplay;

        /// <summary>
        /// Button to join guild.
        /// </summary>
        public ButtonBaseController JoinButton;

        /// <summary>
        /// Information about the guild.
        /// </summary>
        private Guild _guild;

        /// <summary>
        /// Invoked when a guild is joined.
        /// </summary>
        private System.Action<Guild> _onJoin;

        /// <summary>
        /// Initializes the instance.
        /// </summary>
        /// <param name="guild">Information about the guild.</param>
        /// <param name="onJoin">Invoked when a guild is joined.</param>
        public void Init(Guild guild, System.Action<Guild> onJoin)
        {
            _guild = guild;
            _onJoin = onJoin;
            GuildDisplay.Init(guild);

            // Without a join callback the popup is view-only.
            if (_onJoin == null)
            {
                JoinButton.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Invoked when the user clicks the guild join button. Attempts
        /// to join the guild and triggers the success callback on the main
        /// guild controller.
        /// </summary>
        public void OnClickJoin()
        {
            if (_onJoin == null)
            {
                return;
            }

            WindowsManager.ShowThrobber("default_throbber", true);
            ClientManager.Instance.GuildService.JoinGuild(_guild.ID, (err, res) =>
            {
                WindowsManager.HideThrobber("default_throbber", true);
                if (err != null)
                {
                    // FORBIDDEN is treated as the user already belonging to a guild; other errors
                    // show the server message.
                    if (err.statusCode == ClientErrorCodes.FORBIDDEN)
                    {
                        GuildMainController.UserAlreadyInGuild();
                    }
                    else
                    {
                        ClientErrorManager.ShowErrorMessage(err.message);
                    }

                    return;
                }

                // A success with no guild returned is taken as a join request pending approval, so
                // the popup stays open and an alert is shown.
                if (res != null && res.Guild != null)
                {
                    _onJoin.Invoke(res.Guild);
                    Close();
                }
                else
                {
                    Alert.Config alert = new Alert.Config
                    {
                        Title = LocalizationManager.Instance.Localize("ID_20_GUILDS_JOIN_REQUEST_HEADER"),
                        Message = LocalizationManager.Instance.Localize("ID_20_GUILDS_JOIN_REQUEST"),
                        UILayer = UILayer.POPUP
                    };
                    Alert.Show(alert);
                }
            });
        }
    }
}
