/*
 * Shows a popup for an unlocked achievement, putting its description in the title and building the
 * body text from its reward list. Only Title and Body are filled in.
 */
using System;
using BELNEZA.Client.Gamedata;
using TMPro;
using static BELNEZA.AssetManager;
using UnityEngine;
using Object = UnityEngine.Object;
using UnityEngine.UI;

namespace UI {
	public class AchievementsUnlockedPopupController : BELNEZA.Keystone.UI.WindowController {
		[SerializeField] public TextMeshProUGUI Title;
		[SerializeField] public TextMeshProUGUI Progress;
		[SerializeField] public TextMeshProUGUI Percentage;
		[SerializeField] public Transform ProgressBar;
		[SerializeField] public TextMeshProUGUI Body;

		public void Init( AchievementData data ) {
			this.Title.text = data.Description;

			this.Body.text = "This is just a grey box but here are the rewards you got: ";
			for( int i = 0; i < data.Rewards.Count; ++i ) {
				// Each reward adds its icon text, an asterisk, its quantity and a space, so two
				// rewards with quantities 3 and 1 give "iconA*3 iconB*1 " with a trailing space.
				this.Body.text += data.Rewards[i].GetIcon() + "*" + data.Rewards[i].GetQuantity() + " ";
			}
		}

		public void OpenAchievements() {
			
		} 
	}
} // end namespace UI
