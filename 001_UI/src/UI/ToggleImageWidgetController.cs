/*
 * Swaps one image between an active and an inactive sprite. If the image or either sprite is
 * unassigned, Toggle does nothing and the current sprite stays.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class ToggleImageWidgetController : MonoBehaviour
    {
        [SerializeField]
        Image _Image;

        [SerializeField]
        Sprite _ActiveSprite;
        [SerializeField]
        Sprite _InactiveSprite;

        public void Toggle(bool active)
        {
            if (_Image == null || _ActiveSprite == null || _InactiveSprite == null)
            {
                return;
            }

            if (active)
            {
                _Image.sprite = _ActiveSprite;
            }
            else
            {
                _Image.sprite = _InactiveSprite;
            }
        }
    }
}
