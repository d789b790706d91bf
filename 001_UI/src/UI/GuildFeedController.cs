using System.Collections.Generic;
using BELNEZA.Client;
using BELNEZA.Client.Model;
using BELNEZA.Client.Service;
using BELNEZA.Events;
using BELNEZA.Keystone.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using AssetStorage = BELNEZA.AssetManager.AssetStorage;

namespace UI
{
    /// <summary>
    /// Controller responsible for the guild feed screen and navigating between views.
    /// </summary>
    public class GuildFeedController : WindowController
    {
        /// <summary>
        /// Base header for the feed.
        /// </summary>
        public TextMeshProUGUI Header;

        /// <summary>
        /// Sidebar button to navigate to chat view.
        /// </summary>
        public ButtonBaseController ChatButton;

        /// <summary>
        /// Sidebar button to navigate to guild search view.
        /// </summary>
        public ButtonBaseController GuildSearchButton;

        /// <summary>
        /// Sidebar button to navigate to player search view.
        /// </summary>
        public ButtonBaseController PlayerSearchButton;

        /// <summary>
        /// Sidebar button to navigate to guild information view.
        /// </summary>
        public ButtonBaseController GuildInfoButton;

        /// <summary>
        /// Icon of the guild badge for the guild info tab. 
        /// </summary>
        public Image GuildInfoIcon;

        /// <summary>
        /// Game object containing the chat view.
        /// </summary>
        public GameObject ChatView;

        /// <summary>
        /// Game object containing the guild search view.
        /// </summary>
        public GameObject GuildSearchView;

        /// <summary>
        /// Game object containing player search view.
        /// </summary>
        public GameObject PlayerSearchView;

        /// <summary>
        /// Game object containing the guild information view.
        /// </summary>
        public GameObject GuildInfoView;

        /// <summary>
        /// Controller to drive the guild search view.
        /// </summary>
        public GuildSearchController GuildSearchController;

        /// <summary>
        /// Controller to drive the player search view.
        /// </summary>
        public UserSearchController UserSearchController;

        /// <summary>
        /// Controller to display the guild chat.
        /// </summary>
        public ChatDisplayController GuildChatController;

        /// <summary>
        /// Controller to display the guild information.
        /// </summary>
        public GuildInfoDisplayController GuildInfoDisplayController;

        /// <summary>
        /// Display for the icon of the guild.
        /// </summary>
        public Image GuildIcon;

        /// <summary>
        /// Text display for the name of the guild.
        /// </summary>
        public TextController GuildName;

        /// <summary>
        /// Text display for the score of the guild.
        /// </summary>
        public TextMeshProUGUI GuildTrophies;

        /// <summary>
        /// Text display for the number of members in the guild versus the maximum number.
        /// </summary>
        public TextMeshProUGUI GuildOnline;

        /// <summary>
        /// Text display for the time until the user can request new cards.
        /// </summary>
        public TimerWidgetController RequestCardTimer;

        /// <summary>
        /// Text display for the text of the request cards button.
        /// </summary>
        public GameObject RequestCardText;

        /// <summary>
        /// Game object which darkens the background image of the request card button.
        /// </summary>
        public GameObject RequestCardDarken;

        /// <summary>
        /// Game object which represents the request battle button.
        /// </summary>
        public GameObject RequestBattleButton;

        /// <summary>
        /// Game object which represents the cancel battle button.
        /// </summary>
        public GameObject CancelBattleButton;

        /// <summary>
        /// Game object which dims the screen while waiting for a friendly battle.
        /// </summary>
        public GameObject WaitingDimmer;

        /// <summary>
        /// Game object containing mobile style chat message.
        /// </summary>
        public GameObject DeviceMessageGroup;

        /// <summary>
        /// Game object containing desktop style chat message.
        /// </summary>
        public GameObject PCMessageGroup;

        /// <summary>
        /// Text field input for chat message.
        /// </summary>
        public TextInputWidgetController ChatInputController;

        /// <summary>
        /// Primary controller for the guilds screen this window belongs to.
        /// </summary>
        private GuildMainController _mainController;

