using UnityEngine;

namespace BELNEZA.Keystone.UI
{
    /// <summary>
    /// Base of the cells a ScrollView lays out and recycles. A cell prefab without one gets this
    /// base added when the scroll view instantiates it.
    /// </summary>
    public class ScrollViewCell : MonoBehaviour
    {
        public RectTransform RectTransform
        {
            get
            {
                RectTransform rectTransform = transform as RectTransform;
                return rectTransform != null ? rectTransform : GetComponent<RectTransform>();
            }
        }
    }
}
