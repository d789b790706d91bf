using System;
using System.Collections.Generic;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client.Model;
using BELNEZA.Client.Service;
using BELNEZA.Keystone.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using AssetStorage = BELNEZA.AssetManager.AssetStorage;

namespace UI
{
    /// <summary>
    /// Controller responsible for the guild creation screen.
    /// </summary>
    public class GuildCreateController : WindowController
    {
        /// <summary>
        /// The text input field for the guild name.
        /// </summary>
        public TextInputWidgetController GuildName;

        /// <summary>
        /// The text input field for the guild description.
        /// </summary>
        public TextInputWidgetController GuildDescription;

        /// <summary>
        /// The arrow selector control for the guild type.
        /// </summary>
        public ArrowListSelectorWidget GuildType;

        /// <summary>
        /// The arrow selector control for the minimum troph count.
        /// </summary>
        public ArrowNumberSelectorWidget MinimumTrophies;

        /// <summary>
        /// The text field to display the guild location.
        /// </summary>
        public TextMeshProUGUI GuildLocationText;

        /// <summary>
        /// The image to display the selected icon.
        /// </summary>
        public Image BadgeIcon;

        /// <summary>
        /// The text field showing the cost of the creation button.
        /// </summary>
        public TextMeshProUGUI CreateButtonText;

        /// <summary>
        /// The unique id of the selected icon.
        /// </summary>
        private string _iconSelected;

        /// <summary>
        /// The unique id of the selected location.
        /// </summary>
        private string _locationSelected;

        /// <summary>
        /// Handler for when a guild is created.
        /// </summary>
        private Action<Guild> _onCreate;

        /// <summary>
        /// Dictionary to handle guild type indexes.
        /// </summary>
        private Dictionary<int, int> _guildTypeDict = new Dictionary<int, int>();

        /// <summary>
        /// Validator script to process guild name input.
        /// </summary>
        public TextValidationController GuildNameValidator;

        /// <summary>
        /// Initializes the instance.
        /// </summary>
        /// <param name="onCreate">Handler for when a guild is created.</param>
        public void Init(Action<Guild> onCreate)
        {
            _onCreate = onCreate;

            List<string> types = new List<string>();

            int count = 0;
            // Maps each selector position to the enum's underlying value, so the selector index
            // can be any order while the server gets the enum value.
            foreach (GuildTypes type in Enum.GetValues(typeof(GuildTypes)))
            {
                types.Add(LocalizationManager.Instance.Localize("ID_GUILD_TYPE_" + type));
                // For an int-backed enum, GetHashCode returns the underlying value; e.g. a type
                // declared as 2 at position 0 stores 0 -> 2.
                _guildTypeDict.Add(count, type.GetHashCode());
                count++;
            }
            GuildType.Init(types);

            // Minimum trophies selectable from 0 to 250000.
            MinimumTrophies.Init(0, 250000, -1, null);

            // Defaults the location to the first configured entry; Items must hold at least one
            // element or this indexing throws.
            if(GamedataManager.Instance.Gamedata.GuildLocations != null && GamedataManager.Instance.Gamedata.GuildLocations.Items != null)
            {
                LocalizationData data = GamedataManager.Instance.Gamedata.GuildLocations.Items[0];
                _locationSelected = data.ID;

                if (GuildLocationText != null)
                {
                    GuildLocationText.text = LocalizationManager.Instance.Localize(data.Text);
                }
            }

            // Builds a TextMesh Pro sprite tag for currency sprite index 0, inserted as the first
            // format argument before the essence cost.
            string symbol = string.Format("<sprite=\"currency\" index={0}>", 0);
            CreateButtonText.text = string.Format(LocalizationManager.Instance.Localize("ID_BUTTON_GUILD_CREATE"), symbol, GamedataManager.Instance.Gamedata.Constants.GetGuildCreationEssenceCost());

            SetupValidator();
        }

        private void SetupValidator()
        {
            int guildNameMax = GamedataManager.Instance.Gamedata.Constants.GetGuildNameMaxLength();
            TextValidationController.Config validatorConfig = new TextValidationController.Config
            {
                MinCharacters = GamedataManager.Instance.Gamedata.Constants.GetGuildNameMinLength(),
                MaxCharacters = GamedataManager.Instance.Gamedata.Constants.GetGuildNameMaxLength(),
                RegexPattern = GamedataManager.Instance.Gamedata.Constants.GetGuildNameRegexExpression(),
            };

            if (GuildNameValidator != null)
            {
                GuildNameValidator.Init(validatorConfig);
            }

            if (GuildName != null)
            {
                // The input field limit and the validator maximum both come from the same
                // constant, so typed text cannot exceed what the validator accepts.
                GuildName.SetMaxText(guildNameMax);
                GuildName.RegisterOnValueChanged(GuildNameChanged);
            }
        }