        /// <summary>
        /// Information about the user's guild.
        /// </summary>
        private Guild _guild;

        /// <summary>
        /// Collection of sidebar buttons.
        /// </summary>
        private List<ButtonBaseController> _sideButtons = new List<ButtonBaseController>();

        /// <summary>
        /// Collection of guild windows.
        /// </summary>
        private List<GameObject> _guildViews = new List<GameObject>();
        
        /// <summary>
        /// The current view being displayed.
        /// </summary>
        private GameObject _currentView;

        /// <summary>
        /// Buttons and views are added in the same order; RefreshView relies on matching each by
        /// reference, not by index.
        /// </summary>
        private void Awake()
        {
            _sideButtons.Add(ChatButton);
            _sideButtons.Add(GuildSearchButton);
            _sideButtons.Add(PlayerSearchButton);
            _sideButtons.Add(GuildInfoButton);

            _guildViews.Add(ChatView);
            _guildViews.Add(GuildSearchView);
            _guildViews.Add(PlayerSearchView);
            _guildViews.Add(GuildInfoView);
        }

        /// <summary>
        /// Initializes the instance.
        /// </summary>
        /// <param name="mainController">Primary controller for the guilds screen this window belongs to.</param>
        /// <param name="guild">Information about the user's guild.</param>
        public void Init(GuildMainController mainController, Guild guild)
        {
            _mainController = mainController;
            _guild = guild;

            // Init always shows the chat view first, which also fills the header fields and card
            // request state.
            OnClickChat();
        }

        /// <summary>
        /// Invoked when the user clicks the back button.
        /// Prompts the main controller to transition back to the guild main screen.
        /// </summary>
        public void OnClickBack()
        {
            _mainController.QuitGuilds();
        }

        /// <summary>
        /// Invoked when the user clicks the guild chat tab. Sets the view
        /// to the guild chat.
        /// </summary>
        public void OnClickChat()
        {
            // Re-clicking the active tab does nothing, avoiding a repeat Init of the chat.
            if(_currentView == ChatView)
            {
                return;
            }

            RefreshView(ChatButton, ChatView, LocalizationManager.Instance.Localize("ID_20_GUILDS_GUILD_CHAT_TITLE"));

            GuildChatController.Init(_guild);
            
            GuildName.text = _guild.ID;
            GuildTrophies.text = _guild.Trophies;
            Sprite icon = UIManager.LoadSprite("UI/CommonIcons/GuildIcons/" + _guild.Icon, false, AssetStorage.TEMPORARY);
            if (icon != null)
            {
                GuildIcon.sprite = icon;
                GuildInfoIcon.sprite = icon;
            }

            // Shown as "members/max", e.g. "12/50".
            GuildOnline.text = _guild.TotalUsers + "/" + _guild.MaxUsers;

            // Card request state is only refreshed from the chat tab or the ON_CARD_REQUESTED
            // event.
            RefreshRequestCardView();
        }

        /// <summary>
        /// Invoked when the user clicks the request cards button. Opens the request
        /// cards view.
        /// </summary>
        public void OnClickRequestCards()
        {
            // A visible timer means the donation token has not expired yet, so requesting is
            // blocked.
            if(RequestCardTimer.gameObject.activeSelf)
            {
                Alert.Config alert = new Alert.Config
                {
                    Title = LocalizationManager.Instance.Localize("ID_ERROR_DONATION_TIMER_NOT_EXPIRED_TITLE"),
                    Message = LocalizationManager.Instance.Localize("ID_ERROR_DONATION_TIMER_NOT_EXPIRED"),
                    UILayer = UILayer.POPUP
                };
                Alert.Show(alert);
                return;
            }

            WindowsManager.Instance.OpenWindow("UI/20.0_Guilds/20.1.4_RequestCards", UILayer.POPUP);
        }

