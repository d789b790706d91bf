using UnityEngine;
using UnityEngine.UI;

namespace BELNEZA.Keystone.UI
{
    public class DimmerController : MonoBehaviour
    {
        public GameObject DimmerObject;
        public Image DimmerImage;

        /// <summary>
        /// The dimmer starts hidden until a window asks for it.
        /// </summary>
        public void Awake()
        {
            EnableDimmer(false);
        }

        public void EnableDimmer(bool enable)
        {
            DimmerObject.SetActive(enable);
        }

        /// <summary>
        /// Moves the dimmer to draw above its siblings.
        /// </summary>
        public void SetAsLastSibling()
        {
            DimmerObject.transform.SetAsLastSibling();
        }

        /// <summary>
        /// Sets the dimmer to a custom opacity
        /// </summary>
        /// <param name="opacity">Dim level between 0 and 1 (1f is full black, 0f is invisible)</param>
        public void SetDimmerOpacity(float opacity)
        {
            // Only alpha changes and the RGB stays as set; the value is not clamped.
            Color imageColor = new Color(DimmerImage.color.r, DimmerImage.color.g, DimmerImage.color.b, opacity);
            DimmerImage.color = imageColor;
        }
    }
}
