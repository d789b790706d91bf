/*
 * Colors a rarity gem's glow and picks its rarity icon sprite once in Init, then lets callers show
 * or hide the parts; OnDestroy clears both sprite references.
 */
using UnityEngine;
using UnityEngine.UI;
using static BELNEZA.AssetManager;

namespace UI
{
	/// <summary>
	/// Handles ability gem displays
	/// Assumes that the rarity will not change afterwards
	/// </summary>
	public class AbilityRarityGem : MonoBehaviour 
	{
		public Image GemGlow;

		public Image GemIcon;

		public AbilityRarityGem()
		{
		}

		public void Init(int rarity)
		{
			if(GemGlow != null)
			{
				GemGlow.color = UIColorsHelper.GetRarityColor(rarity);
			}

			if (GemIcon != null)
            {
                // The rarity is appended after a literal 0, so rarity 3 loads icon_rarity_03; if
                // neither this nor the common fallback loads, the previous sprite stays.
                Sprite sprite = UIManager.LoadSprite("UI/CommonIcons/Card/icon_rarity_0" + rarity, false, AssetStorage.TEMPORARY);
                if (sprite == null) {
                    sprite = UIManager.LoadSprite("UI/CommonIcons/Card/icon_rarity_01", false, AssetStorage.TEMPORARY); //fallback to common for unknown sprites
                }

				if (sprite != null)	
				{
					GemIcon.sprite = sprite;
				}
			}
		}

		public void SetState(bool state)
		{
			GemGlow.gameObject.SetActive(state);
			GemIcon.gameObject.SetActive(state);
		}

		/// <summary>
		/// Unlike SetState, this leaves the icon's active state untouched.
		/// </summary>
		public void ToggleGlow(bool state)
		{
            GemGlow.gameObject.SetActive(state);
		}

		private void OnDestroy()
		{
            if (GemGlow != null) {
                GemGlow.sprite = null;
            }
            if (GemIcon != null) {
                GemIcon.sprite = null;
            }
		}
	}
}