        public void OnClickShareReplay()
        {
            Alert.Config alert = new Alert.Config
            {
                Title = LocalizationManager.Instance.Localize("ID_20_GUILDS_SHAREREPLAY"),
                Message = string.Format(LocalizationManager.Instance.Localize("ID_FEATURE_COMING_SOON"), LocalizationManager.Instance.Localize("ID_20_GUILDS_SHAREREPLAY")),
                UILayer = UILayer.POPUP
            };
            Alert.Show(alert);
        }

        /// <summary>
        /// Invoked when the user clicks the request battle button. Opens the
        /// character selection window.
        /// </summary>
        public void OnClickFriendlyBattle()
        {
            GameObject character = WindowsManager.Instance.OpenWindow("UI/20.0_Guilds/20.4.2_FriendlyBattleCharacterSelect", UILayer.POPUP);
            SelectCharacterPopupController charaCont = character.GetComponent<SelectCharacterPopupController>();
            if (charaCont != null)
            {
                charaCont.Init((chara) =>
                {
                    // Buttons swap and the dimmer shows while the request is pending; every
                    // response restores them, success or not.
                    RequestBattleButton.SetActive(false);
                    CancelBattleButton.SetActive(true);

                    WaitingDimmer.SetActive(true);
                    ClientManager.Instance.GuildService.FriendlyRequest(chara.ID, (res, err) =>
                    {
                        WaitingDimmer.SetActive(false);
                        RequestBattleButton.SetActive(true);
                        CancelBattleButton.SetActive(false);

                        if (err != null)
                        {
                            return;
                        }

                        // The chosen character is stored in PlayerPrefs so the match uses it;
                        // SelectedCharacter is read after selection, so it reflects chara.ID.
                        CharacterManager.Instance.SelectCharacterById(chara.ID);
                        PlayerPrefs.SetString("PVP_SELECTED_CHARACTER_PREFS_KEY", CharacterManager.Instance.SelectedCharacter.ID);
                        PlayerPrefs.Save();

                        GuildMainController.OnFriendlyMatchResponse(res);
                    });
                });
            }
        }

        /// <summary>
        /// Invoked when the user clicks the cancel battle button. Cancels a
        /// request for a friendly battle.
        /// </summary>
        public void OnClickCancelBattle()
        {
            // Buttons are restored before the server responds; the dimmer stays up only until the
            // cancel reply arrives, whatever the result.
            CancelBattleButton.SetActive(false);
            RequestBattleButton.SetActive(true);
            WaitingDimmer.SetActive(true);
            ClientManager.Instance.GuildService.FriendlyCancel((err) =>
            {
                WaitingDimmer.SetActive(false);
            });
        }

        /// <summary>
        /// Invoked when the user clicks the guild search button. Opens the guild search view.
        /// </summary>
        public void OnClickGuildSearch()
        {
            if (_currentView == GuildSearchView)
            {
                return;
            }

            RefreshView(GuildSearchButton, GuildSearchView, LocalizationManager.Instance.Localize("ID_20_GUILDS_SEARCH_GUILD"));
            GuildSearchController.Init(null);
        }

        /// <summary>
        /// Invoked when the user clicks the player search button. Opens the player search view.
        /// </summary>
        public void OnClickPlayerSearch()
        {
            if (_currentView == PlayerSearchView)
            {
                return;
            }

            RefreshView(PlayerSearchButton, PlayerSearchView, LocalizationManager.Instance.Localize("ID_20_GUILDS_SEARCH_PLAYER"));
            UserSearchController.Init();
        }

        /// <summary>
        /// Invoked when the user clicks the guild information button. Opens the guild information view.
        /// </summary>
        public void OnClickGuildInfo()
        {
            if (_currentView == GuildInfoView)
            {
                return;
            }
            // Unlike the other tabs, the info view is initialised before it becomes active.
            GuildInfoDisplayController.Init(_guild);
            RefreshView(GuildInfoButton, GuildInfoView, LocalizationManager.Instance.Localize("ID_20_GUILDS_GUILD_INFO"));
        }
        
