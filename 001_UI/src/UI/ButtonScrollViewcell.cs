/*
 * Scroll view cell holding a label and a click callback. Init sets the text when that field is
 * assigned and stores the callback; OnClickCell invokes the callback if one was given.
 */
using BELNEZA.Keystone.UI;
using TMPro;
using UnityEngine;

namespace UI
{
    public class ButtonScrollViewcell : ScrollViewCell
    {
        #region Public Properties
        [SerializeField] private TextMeshProUGUI _ButtonText;
        private System.Action _onClickCell;
        #endregion

        #region UI Event
        /// <summary>
        /// Calling Init again replaces the earlier callback.
        /// </summary>
        public void Init(string buttonText, System.Action onClick)
        {
            _onClickCell = onClick;
            if (_ButtonText != null)
            {
                _ButtonText.text = buttonText;
            }
        }
        public void OnClickCell()
        {
            if (_onClickCell != null)
            {
                _onClickCell();
            }
        }
        #endregion
    }
}
