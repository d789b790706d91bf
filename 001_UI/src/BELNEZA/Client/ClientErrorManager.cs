/*
 * Shows localized error popups and runs a shutdown of the client connection on fatal errors.
 * HandleFatalError uses a static flag so that only one fatal error is handled at a time. It counts
 * each fatal error it handles; from the third one on, it shows a throbber and waits 15 seconds
 * before the teardown, and before that it tears down at once. The popup's button calls
 * OnConfirmQuit, which clears the flag, closes windows on four UI layers and goes back to, or
 * refreshes, the title screen. HandleError sends server responses with status 500 or higher to the
 * fatal path and ignores all others.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using BELNEZA.Keystone.UI;
using BELNEZA.FTE;

namespace BELNEZA.Client
{
    public class ClientErrorManager : MonoBehaviour
    {
        /// <summary>
        /// While true, every further HandleFatalError call returns at once. Only OnConfirmQuit sets
        /// it back to false.
        /// </summary>
        public static bool FatalErrorActive = false;
        /// <summary>
        /// Counts fatal errors handled since the last ResetErrorCounter. OnConfirmQuit does not
        /// lower it, so repeated fatal errors add up across reconnects.
        /// </summary>
        private static int _errorsReceived = 0;

        public ClientErrorManager()
        {
        }

        /// <summary>
        /// After this, the next fatal errors are again handled at once, until the count reaches 3
        /// again.
        /// </summary>
        public static void ResetErrorCounter()
        {
            _errorsReceived = 0;
        }

        public static void HandleFatalError(string message)
        {
            if (FatalErrorActive)
            {
                return;
            }
            _errorsReceived++;
            FatalErrorActive = true;
            // The popup is raised first and its button is wired to OnConfirmQuit. The connection
            // teardown and the reset of authentication and FTUE state follow in the same call.
            Action handleError = delegate() {
                ClientErrorManager.ShowErrorMessage("ID_GLOBAL_ERROR", message, "ID_BUTTON_CONTINUE", new Action(ClientErrorManager.OnConfirmQuit));
                ClientManager.Instance.Disconnect(false);
                ClientManager.Instance.Close();
                ClientManager.Instance.StopHeartbeat();
                if (ClientManager.Instance.Client != null)
                {
                    ClientManager.Instance.Client.CancelPendingRequests();
                }
                ClientManager.Instance.StopRequestTimer();
                if (AuthenticationManager.Instance != null)
                {
                    AuthenticationManager.Instance.initialized = false;
                }
                if (FtueManager.Instance != null)
                {
                    FtueManager.Instance.Destroy();
                }
            };
            // Example: with the counter at 2, a new fatal error makes it 3, so the throbber shows
            // for 15 seconds before handleError runs. The first and second errors run it at once.
            // FatalErrorActive stays true during the wait, so errors arriving in that time are
            // dropped.
            if (_errorsReceived >= 3)
            {
                WindowsManager.ShowThrobber("server_throbber", true);
                GameplayUtility.Delay(null, 15f, () => {	
                    WindowsManager.HideThrobber("server_throbber", true);	
                    if (handleError != null)	
                    {	
                        handleError();	
                    }});
            }
            else
            {
                handleError();
            }
        }

        public static void ShowErrorMessage(string message)
        {
            // The button's action is empty, so closing this popup leaves FatalErrorActive and the
            // connection untouched.
            ClientErrorManager.ShowErrorMessage("ID_GLOBAL_ERROR", message, "ID_BUTTON_CONTINUE", delegate() {});
        }

        public static void ShowQuitGameMessage()
        {
            ClientErrorManager.ShowErrorMessage("ID_FORCEQUIT_TITLE", "ID_FORCEQUIT_MESSAGE", "ID_QUITGAME_QUIT", delegate()
            {
                // Kill ends the process at once, without normal application shutdown.
                System.Diagnostics.Process.GetCurrentProcess().Kill();
            });
        }

        /// <summary>
        /// Title, message and button text are all passed through localization. The alert has no
        /// close button and a single button whose action is the given callback.
        /// </summary>
        private static void ShowErrorMessage(string title, string message, string button, Action callback)
        {
            var localizedTitle = LocalizationManager.Instance.Localize(title);
            var localizedMessage = LocalizationManager.Instance.Localize(message);
            var localizedButton = LocalizationManager.Instance.Localize(button);
            var config = new Alert.Config {
                Title = localizedTitle,
                Message = localizedMessage,
                ShowClose = false,
                WindowActions = new List<Action>{callback},
                ButtonInfo = new List<string>{localizedButton},
                PrefabName = "UI/Windows/GenericPopupDialogue"
            };
            Alert.Show(config);
        }

        public static void OnConfirmQuit()
        {
            AuthenticateAndroid.checkSignInDeclined = false;
            // Clearing the flag lets the next HandleFatalError call be processed again.
            FatalErrorActive = false;
            if (WindowsManager.Instance != null)
            {
                WindowsManager.Instance.CloseAllWindows(UILayer.POPUP);
                WindowsManager.Instance.CloseAllWindows(UILayer.OVERLAY);
                WindowsManager.Instance.CloseAllWindows(UILayer.DIALOGUE);
                WindowsManager.Instance.CloseAllWindows(UILayer.SCREEN);
            }
            if (GameModeManager.Instance != null)
            {
                // Off the title screen, the mode is switched to it. Already on it, autoLogin is
                // set and Refresh is sent to the mode object; DontRequireReceiver means no error
                // if that object has no Refresh method.
                if (GameModeManager.Instance.CurrentModeType != GameModeManager.GameModeType.TitleScreenMode)
                {
                    GameModeManager.Instance.SetMode(GameModeManager.GameModeType.TitleScreenMode, null, null, true);
                }
                else
                {
                    global::UI.TitleScreenController.autoLogin = true;
                    GameModeManager.Instance.GameModeObject.SendMessage("Refresh", SendMessageOptions.DontRequireReceiver);
                }
            }
            else
            {
                // With no mode manager, only the autoLogin flag is set, so no screen change
                // happens here.
                global::UI.TitleScreenController.autoLogin = true;
            }
            if (ChatManager.Instance != null)
            {
                ChatManager.Instance.ResetChatConnection();
            }
        }

        public static void HandleError(string msg)
        {
            // Noop.
        }

        public static void HandleError(ResponseError res)
        {
            // Statuses of 500 and above go to the fatal path. Lower ones reach the no-op string
            // overload, so a 403 response produces no popup from this method.
            if (res.statusCode >= 500)
            {
                ClientErrorManager.HandleFatalError(res.message);
            } else
            {
                ClientErrorManager.HandleError(res.message);
            }
        }
    }
}
