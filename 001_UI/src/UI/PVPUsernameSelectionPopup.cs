/*
 * Lets the player confirm or change their PvP nickname. Init prefills the field with the current
 * nickname up to its first '#', sets the length limit and validation rules, and validates once.
 * TextValueChanged runs on each edit. An unchanged name is forced valid. Confirm stays enabled for
 * valid or empty input, so an empty name reaches the warning instead of being blocked.
 * OnConfirmUsername sends a changed, valid name to the server. Every path that accepts a result
 * goes through OnUsernameValidated. It passes null when the old name is kept, broadcasts the
 * confirmation event and closes.
 */
using Newtonsoft.Json.Linq;

using BELNEZA.Client;
using BELNEZA.Events;
using BELNEZA.Keystone.UI;

using UnityEngine;

using System;
using System.Collections.Generic;

namespace UI
{
    public class PVPUsernameSelectionPopup : WindowController
    {
		[SerializeField]
        private ButtonBaseController _ConfirmButton;
        [SerializeField]
        private TextInputWidgetController _UsernameInputField;
        [SerializeField]
        private TextValidationController _TextValidator;

        private Action<string> _onUsernameSelected;
        private string _previousUsername;

        public void Init(Action<string> onUsernameSelected)
        {
            _onUsernameSelected = onUsernameSelected;

            //Do not show user id suffix when prepopulating the username, since this is for update only
            string[] arrayNameWithID = ClientManager.Instance.User.Nickname.Split(new char[]{'#'}, ClientManager.Instance.User.Nickname.Length);
            // Takes the part before the first '#': "Ann#1234" gives "Ann", and a name without '#'
            // is kept whole.
            _previousUsername = arrayNameWithID[0];

            //Need to account for original names systems, which didn't require a max name length.
            //Since we can't confirm prepopulated names are within the new restrictions we will just override the maxLength.
            int maxLength = GamedataManager.Instance.Gamedata.Constants.GetUsernameMaxLength();
            _UsernameInputField.SetMaxText(maxLength);

            if (_previousUsername.Length > maxLength)
            {
                // Only the input limit is widened; config.MaxCharacters below keeps the smaller
                // value. A long old name still passes because unchanged text is overridden as
                // valid.
                _UsernameInputField.SetMaxText(_previousUsername.Length);
            }

            //Validation config
            TextValidationController.Config config = new TextValidationController.Config();
            config.RegexPattern = GamedataManager.Instance.Gamedata.Constants.GetUsernameRegexExpression();
            config.MinCharacters = GamedataManager.Instance.Gamedata.Constants.GetUsernameMinLength();
            config.MaxCharacters = maxLength;
            config.EmptyFieldMessageID = "ID_17_NAME_WARNING_EMPTY";

            _UsernameInputField.SetCurrentText(_previousUsername);

            if (_TextValidator != null)
            {
                _TextValidator.Init(config);
                _UsernameInputField.RegisterOnValueChanged(TextValueChanged);
            }

            TextValueChanged();
        }

        private void TextValueChanged()
        {
            if(!UsernameChanged())
            {
                // An unchanged name skips the regex and length checks entirely.
                _TextValidator.OverrideValid(true);
            }
            else
            {
                _TextValidator.OnValueChanged(_UsernameInputField.GetCurrentText());
            }

            if (IsValid() || UsernameEmpty())
            {
                _ConfirmButton.SetState(ButtonState.IDLE);
            }
            else
            {
                _ConfirmButton.SetState(ButtonState.DISABLED);
            }
        }

        public void OnConfirmUsername()
        {
            if(UsernameEmpty())
            {
                //Show warning and do not progress with username, but do not return, just set it to the previous on accept.
                Alert.Config alertConfig = new Alert.Config()
                {
                    Title = LocalizationManager.Instance.Localize("ID_GLOBAL_WARNING_TITLE"),
                    Message = LocalizationManager.Instance.Localize("ID_17_NAME_WARNING_EMPTY_MESSAGE"),
                    UILayer = UILayer.POPUP,
                    ButtonInfo = new List<string>() { LocalizationManager.Instance.Localize("ID_BUTTON_CONTINUE") },
                    WindowActions = new List<Action>() { () => OnUsernameValidated(null) }
                };
                Alert.Show(alertConfig);
            }
            else if(!UsernameChanged())
            {
                OnUsernameValidated(null);
            }
            else if (IsValid())
            {
                // On success the text is read again from the field inside the callback. On error
                // only a message is shown and the popup stays open.
                ClientManager.Instance.UserService.SetNickname(_UsernameInputField.GetCurrentText(), (err) => 
                {
                    if (err == null)
                        OnUsernameValidated(_UsernameInputField.GetCurrentText());
                    else
                        ClientErrorManager.ShowErrorMessage(err.message);
                });
            }
            else
            {
                ShowUsernameInvalidAlert();
            }
        }

        private void ShowUsernameInvalidAlert()
        {
            Alert.Config alertConfig = new Alert.Config()
            {
                Title = LocalizationManager.Instance.Localize("ID_17_USERNAME_INVALID_TITLE"),
                Message = LocalizationManager.Instance.Localize("ID_17_USERNAME_INVALID_TEXT"),
                UILayer = UILayer.POPUP                
            };
            Alert.Show(alertConfig);
        }

        private void OnUsernameValidated(string username)
        {
            if (_onUsernameSelected != null)
                _onUsernameSelected(username);

            GameEventsManager.Instance.BroadcastMessage("FTE_PVP_USERNAME_CONFIRMED");
            // Runs after the callback and the event, so the caller gets the name before the window
            // closes.
            Close();
        }

        private bool IsValid()
        {
            return _TextValidator.IsValid();
        }

        private bool UsernameEmpty()
        {
            return string.IsNullOrEmpty(_UsernameInputField.GetCurrentText());
        }

        private bool UsernameChanged()
        {
            // string.Equals is ordinal and case-sensitive, so changing "Ann" to "ann" counts as a
            // change and is sent to the server.
            return !_UsernameInputField.GetCurrentText().Equals(_previousUsername);
        }
    }
}
