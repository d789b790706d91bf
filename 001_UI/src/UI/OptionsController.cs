/*
 * Drives the options window's three tabs (account, VIP, options): SetMode stores the tab and
 * RefreshMode toggles the panels, tab buttons and Android sign-in widgets to match. Awake loads
 * the nickname, volume sliders and graphics selector from SettingsManager and PlayerGFXLevel, sets
 * up the Helpshift support SDK and builds the version label. Start selects the account tab, fills
 * the level and XP bar, and subscribes RefreshMode to ACCOUNT_UPDATED. Slider handlers write
 * volumes straight into the shared settings and push them to AudioManager, while OnDestroy
 * unsubscribes, saves the options and applies the chosen graphics level. Other handlers open
 * legal, community and support pages, play the intro movie or toggle Google Play Games sign-in.
 */
using UnityEngine;
using Facebook.Unity;
using UnityEngine.UI;
using UI;
using BELNEZA;
using BELNEZA.Keystone;
using BELNEZA.Events;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client;
using BELNEZA.Client.Model;
using BELNEZA.Keystone.UI;
using static BELNEZA.AssetManager;

using TMPro;

using System;
using System.Collections.Generic;
using Helpshift;

namespace UI
{
    [Serializable]
    public class OptionsController : WindowController
    {
        /// <summary>
        /// Values 0 to 2 order the tabs, so the default value of mode is ACCOUNT even before Start
        /// sets it explicitly.
        /// </summary>
        public enum OptionsMode
        {
            ACCOUNT = 0,
            VIP = 1,
            OPTIONS = 2
        };

        /// <summary>
        /// Fetched in Awake; OpenFAQ and OpenContact do nothing while it is null.
        /// </summary>
        private HelpshiftSdk help;

        public GameObject accountObject;
        public GameObject vipObject;
        public GameObject optionsObject;

        public GameObject notSignedIn_iOS;
        public GameObject signedIn_iOS;
        public GameObject notSignedIn_Android;
        public GameObject signedIn_Android;

        public ButtonBaseController accountButton;
        public ButtonBaseController vipButton;
        public ButtonBaseController optionsButton;

        /// <summary>
        /// Assigned only in SetMode, which redraws right after storing it, because RefreshMode
        /// switches on this value.
        /// </summary>
        private OptionsMode mode;

		public	Slider				musicSlider;
        public  Slider              sfxSlider;
        public  Slider              ambienceSlider;

        public ArrowListSelectorWidget GFXSelector;

        private GameObject facebookLogout;

		public TextController		userName;
		public TextMeshProUGUI		Level;
	    public ProgressBarWidgetController XpBar;
        public Image                ProfileImage;
        public GameObject           Rating;

	    /// <summary>
	    /// Found under the Android signed-out and signed-in objects in Awake; RefreshMode resets
	    /// the sign-in button to IDLE whenever it shows the signed-out state.
	    /// </summary>
	    private ButtonBaseController _androidSignInButton; 
		private ButtonBaseController _androidDisconnectButton;

        [SerializeField]
        public TextMeshProUGUI version;

        protected override void Awake()
        {
            base.Awake();
            help = HelpshiftSdk.getInstance();
            // The user identifier passed to Helpshift is the account ID with a fixed suffix
            // appended.
            help.setUserIdentifier(ClientManager.Instance.User.Id + "_rouge");
            // Builds configMap once here; OpenFAQ and OpenContact rebuild it before each use so
            // the metadata reflects the current user stats.
            PrepareConfig();

            userName.text = ClientManager.Instance.User.Nickname;

            musicSlider.value = SettingsManager.Instance.Settings.Options.musicVol;
            sfxSlider.value = SettingsManager.Instance.Settings.Options.sfxVol;
            ambienceSlider.value = SettingsManager.Instance.Settings.Options.ambienceVol;

            // Loads the stored graphics level that the loop below uses to position the selector.
            PlayerGFXLevel.Load();

            // Labels are added in reverse order: with 3 settings, index 0 gets ID_18_1_GRAPHICS_2
            // and index 2 gets ID_18_1_GRAPHICS_0, while the selector index itself is what gets
            // stored as the level.
            List<string> gfxOptions = new List<string>();
            for (int i = 0; i < PlayerGFXLevel.NumPlayerGFXLevelSettings; i++)
            {
                gfxOptions.Add(LocalizationManager.Instance.Localize("ID_18_1_GRAPHICS_" + (PlayerGFXLevel.NumPlayerGFXLevelSettings - i - 1)));
            }

            GFXSelector.Init(gfxOptions);

            // The selector is stepped with its next arrow from its post-Init index until it
            // reaches the saved level; for example, level 2 from index 0 takes two clicks.
            while (GFXSelector.GetCurrentIndex() < PlayerGFXLevel.CurrentPlayerGFXLevel)
            {
                GFXSelector.NextArrowClicked();
            }

            if (notSignedIn_Android != null)
            {
                _androidSignInButton = notSignedIn_Android.GetComponentInChildren<ButtonBaseController>();
            }

            if (signedIn_Android != null)
            {
                _androidDisconnectButton = signedIn_Android.GetComponentInChildren<ButtonBaseController>();
            }

            SetVersionString();
        }

