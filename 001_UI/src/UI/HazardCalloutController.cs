/*
 * Sets the callout's icon and localized title for one hazard from HazardManager lookups.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class HazardCalloutController : MonoBehaviour
    {
        public Image Icon;
        public TextMeshProUGUI Text;


        public void SetHazardInfo(HazardController hazard)
        {
            Icon.sprite = HazardManager.GetHazardIcon(hazard);
            Text.text = HazardManager.GetHazardLocalizedTitle(hazard, false);
        }
    }
}
