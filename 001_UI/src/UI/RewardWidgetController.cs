/*
 * Shows a reward icon through the base SetIcon and the quantity as text, so 3 becomes x3.
 */
using TMPro;

namespace UI
{
    public class RewardWidgetController : IconWidgetBaseController
    {
        public TextMeshProUGUI Amount;

        public void Init(string iconPath, int quantity)
        {
            SetIcon(iconPath);
            Amount.text = "x" + quantity;
        }
    }
}
