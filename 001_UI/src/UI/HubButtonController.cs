/*
 * Drives a hub button's locked look. SetLocked switches the lock group, the notifier badge and the
 * button's interactivity together, and writes a localized level requirement into the lock text. It
 * also stores an alert config that OnClickLocked shows later. Awake has to run before SetLocked,
 * or the button's interactivity is not updated.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using BELNEZA;
using BELNEZA.Keystone.UI;
using BELNEZA.Events;
using BELNEZA.Keystone;
using TMPro;

namespace UI
{
    public class HubButtonController : MonoBehaviour
    {
        public GameObject LockGroup;
        public TextMeshProUGUI LockText;
        public string Name;
        public GameObject NotifierBadge;
        Alert.Config _alertConfig;

        Button _button;

        private void Awake()
        {
            _button = GetComponentInChildren<Button>();
        }

        /// <summary>
        /// The lock text is only filled when locked with a level above zero, so a level of 0 keeps
        /// the previous text. The stored alert config is replaced on every call, including with
        /// null.
        /// </summary>
        public void SetLocked(bool locked, int level = 0, Alert.Config alertConfig = null)
        {
            _alertConfig = alertConfig;

            if (NotifierBadge != null)
            {
                NotifierBadge.SetActive(!locked);
            }

            if (LockGroup != null)
            {
                LockGroup.SetActive(locked);
            }

            if (locked && level > 0 && LockText != null)
            {
                LockText.text = string.Format(LocalizationManager.Instance.Localize("ID_GLOBAL_LEVEL_NUM"), level);
            }

            if (_button != null)
            {
                _button.interactable = !locked;
            }

            // Tells any other component on this object that the locked state changed, after all
            // visual state is set; it does not fail if nothing listens.
            gameObject.SendMessage("OnLockedStateChanged", SendMessageOptions.DontRequireReceiver);
        }

        /// <summary>
        /// Does nothing until SetLocked has stored a non-null alert config.
        /// </summary>
        public void OnClickLocked()
        {
            if (_alertConfig != null)
            {
                Alert.Show(_alertConfig);
            }
        }
    }
}
