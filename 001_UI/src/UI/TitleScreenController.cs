/*
 * Title screen window: Refresh, run from Start, shows the rating object for the kr locale, stops
 * music and ambience, and hides the login button. When the static autoLogin flag is set, it then
 * starts login with UpdateText as the callback that writes progress messages into LoadingText.
 */
using UnityEngine;
using UnityEngine.UI;
using BELNEZA.Keystone;
using BELNEZA.Keystone.UI;
using TMPro;
using BELNEZA;
using BELNEZA.Client;
using BELNEZA.Client.Model;

namespace UI
{
    public class TitleScreenController : WindowController
    {    
        /// <summary>
        /// Static, so every title screen instance shares one value, which persists between windows.
        /// </summary>
        public static bool autoLogin = false;

        public TextMeshProUGUI LoadingText;

        public GameObject LoginButton;

        public GameObject Rating;

        protected override void Start()
        {
            base.Start();
            this.Refresh();
        }
        
        public override void Refresh()
        {
            if (LocalizationManager.Locale == "kr"
                && Rating != null)
            {
                Rating.SetActive(true);
            }

            if (AudioManager.Instance)
            {
                AudioManager.Instance.StopMusic();
                AudioManager.Instance.StopAmbience();
            }

            base.Refresh();

            if(LoginButton != null)
            {
                LoginButton.SetActive(false);
            }

            if (autoLogin)
            {
                LoginManager.Instance.Login(new LoginManager.UpdateTitleText(this.UpdateText));
            }
        }

        public void OpenLoginDialog()
        {
            // Opens the login options prefab on the popup layer.
            WindowsManager.Instance.OpenWindow("UI/16.0_FTUE/16.2_LoginOptions", UILayer.POPUP);
        }

        public void UpdateText(string text)
        {
            if(LoadingText != null)
            {
                LoadingText.text = text;
            }
        }
    }
}
