/*
 * Shows a short text popup. The static ShowTextCallout loads the widget prefab, adds it to the
 * popup layer and tells its controller to play the animation. When the animation ends, the
 * callback runs and the widget destroys itself. If the prefab does not load, onComplete is called
 * at once, so callers can count on it firing either way.
 */
using System;
using static BELNEZA.AssetManager;
using BELNEZA.Keystone;
using BELNEZA.Keystone.UI;
using TMPro;
using UnityEngine;

namespace UI
{
    /// <summary>
    /// Shows animated text popup over top of the current screen, and automatically closes.
    /// </summary>
    public class TextCalloutWidgetController : MonoBehaviour
    {

        [SerializeField]
        private TextMeshProUGUI _CalloutText;
        [SerializeField]
        private Animation _CalloutAnimator;

        public static void ShowTextCallout(string text, Action onComplete = null)
        {
            var textCalloutObj = UIManager.LoadPrefab("UI/Widgets/TextCalloutWidget", true, true, AssetStorage.TEMPORARY);
            if (textCalloutObj != null)
            {
                WindowsManager.Instance.AddToCanvas(textCalloutObj, UILayer.POPUP);
                var calloutText = text;
                var widgetController = textCalloutObj.GetComponent<TextCalloutWidgetController>();
                widgetController.PlayAndClose(calloutText, onComplete);
            }
            else
            {
                if (onComplete != null)
                {
                    onComplete();
                }
            }

        }

        private void PlayAndClose(string calloutText, Action onComplete)
        {
            if (_CalloutText != null)
            {
                _CalloutText.text = calloutText;
            }

            // The callback runs inside the animation's completion action, before the widget asks
            // to destroy its own GameObject.
            StartCoroutine(_CalloutAnimator.PlayWithCallback(() =>
            {
                if (onComplete != null)
                {
                    onComplete();
                }

                Destroy(gameObject);
            }));
        }
    }
}
