/*
 * Opens a clicked TextMeshPro link's ID as a URL, finding the link under the pointer through
 * WindowsManager's UI camera.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;
using BELNEZA.Keystone.UI;

namespace UI
{
    [RequireComponent(typeof(TextMeshProUGUI))]
    public class TMProLink : MonoBehaviour, IPointerClickHandler
    {
        TextMeshProUGUI _text;

        void Awake()
        {
            _text = GetComponent<TextMeshProUGUI>();
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            int linkIndex = TMP_TextUtilities.FindIntersectingLink(_text, Input.mousePosition, WindowsManager.Instance.GetUICamera());
            // -1 means no link is under the pointer, and the upper bound keeps the index inside
            // linkInfo.
            if (linkIndex != -1 && linkIndex < _text.textInfo.linkInfo.Length)
            {
                TMP_LinkInfo linkInfo = _text.textInfo.linkInfo[linkIndex];
                Application.OpenURL(linkInfo.GetLinkID());
            }
        }
    }
}