        /// <summary>
        /// PrepareConfig replaces this with a new dictionary on every call, so its Add calls never
        /// meet duplicate keys.
        /// </summary>
        private Dictionary<String, object> configMap = new Dictionary<String, object>();

        public OptionsController()
        {
            
        }

        void Start()
        {
            // The rating object is shown only when the locale is kr and the object is assigned.
            if (LocalizationManager.Locale == "kr"
                && Rating != null)
            {
                Rating.SetActive(true);
            }

            SetMode(OptionsMode.ACCOUNT);

            // Account changes made elsewhere redraw the active tab; OnDestroy removes this
            // listener by the same method.
            GameEventsManager.Instance.RegisterListener(
                        "ACCOUNT_UPDATED",
                        RefreshMode);

            // The profile icon path is built from the selected character's ID and loaded with
            // temporary asset storage.
            ProfileImage.sprite = UIManager.LoadSprite("UI/CommonIcons/Characters/icon_"
             + CharacterManager.Instance.SelectedCharacter.ID, false, AssetStorage.TEMPORARY);

            Level.text = ClientManager.Instance.UserStat.Level.ToString();

            if (XpBar != null && XpBar.Text != null)
            {
                // At the level read from the grow_lvl_cap constant, the bar is shown full with the
                // max-level label instead of an XP ratio.
                if (ClientManager.Instance.UserStat.Level == GameplayUtility.ParseConstant("grow_lvl_cap", 100))
                {
                    XpBar.Text.text = LocalizationManager.Instance.Localize("ID_TOPBAR_MAX_LEVEL");

                    XpBar.Set(1f, string.Empty);
                }
                else
                {
                    // Below the cap, the bar fills by the completed percentage for the current
                    // level and XP, and the label shows current XP over the next level's
                    // requirement; for example, XP 350 with a next-level requirement of 1000 shows
                    // 350/1000.
                    XpBar.Set(
                        GamedataManager.Instance.Gamedata.PlayerExperience.CompletedLevelPercentage((int)ClientManager.Instance.UserStat.Level,
                            (int)ClientManager.Instance.UserStat.XP),
                        string.Empty);

                    XpBar.Text.text = ClientManager.Instance.UserStat.XP + "/" + GamedataManager.Instance.Gamedata.PlayerExperience.FindByPK((int) (ClientManager.Instance.UserStat.Level + 1)).XpReq;
                }
            }
        }

        public override void OnDestroy()
        {
            base.OnDestroy();

            GameEventsManager.Instance.UnregisterListener(
                        "ACCOUNT_UPDATED",
                        RefreshMode);

            // The slider handlers already wrote the volumes into Settings, so saving here persists
            // every change made while the window was open.
            SettingsManager.Instance.SaveOptions();

            // The selector index is taken as the graphics level, matching how Awake positioned it,
            // and applied as the window closes.
            PlayerGFXLevel.CurrentPlayerGFXLevel = GFXSelector.GetCurrentIndex();
            PlayerGFXLevel.Apply();
        }

        public void OnAccountClicked()
        {
            SetMode(OptionsMode.ACCOUNT);
        }

        public void OnVipClicked()
        {
            SetMode(OptionsMode.VIP);
        }

        public void OnOptionsClicked()
        {
            SetMode(OptionsMode.OPTIONS);
        }

        public void OnLogoutClicked()
        {
            // Only the Facebook session is ended here; the client session stays.
            if (FB.IsLoggedIn)
            {
                FB.LogOut();
            }
        }

