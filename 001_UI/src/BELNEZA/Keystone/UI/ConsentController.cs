/*
 * Consent window whose confirm button stays locked and whose image stays desaturated until the
 * toggle is on. SetUp must run first to store the callback and reset that state. OnSelected then
 * mirrors the toggle, and OnClick runs the callback before closing. A further handler opens the
 * privacy policy page in the browser.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace BELNEZA.Keystone.UI
{
    public class ConsentController : WindowController
    {

        /************************** */
        /// <summary>Title</summary>
        /************************** */
        public TextMeshProUGUI Title;
        /************************** */
        /// <summary>Message</summary>
        /************************** */
        public TextMeshProUGUI Message;
        /************************** */
        /// <summary>ConsentToggle</summary>
        /************************** */
        public Toggle ConsentToggle;
        /************************** */
        /// <summary>ImageDesatController</summary>
        /************************** */
        public UIMaterialController _imageDesatController;

        public Button ConsentButton;

        private System.Action _callback;

        /************************** */
        /// <summary>
        /// Sets up the UI when it is open
        /// </summary>
        /************************** */
        public virtual void SetUp(System.Action callback)
        {
            _callback = callback;
            _imageDesatController.desaturation = 1;
            // Button and image start locked and grey whatever the toggle currently shows; only
            // OnSelected unlocks them.
            ConsentButton.interactable = false;
        }

        public void OnSelected()
        {
            // Toggle on gives desaturation 0 and an active button; toggle off returns both to the
            // SetUp state.
            _imageDesatController.desaturation = ConsentToggle.isOn ? 0 : 1;
            ConsentButton.interactable = ConsentToggle.isOn;
        }

        public void OnClick()
        {
            // With no stored callback, the click neither runs anything nor closes the window.
            if (_callback != null)
            {
                _callback();
                Close();
            }
        }

        public void OpenPrivatePolicy()
        {
            Application.OpenURL("http://www.game-studio.example/privacy-policy/");
        }
    }
}
