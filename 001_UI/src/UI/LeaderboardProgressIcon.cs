/*
 * Draws the rank-movement marker on a leaderboard row: an equals icon when there is no change,
 * otherwise a coloured arrow with the size of the move.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace UI
{
    public class LeaderboardProgressIcon : MonoBehaviour
    {
        [SerializeField] private Image _EqualIcon;

        [SerializeField] private Image _ProgressIcon;
        [SerializeField] private TextMeshProUGUI _ProgressNumber;

        /// <summary>
        /// A reused scale whose y sign flips the arrow sprite; x and z stay 1.
        /// </summary>
        private Vector3 _invertScale = new Vector3(1, -1f, 1);

        public void SetProgressValue(int progress)
        {
            // If any reference is missing, the call does nothing.
            if(_EqualIcon == null || _ProgressIcon == null || _ProgressNumber == null)
            {
                return;
            }

            // Zero shows only the equals icon and returns before any colour or scale changes.
            if (progress == 0)
            {
                _EqualIcon.gameObject.SetActive(true);
                _ProgressIcon.gameObject.SetActive(false);
                _ProgressNumber.gameObject.SetActive(false);
                return;
            }
            else
            {
                _EqualIcon.gameObject.SetActive(false);
                _ProgressIcon.gameObject.SetActive(true);
                _ProgressNumber.gameObject.SetActive(true);
            }

            //postive progress
            if (progress > 0)
            {
                _ProgressNumber.color = Color.green;
                _ProgressIcon.color = Color.green;
                // Positive progress is green with y = -1, and negative is red with y = 1, so the
                // arrow is mirrored between the two cases.
                _invertScale.y = -1;
            }
            else//negative progress
            {
                _ProgressNumber.color = Color.red;
                _ProgressIcon.color = Color.red;
                _invertScale.y = 1;
            }

            _ProgressIcon.rectTransform.localScale = _invertScale;

            // Only the magnitude is shown; for example, -4 shows 4 in red. SetMaterialDirty marks
            // the text material for a rebuild after the colour change.
            _ProgressNumber.text = Mathf.Abs(progress).ToString();
            _ProgressNumber.SetMaterialDirty();
        }
    }
}