        /// <summary>
        /// Invoked when the user clicks the leave guild button. First confirms the
        /// user desire to leave guild before submitting request to leave guild the
        /// server. On successful response, back button is pressed to return to
        /// the parent guilds menu.
        /// </summary>
        public void LeaveGuild()
        {
            // The throbber shown here is hidden by whichever warning button is chosen, or on leave
            // failure; each path must hide it.
            WindowsManager.ShowThrobber("default_throbber", true);
            ShowLeaveGuildWarning();
        }

        /// <summary>
        /// Sets the display view to the one provided. Marks the view
        /// as the selected view and updates the navigation buttons accordingly.
        /// </summary>
        /// <param name="button">The navigation button associated with the view.</param>
        /// <param name="view">The selected view.</param>
        /// <param name="header">The header text associated with that view.</param>
        private void RefreshView(ButtonBaseController button, GameObject view, string header)
        {
            for (int i = 0; i < _sideButtons.Count; i++)
            {
                if (_sideButtons[i] == button)
                {
                    _sideButtons[i].SetState(ButtonState.SELECTED);
                }
                else
                {
                    _sideButtons[i].SetState(ButtonState.IDLE);
                }
            }

            for (int j = 0; j < _guildViews.Count; j++)
            {
                if (_guildViews[j] == view)
                {
                    _guildViews[j].SetActive(true);
                    _currentView = _guildViews[j];
                }
                else
                {
                    _guildViews[j].SetActive(false);
                }
            }

            Header.text = header;
        }

        /// <summary>
        /// Checks expiration on the request card token for the user.
        /// If it is expired, will show text to request new cards. Will
        /// show timer for next card request time if it is still running.
        /// </summary>
        private void RefreshRequestCardView()
        {
            string token = GamedataManager.Instance.Gamedata.Constants.GetCardDonationTimerTokenId();
            InventoryToken inventory = InventoryManager.Instance.Inventory.GetToken(token);

            bool hasTokenEquip = false;
            // The token counts only while its expiry is later than the server UTC time; a missing
            // token means requests are allowed.
            if (inventory != null && inventory.ExpiresAt > ClientManager.Instance.GetUTCTime())
            {
                hasTokenEquip = true;

            }

            if (hasTokenEquip)
            {
                RequestCardText.SetActive(false);
                RequestCardTimer.gameObject.SetActive(true);
                // The timer calls this method again when it runs out, switching the button back to
                // the request state.
                RequestCardTimer.Init(inventory.ExpiresAt, RefreshRequestCardView, false);
                RequestCardDarken.SetActive(true);
            }
            else
            {
                RequestCardText.SetActive(true);
                RequestCardTimer.gameObject.SetActive(false);
                RequestCardDarken.SetActive(false);
            }
        }

        /// <summary>
        /// On click handler.
        /// Reroutes to SwitchMode function to switch to Fizz Chat Mode
        /// Displays alert if player lacks permission to use chat
        /// </summary>
        public void OpenFizzChat()
        {
            if (!FizzManager.Instance.IsChatEnabled())
            {
                ShowChatDisabledMessage();
                return;
            }

            FizzChatMode.Config config = new FizzChatMode.Config();
            config.PrevModeType = GameModeManager.Instance.CurrentModeType;

            SwitchMode(config, GameModeManager.GameModeType.FizzChatMode);
        }
        
        /// <summary>
        /// Switches to the given game mode, remembering the current mode as the previous one.
        /// </summary>
        private void SwitchMode(BaseModeConfig config, GameModeManager.GameModeType type)
        {
            WindowsManager.HideThrobber("invisible_throbber", true);

            // Overwrites the PrevModeType set by the caller, so both always record the mode
            // current at switch time.
            config.PrevModeType = GameModeManager.Instance.CurrentModeType;
            config.PrevModeData = GameModeManager.Instance.CurrentModeData;

            GameModeManager.Instance.SetMode(type, config, () =>
            {
            }, false);
        }