        /// <summary>
        /// Confirmed logout clears any Facebook session first, then ends the client session through
        /// ClientManager.
        /// </summary>
        public void OnAcceptLogout()
        {
            if (FB.IsLoggedIn)
            {
                FB.LogOut();
            }

            ClientManager.Instance.Logout();
        }

        public void OnCancelLogout()
        {

        }

        public void OpenTOS()
        {
            string url = LocalizationManager.Instance.Localize("ID_URL_TERMS_OF_SERVICE");

            // A result that still starts with ID_URL is treated as missing, so the gamedata
            // constant is used instead, and a built-in address if that constant is empty too.
            if (url.StartsWith("ID_URL"))
            {
                url = GamedataManager.Instance.Gamedata.Constants.GetStringConstant("url_rouge_terms_of_service");

                if (string.IsNullOrEmpty(url))
                {
                    url = "http://www.midarel.com/terms-of-service/";
                }
            }

            Application.OpenURL(url);
        }

        public void OpenPrivatePolicy()
        {
            string url = LocalizationManager.Instance.Localize("ID_URL_PRIVACY_POLICY");

            // Same fallback chain as OpenTOS: localized URL, then gamedata constant, then a
            // built-in address.
            if (url.StartsWith("ID_URL"))
            {
                url = GamedataManager.Instance.Gamedata.Constants.GetStringConstant("url_rouge_privacy_policy");

                if (string.IsNullOrEmpty(url))
                {
                    url = "http://www.midarel.com/privacy-policy/";
                }
            }

            Application.OpenURL(url);
        }

        public void OpenAgeInfo()
        {
            // Opens the age info prefab on the popup layer and initializes its controller.
            GameObject popup = WindowsManager.Instance.OpenWindow("UI/18.0_Options/AgeInfoPopup", UILayer.POPUP);
            AgeInfoController age = popup.GetComponent<AgeInfoController>();
            age.Init();
        }

        public void OpenFAQ()
        {
            if (help != null)
            {
                // Rebuilt so the metadata sent with the FAQ view reflects the current stats.
                PrepareConfig();
                help.showFAQs(configMap);
            }
        }

        public void OpenContact()
        {
            if (help != null)
            {
                // Gets the same freshly built config as OpenFAQ, passed to the conversation view.
                PrepareConfig();
                help.showConversation(configMap);
            }
        }

        public void OpenForums()
        {
            string forums = GamedataManager.Instance.Gamedata.Constants.GetStringConstant("url_rouge_forums");

            // An empty or missing constant falls back to a built-in invite link.
            if (string.IsNullOrEmpty(forums))
            {
                forums = "https://discordapp.com/invite/example";
            }

            Application.OpenURL(forums);
        }

        public void PlayIntroMovie()
        {
            // The main camera is captured here so the callback re-enables it only if it was found
            // and turned off.
            Camera superCam = null;
            if (SuperCamManager.Instance != null &&
                SuperCamManager.Instance.MainCamera != null)
            {
                superCam = SuperCamManager.Instance.MainCamera.Cam;
                if (superCam != null)
                {
                    superCam.enabled = false;
                    SuperCamManager.ToggleProFlare(false);
                }
            }

            // The UI camera and audio are switched off for playback and restored in the callback
            // below.
            WindowsManager.Instance.GetUICamera().enabled = false;
            AudioManager.Instance.ToggleMute(true);

            // The callback restores the cameras, pro flare and audio whatever its skip argument
            // is.
            MoviePlayer.Instance.PlayMovie("oz.mp4", 
                new System.Action<bool>((bool skip) => {
                    if (superCam != null)
                    {
                        superCam.enabled = true;
                        SuperCamManager.ToggleProFlare(true);
                    }
                    WindowsManager.Instance.GetUICamera().enabled = true;
                    AudioManager.Instance.ToggleMute(false);
                }), showSkip:true);
        }

        public void OnClickFacebook()
        {
            // Social links open only when their constant is set; unlike OpenForums, there is no
            // fallback address.
            string fb = GamedataManager.Instance.Gamedata.Constants.GetStringConstant("link_social_facebook");

            if (!string.IsNullOrEmpty(fb))
            {
                Application.OpenURL(fb);
            }
        }
            
