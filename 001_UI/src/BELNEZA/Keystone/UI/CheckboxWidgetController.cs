/*
 * Represents a checkbox by whether its check-mark object is active; with no mark assigned, reads
 * report unchecked and writes do nothing.
 */
using UnityEngine;

namespace BELNEZA.Keystone.UI
{
    public class CheckboxWidgetController : MonoBehaviour
    {
        [SerializeField]
        private GameObject _CheckedMark;

        public bool Checked()
        {
            if (_CheckedMark != null)
            {
                return _CheckedMark.activeInHierarchy;
            }
            return false;
        }

        public void SetCheck(bool isChecked)
        {
            if (_CheckedMark != null)
            {
                _CheckedMark.SetActive(isChecked);
            }
        }
    }
}
