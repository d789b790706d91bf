/*
 * Fills one quest list cell from an achievement and the gamedata row found by the achievement's
 * ID. It sets the icon, the localized title, a completion checkmark and a progress bar with
 * "done/total" text. Init must run before OnSelect, because OnSelect hands the stored achievement
 * back to the owning layout controller to show its details. ToggleSelect only switches the
 * highlight.
 */
using System;
using BELNEZA.Client.Model;
using BELNEZA.Keystone.UI;
using BELNEZA.Client;
using UnityEngine.UI;
using BELNEZA.Client.Gamedata;
using static BELNEZA.AssetManager;
using BELNEZA;
using TMPro;

namespace UI
{
	public class QuestCellController : ScrollViewCell
	{
		public Image Icon;
		public TextMeshProUGUI Title;
		public TextMeshProUGUI Progress;

		public ProgressBarWidgetController ProgressBar;
		public UnityEngine.GameObject SelectedGlow;
		public UnityEngine.GameObject Checkmark;

		private Achievement _achievement;
		public Achievement Achievement
		{
			get { return _achievement; }
		}

		private BookAchievementsLayoutController _layoutController;

		public void Init( Achievement achievement, BookAchievementsLayoutController layoutController )
		{
			_achievement = achievement;
			_layoutController = layoutController;

			var data = GamedataManager.Instance.Gamedata.Achievements.FindByPK( achievement.ID );

			//=== ICON
			if (Icon != null)
			{
				if(data.Icon != null)
				{
					// Tries the quest icon folder first and then the character icon folder under
					// the same "icon_" name, so a quest can reuse a hero's icon.
					Icon.sprite = UIManager.LoadSprite( "UI/CommonIcons/Quests/icon_" + data.Icon, false, AssetStorage.TEMPORARY );

					if(Icon.sprite == null)
					{
						Icon.sprite = UIManager.LoadSprite( "UI/CommonIcons/Characters/icon_" + data.Icon, false, AssetStorage.TEMPORARY );
					}
				}
				
				// Also reached when both lookups above returned nothing, so the cell falls back to
				// the generic quest icon.
				if(Icon.sprite == null || data.Icon == null)
				{
					Icon.sprite = UIManager.LoadSprite( "UI/CommonIcons/Quests/icon_quests_generic", false, AssetStorage.TEMPORARY );
				}
			}

			//=== TITLE
			Title.text = LocalizationManager.Instance.Localize( data.Title );

			if(Checkmark != null)
			{
				if(achievement.Progress >= achievement.Total)
				{
					Checkmark.SetActive( true );
				}
				else
				{
					Checkmark.SetActive( false );
				}
			}

			//=== PROGRESS BAR
			if (ProgressBar != null)
			{
				// A completed achievement without a positive total is rewritten to 1/1 on the
				// model itself, so the bar reads full instead of 0/0.
				if(achievement.Completed && achievement.Total <= 0)
				{
					achievement.Progress = 1;
					achievement.Total = 1;
				}

				float progressValue = 0;
				string progressText = achievement.Progress + "/" + achievement.Total;
				// A total of zero or less leaves the bar empty; for example, 3 of 5 gives "3/5"
				// and a bar value of 0.6.
				if(achievement.Total > 0)
				{
					progressValue = (float)achievement.Progress / (float)achievement.Total;
				}
				Progress.SetText(progressText);
				ProgressBar.Set(progressValue, progressText);
			}
		}

		public void OnSelect()
		{
			_layoutController.ShowDetails( _achievement );
		}

		public void ToggleSelect( bool on )
		{
			SelectedGlow.SetActive( on );
		}
	}
}