        public void OnClickWiki()
        {
            string wiki = GamedataManager.Instance.Gamedata.Constants.GetStringConstant("link_social_wiki");

            if (!string.IsNullOrEmpty(wiki))
            {
                Application.OpenURL(wiki);
            }
        }

        public void OnMusicVolumeChanged()
        {
            // Each slider handler stores its value in the shared settings, then pushes all
            // volumes, so every change is heard immediately.
            SettingsManager.Instance.Settings.Options.musicVol = musicSlider.value;
            RefreshAudio();
        }

        public void OnSfxVolumeChanged()
        {
            SettingsManager.Instance.Settings.Options.sfxVol = sfxSlider.value;
            RefreshAudio();

        }

        public void OnAmbienceVolumeChanged()
        {
            SettingsManager.Instance.Settings.Options.ambienceVol = ambienceSlider.value;
            RefreshAudio();
        }

        /// <summary>
        /// UI sounds follow the SFX volume; there is no separate UI slider.
        /// </summary>
        private void RefreshAudio()
        {
            AudioManager.Instance.SetVolume(AudioManager.AudioType.MUSIC, SettingsManager.Instance.Settings.Options.musicVol);
            AudioManager.Instance.SetVolume(AudioManager.AudioType.SFX, SettingsManager.Instance.Settings.Options.sfxVol);
            AudioManager.Instance.SetVolume(AudioManager.AudioType.UI, SettingsManager.Instance.Settings.Options.sfxVol);
            AudioManager.Instance.SetVolume(AudioManager.AudioType.AMBIENCE, SettingsManager.Instance.Settings.Options.ambienceVol);
        }

        private void SetMode(OptionsMode m)
        {
            mode = m;
            RefreshMode();
        }

        public void OnOpenGooglePlay()
        {
            Application.OpenURL("market://details?id=com.belsalin.oz");
        }

        public void OnSignIn_Android()
        {
            // Taps are ignored while an authentication is in progress, so a second tap cannot
            // start another.
            if (AuthenticationManager.Instance != null && AuthenticationManager.Instance.AuthState == AuthenticationManager.AuthenticationState.AUTHENTICATING)
            {
                return;
            }

            // Acts as a toggle: when signed in, it signs out and records that in PlayerPrefs;
            // otherwise it clears that flag and authenticates again.
            if (GooglePlayGames.PlayGamesPlatform.Instance.IsAuthenticated())
            {
                GooglePlayGames.PlayGamesPlatform.Instance.SignOut();
                // Saved right away so the recorded sign-out choice persists even if the app stops
                // before the next save.
                PlayerPrefs.SetInt("GPGUserSignOutValue", 1);
                PlayerPrefs.Save();
                RefreshMode();
            }
            else
            {
                PlayerPrefs.SetInt("GPGUserSignOutValue", 0);
                PlayerPrefs.Save();
                AuthenticateAndroid.postAuthTokenRequest = false;
                // RefreshMode runs when authentication finishes, whatever the result, so the
                // account panel shows the resulting state.
                AuthenticationManager.Instance.Authenticate(new Action<bool>((bool result) =>
                {
                    RefreshMode();
                }),
                true);
            }
        }

        private void PrepareConfig()
        {
            configMap = new Dictionary<string, object>();

            // Display and contact options are passed as string values; custom user metadata is
            // nested below under hs-custom-metadata.
            configMap.Add("enableContactUs", "after_viewing_faqs");
            configMap.Add("showSearchOnNewConversation", "yes");
            configMap.Add("showConversationResolutionQuestion", "no");
            configMap.Add("enableInAppNotification", "yes");
            configMap.Add("enableDefaultFallbackLanguage", "no");

            Dictionary<string, object> customMetadata = new Dictionary<string, object>();

            customMetadata.Add("User Id", ClientManager.Instance.User.Id);
            customMetadata.Add("User Name", ClientManager.Instance.User.Nickname);

            // CreatedAt and LastIAP are treated as Unix seconds and shown as date strings in the
            // current culture.
            string installDateValue = ConvertUTCToString(ClientManager.Instance.User.CreatedAt);
            customMetadata.Add("Install Date", installDateValue);

            customMetadata.Add("Premium Currency", ClientManager.Instance.UserStat.PremiumCurrency);

            string currency = string.Empty;
            // The currency code comes from the first product, or stays empty when there are no
            // products; for example, 120(USD) or 120().
            if (ProductsManager.Instance.Products.Count > 0)
            {
                Product p = ProductsManager.Instance.Products[0];
                if (p != null && p.ProductInfo != null)
                {
                    currency = p.ProductInfo.currency;
                }
            }
            customMetadata.Add("IAP Currency", ClientManager.Instance.UserStat.IAPCurrency+"("+currency+")");

            string lastIAPValue = ConvertUTCToString((int) ClientManager.Instance.UserStat.LastIAP);
            customMetadata.Add("Last purchase date", lastIAPValue);

            configMap.Add("hs-custom-metadata", customMetadata);
        }

