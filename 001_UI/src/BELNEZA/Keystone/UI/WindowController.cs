using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace BELNEZA.Keystone.UI
{
    /// <summary>
    /// Base of the screens and popups that WindowsManager opens. A window is known to the manager
    /// from Awake until it is destroyed, so the manager can tell which window is on top and keep
    /// the popup dimmer under the top popup.
    /// </summary>
    public class WindowController : MonoBehaviour
    {
        /// <summary>
        /// Buttons that SetUpActions binds, in order, to the actions of an alert.
        /// </summary>
        public List<Button> ActionButtons = new List<Button>();

        /// <summary>
        /// True while no other open window is drawn above this one.
        /// </summary>
        public bool TopMostWindow
        {
            get { return WindowsManager.Instance != null && WindowsManager.Instance.IsTopMostWindow(this); }
        }

        protected virtual void Awake()
        {
            if (WindowsManager.Instance != null)
            {
                WindowsManager.Instance.TrackWindow(gameObject, null);
            }
        }

        /// <summary>
        /// By Start the window sits on its layer, so the dimmer is put under the top popup again.
        /// </summary>
        protected virtual void Start()
        {
            if (WindowsManager.Instance != null)
            {
                WindowsManager.Instance.UpdateDimmer();
            }
        }

        /// <summary>
        /// Redraws what the window shows; the base part localizes its labels again.
        /// </summary>
        public virtual void Refresh()
        {
            Localization[] labels = GetComponentsInChildren<Localization>(true);
            for (int i = 0; i < labels.Length; i++)
            {
                labels[i].Refresh();
            }
        }

        /// <summary>
        /// Each button closes the window, then runs its action (when there is one).
        /// </summary>
        public void SetUpActions(List<Action> actions)
        {
            for (int i = 0; i < ActionButtons.Count; i++)
            {
                Action action = (actions != null && i < actions.Count) ? actions[i] : null;
                ActionButtons[i].onClick.RemoveAllListeners();
                ActionButtons[i].onClick.AddListener(delegate
                {
                    Close();
                    if (action != null)
                    {
                        action();
                    }
                });
            }
        }

        /// <summary>
        /// Takes the window off the screen and destroys it; OnDestroy runs at the end of the frame.
        /// </summary>
        public void Close()
        {
            if (WindowsManager.Instance != null)
            {
                WindowsManager.Instance.CloseWindow(gameObject);
            }
            else
            {
                Destroy(gameObject);
            }
        }

        public virtual void OnDestroy()
        {
            if (WindowsManager.Instance != null)
            {
                WindowsManager.Instance.ForgetWindow(gameObject);
            }
        }
    }
}
