/*
 * Shows one hero's health on the battle results screen and applies the post-battle heal. It reads
 * the hero's used health from EventBattleUtility and draws the current value. It then animates the
 * bar and text toward the healed value and writes the new used amount back, so each call moves
 * stored health forward once. A hero at zero health is healed only when the restore fraction is
 * exactly 1.
 */
using UnityEngine;
using UnityEngine.UI;
using BELNEZA.Keystone.UI;
using BELNEZA.Client.Model;
using BELNEZA.Client;
using BELNEZA.Keystone;
using BELNEZA;
using BELNEZA.Client.Gamedata;
using TMPro;
using Dialogs;
using static BELNEZA.AssetManager;
using BELNEZA.Events;

namespace UI
{
	public class RainbowRoadBattleResultsCellController : MonoBehaviour
	{
		public TextMeshProUGUI CharacterName;
		public Image CharacterImage;
		public FXUIController FXController;
		public ProgressBarWidgetController HealthBar;
		public Image HealthBarImage;
		public TextMeshProUGUI HealthText;
		public UIMaterialController ImageMaterialController;

		/// <summary>
		/// Effect name template; {0} is replaced with the character ID.
		/// </summary>
		private const string CHARACTER_STAT_UP_EC = "ec_ui_stats_{0}_default";

		public void Init( Character character, float healPercentage )
		{
			if (character == null)
			{
				return;
			}

			CharacterName.text = character.GetCharacterData().GetLocalizedName();
			CharacterImage.sprite = UIManager.LoadSprite( "UI/CommonIcons/Portraits/icon_levelup_" + character.ID, false, AssetStorage.TEMPORARY );

			int maxHealth = character.GetMaxHealth();
			int healthUsed = EventBattleUtility.GetCharacterHealthUsed( character.ID );
			int currentHealth = maxHealth - healthUsed;
			currentHealth = currentHealth < 0 ? 0 : currentHealth;

			// A knocked-out hero stays grey at "0/max", and its stored used health is left
			// unchanged.
			if(currentHealth == 0 && healPercentage != 1)
			{
				ImageMaterialController.desaturation = 1;
				HealthBar.Set( 0, string.Empty );
				HealthText.text = "0/" + maxHealth;
			}
			else
			{
				ImageMaterialController.desaturation = 0;

				if(currentHealth == -1)
				{
					currentHealth = maxHealth;
				}
				else if(currentHealth < 0)
				{
					currentHealth = 0;
				}
				else if(currentHealth > maxHealth)
				{
					currentHealth = maxHealth;
				}

				var healthPercentage = (float)currentHealth / (float)maxHealth;
				HealthBar.Set( healthPercentage, string.Empty );
				HealthText.text = currentHealth + "/" + maxHealth;

				//=== ANIMATE
				var newHealth = (int)(currentHealth + maxHealth * healPercentage);
				if(newHealth > maxHealth)
				{
					newHealth = maxHealth;
				}

				var newPercentage = (float)newHealth / (float)maxHealth;
				// Colored by the healed fraction, before the grow animation reaches it.
				HealthBarImage.color = UIColorsHelper.GetHealthColor( newPercentage );

				HealthBar.Grow( newPercentage, null );
				HealthText.Animate( newHealth + "/" + maxHealth, HealthBar.AnimConstantTime, false );


				var leftHealthUsed = maxHealth - newHealth;
				EventBattleUtility.SetCharacterHealthUsed( character.ID, leftHealthUsed );


				//=== PLAY EC
				FXController.ECString = string.Format( CHARACTER_STAT_UP_EC, character.ID );
				FXController.PlayEC();
			}
		}
	}
}
