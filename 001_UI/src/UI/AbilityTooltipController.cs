/*
 * Shows or hides an ability tooltip. Passing false or no ability hides it; otherwise it activates
 * itself and sets the title to the ability's localized name.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace UI
{
	public class AbilityTooltipController : MonoBehaviour 
	{
		public TextMeshProUGUI Title;
		public TextMeshProUGUI Body;	

        #region Public Methods
        public void ToggleAbilityInfo(bool active, AbilityController ability = null)
        {
            if (!active || ability == null)
            {
                this.gameObject.SetActive(false);
                return;
            }

            this.gameObject.SetActive(true);
            this.Title.text = ability.AbilityBase.GetAbilityData().GetLocalizedName();
            Debug.LogError("fix");
        }

        #endregion
    }
}
