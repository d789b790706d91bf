/*
 * Holds the scene's UI layer roots and maps each UILayer value to one of them. AddToLayer parents
 * windows under a layer, GetWindowCount reports how many it holds, and the toggles switch lower
 * layers or the critical canvas on and off. Each frame an Escape key release becomes a
 * BACK_BUTTON_PRESSED broadcast, unless WindowsManager is blocking input or fading.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BELNEZA.Keystone.UI
{
    public class MainUIController : MonoBehaviour
    {

        public Transform ScreenLayer;

        public Transform OverlayLayer;

        public Transform PopupLayer;

        public Transform DialogueLayer;

        public Transform LoadingLayer;

        public Transform CriticalLayer;

        public Canvas CriticalCanvas;

        public GraphicRaycaster CriticalRaycaster;

        void Awake()
        {
        }

        void Update()
        {
            // On Android, Unity reports the system back button as KeyCode.Escape, so this handles
            // it too.
            if (Input.GetKeyUp(KeyCode.Escape))
            {
                if (IgnoreBackButton())
                {
                    return;
                }

                BELNEZA.Events.GameEventsManager.Instance.BroadcastMessage("BACK_BUTTON_PRESSED");
            }
        }

        public void AddToLayer(GameObject window, UILayer layer)
        {
            // A layer value matching no case leaves the window under its current parent.
            switch (layer)
            {
                case UILayer.SCREEN:
                    // worldPositionStays false keeps the window's local layout values, so its
                    // anchored layout applies under the new parent.
                    window.transform.SetParent(ScreenLayer, false);
                    break;
                case UILayer.OVERLAY:
                    window.transform.SetParent(OverlayLayer, false);
                    break;
                case UILayer.POPUP:
                    window.transform.SetParent(PopupLayer, false);
                    break;
                case UILayer.DIALOGUE:
                    window.transform.SetParent(DialogueLayer, false);
                    break;
                case UILayer.LOADING:
                    window.transform.SetParent(LoadingLayer, false);
                    break;
                case UILayer.CRITICAL:
                    window.transform.SetParent(CriticalLayer, false);
                    break;
            }
        }

        public int GetWindowCount(UILayer layer)
        {
            switch (layer)
            {
                case UILayer.SCREEN:
                    return ScreenLayer.childCount;
                case UILayer.OVERLAY:
                    return OverlayLayer.childCount;
                case UILayer.POPUP:
                    // Popup dimmer should be included
                    return PopupLayer.childCount - 1;
                case UILayer.DIALOGUE:
                    return DialogueLayer.childCount;
                case UILayer.LOADING:
                    return LoadingLayer.childCount;
                case UILayer.CRITICAL:
                    return CriticalLayer.childCount;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Only the four lower layers are switched; LOADING and CRITICAL never are, so passing one
        /// of them as ignoreLayer excludes nothing.
        /// </summary>
        public void ForceToggleLayers(bool toggle, UILayer ignoreLayer)
        {
            if (ignoreLayer != UILayer.SCREEN)
            {
                ScreenLayer.gameObject.SetActive(toggle);
            }

            if (ignoreLayer != UILayer.OVERLAY)
            {
                OverlayLayer.gameObject.SetActive(toggle);
            }

            if (ignoreLayer != UILayer.POPUP)
            {
                PopupLayer.gameObject.SetActive(toggle);
            }

            if (ignoreLayer != UILayer.DIALOGUE)
            {
                DialogueLayer.gameObject.SetActive(toggle);
            }
        }

        public void ToggleCriticalComponents(bool on)
        {
            // Turning both off hides the critical canvas and stops its raycasts while its windows
            // stay in place.
            CriticalCanvas.enabled = on;
            CriticalRaycaster.enabled = on;
        }

        bool IgnoreBackButton()
        {
            // With no WindowsManager instance, the back button is never ignored.
            return (WindowsManager.Instance != null && (WindowsManager.Instance.BlockingInput || WindowsManager.Instance.Fading()));
        }
    }
}