        /// <summary>
        /// Displays blocking popup warning player they lack permission to chat
        /// </summary>
        private static void ShowChatDisabledMessage()
        {
            var titleText = LocalizationManager.Instance.Localize("ID_CHAT_DISABLE_TITLE");
            var descText = LocalizationManager.Instance.Localize("ID_CHAT_DISABLE_DESC");
            var continueText = LocalizationManager.Instance.Localize("ID_BUTTON_CONTINUE");

            Alert.Config alert = new Alert.Config
            {
                Title = titleText,
                Message = descText,
                ShowClose = false,
                WindowActions = new List<System.Action> { () =>
                {
                }},
                ButtonInfo = new List<string> { continueText },
                PrefabName = "UI/Windows/GenericPopupDialogue"
            };
            Alert.Show(alert);
        }


        /// <summary>
        /// Displays are you sure popup before leaving guild.
        /// If player selects "Yes", will call OnGuildLeaveWarningAccepted(), otherwise will
        /// call OnGuildLeaveWarningRejected().
        /// </summary>
        private void ShowLeaveGuildWarning()
        {
            var titleText = LocalizationManager.Instance.Localize("ID_GLOBAL_WARNING_TITLE");
            var descText = LocalizationManager.Instance.Localize("ID_LEAVEGUILD_MESSAGE");

            Alert.Config alert = new Alert.Config
            {
                Title = titleText,
                Message = descText,
                ShowClose = false,
                WindowActions = new List<System.Action>
                {
                    OnGuildLeaveWarningAccepted,
                    OnGuildLeaveWarningRejected
                },
                ButtonInfo = new List<string>
                {
                    "Yes",
                    "No"
                },
                PrefabName = "UI/Windows/GenericPopupDialogue"
            };
            Alert.Show(alert);
        }

        /// <summary>
        /// Invoked when the player accepts the warning about leaving a guild.
        /// Calls backend to request leaving guild. Upon success response, calls
        /// the refresh method on the parent guilds window to reset window.
        /// </summary>
        public void OnGuildLeaveWarningAccepted()
        {
            ClientManager.Instance.GuildService.LeaveGuild((error) =>
            {
                if (error == null)
                {
                    // On success the throbber stays up until the main controller's refresh
                    // completes, then this window closes.
                    _mainController.Refresh(() =>
                    {
                        WindowsManager.HideThrobber("default_throbber", true);
                        Close();
                    });
                }
                else
                {
                    WindowsManager.HideThrobber("default_throbber", true);
                }
            });                       
        }

        /// <summary>
        /// Used for rejecting the guild warning.
        /// Hides the throbber.
        /// </summary>
        public void OnGuildLeaveWarningRejected()
        {
            WindowsManager.HideThrobber("default_throbber", true);
        }

        #region UnityMethods

        /// <summary>
        /// Unity Engine OnEnable method.
        /// Registers for events.
        /// </summary>
        private void OnEnable()
        {
            if (DeviceMessageGroup != null && PCMessageGroup != null)
            {
                // Both branches set the same state, so the device message group is shown whatever
                // the chat flags are.
                if (FizzManager.Instance.IsChatEnabled() && FizzManager.Instance.IsGuildChatEnabled())
                {
                    DeviceMessageGroup.SetActive(true);
                    PCMessageGroup.SetActive(false);
                }
                else
                {
                    DeviceMessageGroup.SetActive(true);
                    PCMessageGroup.SetActive(false);
                }
            }

            // Listener lives only while enabled and is removed in OnDisable with the same
            // delegate.
            GameEventsManager.Instance.RegisterListener("ON_CARD_REQUESTED", RefreshRequestCardView);
        }

        /// <summary>
        /// Unity Engine OnDisable method.
        /// Unregisters events.
        /// </summary>
        private void OnDisable()
        {
            GameEventsManager.Instance.UnregisterListener("ON_CARD_REQUESTED", RefreshRequestCardView);
        }

        #endregion // UnityMethods

        public void OpenGuildChat()
        {

            // With both chat flags on, the full chat mode opens; otherwise focus goes to the
            // inline input field.
            if(FizzManager.Instance.IsChatEnabled() && FizzManager.Instance.IsGuildChatEnabled())
            {
                OpenFizzChat();
            }
            else
            {
                ChatInputController.FocusOnInputField();
            }
            
        }
    }
}
