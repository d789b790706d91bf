/*
 * Fills an alert window from an Alert.Config. It sets the title and message and shows one action
 * button per label, or a single localized continue button when no actions are given. It then sets
 * the close button and passes the actions to the base window's SetUpActions.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BELNEZA.Keystone.UI
{
    public class AlertController : WindowController
    {
        public GameObject CloseButton;

        public TextMeshProUGUI Title;

        public TextMeshProUGUI Message;

        public GameObject ThirdContainer;

        public virtual void SetUp(Alert.Config config)
        {
            Title.text = config.Title;
            Message.text = config.Message;

            // Every action button starts hidden so only those the config names become visible
            // again.
            for (int i = 0; i < ActionButtons.Count; i++)
            {
                ActionButtons[i].gameObject.SetActive(false);
            }

            // With exactly two actions, the optional third-button container is hidden as well.
            if (config.WindowActions != null && config.WindowActions.Count == 2)
            {
                if (ThirdContainer != null)
                {
                    ThirdContainer.SetActive(false);
                }
            }

            if (config.WindowActions != null)
            {
                // Buttons are counted from ButtonInfo, not WindowActions, so ActionButtons needs
                // at least as many entries as there are labels.
                for (int i = 0; i < config.ButtonInfo.Count; i++)
                {
                    ActionButtons[i].gameObject.SetActive(true);
                    ActionButtons[i].GetComponentInChildren<TextMeshProUGUI>().text = config.ButtonInfo[i];
                }
            }
            else if (ActionButtons.Count > 0)
            {
                ActionButtons[0].gameObject.SetActive(true);
                ActionButtons[0].GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.Localize("ID_BUTTON_CONTINUE");
            }

            if (CloseButton != null)
            {
                CloseButton.SetActive(false);
                CloseButton.SetActive(config.ShowClose);
            }

            SetUpActions(config.WindowActions);
        }
    }
}