        private string ConvertUTCToString(int utcSeconds)
        {
            // Adds the seconds to the Unix epoch in UTC and formats with the general G pattern of
            // the current culture; for example, 86400 gives 1/2/1970 12:00:00 AM under en-US.
            DateTime epoch = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
            DateTime retVal = epoch.AddSeconds(utcSeconds);
            return retVal.ToString("G");
        }

		private void RefreshMode()
		{
			// The nickname is refreshed here too, so ACCOUNT_UPDATED events update it on any tab.
			userName.text = ClientManager.Instance.User.Nickname;

            switch (mode)
            {
                case OptionsMode.ACCOUNT:
                    accountObject.SetActive(true);
                    vipObject.SetActive(false);
                    optionsObject.SetActive(false);
                    accountButton.SetState(ButtonState.GLOW);
                    optionsButton.SetState(ButtonState.IDLE);
                    // All four sign-in widgets are hidden first; the iOS ones stay hidden, and the
                    // Android pair is then chosen by Play Games authentication.
                    notSignedIn_iOS.SetActive(false);
                    signedIn_iOS.SetActive(false);
                    notSignedIn_Android.SetActive(false);
                    signedIn_Android.SetActive(false);
					
					if (GooglePlayGames.PlayGamesPlatform.Instance.IsAuthenticated())
					{
						notSignedIn_Android.SetActive(false);
						signedIn_Android.SetActive(true);
					}
					else
					{
                        notSignedIn_Android.SetActive(true);
                        signedIn_Android.SetActive(false);

                        _androidSignInButton.SetState(ButtonState.IDLE);
                    }



                    break;
                case OptionsMode.VIP:
                    accountObject.SetActive(false);
                    vipObject.SetActive(true);
                    optionsObject.SetActive(false);
                    // On the VIP tab, both the account and options tab buttons are set to IDLE.
                    accountButton.SetState(ButtonState.IDLE);
                    optionsButton.SetState(ButtonState.IDLE);
                    break;
                case OptionsMode.OPTIONS:
                    accountObject.SetActive(false);
                    vipObject.SetActive(false);
                    optionsObject.SetActive(true);
                    accountButton.SetState(ButtonState.IDLE);
                    optionsButton.SetState(ButtonState.GLOW);
                    break;
            }
        }

        private void SetVersionString()
        {
            // Each check overwrites env, so the last match wins: a URI containing both blue and
            // staging gives STG, and a URI matching none leaves env empty.
            string uri = ClientManager.GetURI();

            string env = string.Empty;
            if (uri.Contains("green"))
            {
                env = "GR";
            }

            if (uri.Contains("blue"))
            {
                env = "BL";
            }
            
            if (uri.Contains("dev-01"))
            {
                env = "DEV1";
            }

            if (uri.Contains("dev-02"))
            {
                env = "DEV2";
            }

            if (uri.Contains("dev-03"))
            {
                env = "DEV3";
            }

            if (uri.Contains("dev-04"))
            {
                env = "DEV4";
            }

            if (uri.Contains("dev-05"))
            {
                env = "DEV5";
            }

            if (uri.Contains("staging"))
            {
                env = "STG";
            }

            // Uses the last seven characters of the gamedata hash, so the hash needs at least
            // seven; for example, env DEV2, CL 1234 and a hash ending abc1234 give Version:
            // DEV21234.GDabc1234.
            Int32 hashLength = GamedataManager.Instance.Hash.Length;
            string gdHash = GamedataManager.Instance.Hash.Substring(hashLength - 7, 7);
            string clientVerion = string.Format("Version: {0}{1}.GD{2}", env, BuildInfo.CL, gdHash);
            version.text = clientVerion;
        }
    }
}
