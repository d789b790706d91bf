using System.Collections.Generic;
using BELNEZA.Events;
using UnityEngine;
using UnityEngine.Events;

namespace BELNEZA.Keystone.UI
{
    public class Alert
    {
        private const string GENERIC_ALERT_PREFAB = "UI/Windows/GenericPopupDialogue";

        /// <summary>
        /// Spawns a generic alert window with a title, body, and button
        /// </summary>
        /// <param name="title">Title of the window</param>
        /// <param name="message">Body of the window</param>
        /// <param name="button">Button Name</param>
        /// <param name="actions">Button OnClick event</param>
        public static void Show(string title, string message, string button, System.Action actions)
        {
            string title2 = title;
            string message2 = message;
            List<string> buttons = new List<string>() { button };
            List<System.Action> list = new List<System.Action>
            {
                actions
            };
            Show(title2, message2, buttons, list);
        }

        /// <summary>
        /// Spawns a generic alert window bit with multiple buttons at the bottom
        /// </summary>
        /// <param name="title">Title of the window</param>
        /// <param name="message">Body of the window</param>
        /// <param name="buttons">Button Name list (up to three)</param>
        /// <param name="actions">Button OnClick event list (up to three)</param>
        public static void Show(string title, string message, List<string> buttons, List<System.Action> actions)
        {
            Show(new Config
            {
                Title = title,
                Message = message,
                ButtonInfo = buttons,
                WindowActions = actions
            });
        }

        /// <summary>
        /// Opens the prefab on the configured layer, using the generic prefab when PrefabName is
        /// null, and returns silently if the window manager gives no window.
        /// </summary>
        public static void Show(Config config)
        {
            string resource = GENERIC_ALERT_PREFAB;
            if (config.PrefabName != null)
            {
                resource = config.PrefabName;
            }

            GameObject window = WindowsManager.Instance.OpenWindow(resource, config.UILayer);

            if (window == null)
            {
                return;
            }

            AlertController controller = window.GetComponent<AlertController>();
            // Assumes that the prefab carries an AlertController.
            controller.SetUp(config);
        }

        public class Config
        {
            public string Title;
            public string Message;
            // Up to 3 buttons with respected order
            public List<System.Action> WindowActions;
            public List<string> ButtonInfo;
            public bool ShowClose = true;
            public UILayer UILayer = UILayer.CRITICAL;
            public string PrefabName = null;
        }
    }
}