        private void GuildNameChanged()
        {
            if (GuildNameValidator != null && GuildName != null)
            {
                GuildNameValidator.OnValueChanged(GuildName.GetCurrentText());
            }
        }

        /// <summary>
        /// Opens the guild icon selection popup.
        /// </summary>
        public void OnBrowseIcons()
        {
            GameObject window = WindowsManager.Instance.OpenWindow("UI/20.0_Guilds/20.3.2_GuildBadgeSelection", UILayer.POPUP);

            if (window != null)
            {
                GuildBadgeSelectionController controller = window.GetComponent<GuildBadgeSelectionController>();
                controller.Init(SelectIcon);
            }
        }

        /// <summary>
        /// Opens the guild location selection popup.
        /// </summary>
        public void OnBrowseLocation()
        {
            GameObject window = WindowsManager.Instance.OpenWindow("UI/20.0_Guilds/20.2.2.2_GuildLocation", UILayer.POPUP);

            if (window != null)
            {
                GuildsLocationSelectionController controller = window.GetComponent<GuildsLocationSelectionController>();
                controller.Init(SelectLocation, false);
            }
        }

        /// <summary>
        /// Selects the specified guild badge icon, and updated the UI.
        /// </summary>
        /// <param name="iconId">The UID of the icon.</param>
        private void SelectIcon(string iconId)
        {
            _iconSelected = iconId;

            Sprite icon = UIManager.LoadSprite("UI/CommonIcons/GuildIcons/" + iconId, absolute: false, storage: AssetStorage.TEMPORARY);
            if(icon != null)
            {
                BadgeIcon.sprite = icon;
            }
        }

        /// <summary>
        /// Selects the specified guild location.
        /// </summary>
        /// <param name="data">Localization data containing the location text.</param>
        private void SelectLocation(LocalizationData data)
        {
            _locationSelected = data.ID;

            if(GuildLocationText != null)
            {
                GuildLocationText.text = LocalizationManager.Instance.Localize(data.Text);
            }
        }

        /// <summary>
        /// Invoked when the user clicks the guild create button. Attempts to create a new
        /// guild on the server.
        /// </summary>
        public void CreateGuild()
        {
            // When no validator is assigned, any name is accepted here.
            if (GuildNameValidator != null && !GuildNameValidator.IsValid())
            {
                ShowInvalidNameAlert();
                return;
            }

            int cost = GamedataManager.Instance.Gamedata.Constants.GetGuildCreationEssenceCost();

            // Only checks the local balance; the server call decides the actual outcome.
            if (ClientManager.Instance.UserStat.SoftCurrency >= cost)
            {
                WindowsManager.ShowThrobber("default_throbber", true);

                Guild guild = new Guild();
                guild.ID = GuildName.GetCurrentText();
                guild._guildType = _guildTypeDict[GuildType.GetCurrentIndex()];
                guild.Message = GuildDescription.GetCurrentText();
                // With no badge picked the guild gets "guild_icon_default".
                guild.Icon = string.IsNullOrEmpty(_iconSelected) ? "guild_icon_default" : _iconSelected;
                guild.MinPoints = MinimumTrophies.GetCurrentAmount();
                guild.Region = _locationSelected;

                ClientManager.Instance.GuildService.CreateGuild(guild, (err, result) =>
                {
                    WindowsManager.HideThrobber("default_throbber", true);

                    // On error the window stays open and only the throbber is hidden, so the user
                    // can retry.
                    if (err != null)
                    {
                        Debug.LogError("Error creating guild!");
                        return;
                    }

                    _onCreate?.Invoke(result.Guild);
                    Close();
                });
            }
            else
            {
                GameObject parentObj = WindowsManager.Instance.OpenWindow("UI/9.0_Store/9.5.3_Upsell", UILayer.POPUP);
                UpsellPopupController controller = parentObj.GetComponent<UpsellPopupController>();
                // The upsell popup gets CreateGuild as its retry action, so creation runs again
                // after the user obtains currency.
                controller.Init(UpsellPopupController.UpsellState.UseOtherCurrency, false, cost, CreateGuild);
            }
        }

        private void ShowInvalidNameAlert()
        {
            Alert.Config alertConfig = new Alert.Config
            {
                Title = LocalizationManager.Instance.Localize("ID_GLOBAL_ERROR"),
                Message = LocalizationManager.Instance.Localize("ID_ERROR_INVALID_GUILD_NAME"),
                UILayer = UILayer.POPUP
            };
            Alert.Show(alertConfig);
        }
    }
}
