/*
 * Fills the chat rules text from localization each time the window is enabled, then resets its
 * scroll view to the top shortly afterwards.
 */
using BELNEZA.Keystone.UI;
using UnityEngine;

namespace UI
{
    public class ChatRulesController : WindowController
    {
        public UnityEngine.UI.ScrollRect ScrollRect;
        public GameObject NewText;

        public void OnEnable()
        {
            Debug.LogError("ChatRulesController OnEnable");
            NewText.GetComponent<TMPro.TextMeshProUGUI>().SetText(LocalizationManager.Instance.Localize("ID_DESC_CHAT_RULES"));
            // Invoke finds the method by name, so renaming CorrectScrollPosition stops the reset
            // without a compile error; the reset runs 0.25 seconds later rather than in this
            // frame.
            Invoke("CorrectScrollPosition", 0.25f);
        }

        public void CorrectScrollPosition()
        {
            // In a Unity ScrollRect, a vertical normalized position of 1 is the top of the
            // content.
            ScrollRect.verticalNormalizedPosition = 1f;
            
        }
    }
}
