/*
 * Hub button for the Rainbow Road event that shows a countdown, a glow effect or neither. Refresh
 * runs on enable and again whenever the countdown finishes, and disabling the button stops the
 * timer's coroutines. Pressing the timer opens a locked alert and runs a countdown inside it that
 * closes the alert when it ends.
 */
using BELNEZA.Client;
using BELNEZA.Keystone.UI;
using UnityEngine;

namespace UI
{
	public class RainbowRoadHubButtonController : MonoBehaviour
	{
		public GameObject LockedGroup;
		public GameObject TimerGroup;
		public TimerWidgetController EventStartTimer;
		public GameObject FXObject;

		private void OnEnable()
		{
			Refresh();
		}

		private void OnDisable()
		{
			if(EventStartTimer != null)
			{
				EventStartTimer.StopAllCoroutines();
			}
		}

		public void OnClickTimer()
		{
			//=== SHOW FIRST
			Alert.Show( new Alert.Config
			{
				PrefabName = "UI/23.0_RainbowRoad/23.0.2_RainbowLocked",
				Title = LocalizationManager.Instance.Localize( "ID_23_0_3_RAINBOWCOOLDOWN_HEADER" ),
				Message = string.Empty,
			});

			//=== GRAB ONBJECT
			GameObject alert = null;
			// The alert instance is found by scanning every AlertController for a name starting
			// with the prefab name, so the search relies on Alert.Show having created it just
			// above.
			foreach(var candidate in FindObjectsOfType<AlertController>())
			{
				if(candidate.name.StartsWith( "23.0.2_RainbowLocked" ))
				{
					alert = candidate.gameObject;
					break;
				}
			}

			//=== CAST TO SCRIPT
			if(alert != null)
			{
				var alertController = alert.GetComponent<AlertController>();

				//=== GET TIMER
				var timer = alert.GetComponentInChildren<TimerWidgetController>( true );
				if(timer != null)
				{
					//=== SHOW TIMER
					timer.gameObject.SetActive( true );
					if(timer != null)
					{
						long endTime = EventBattleUtility.GetNextRainbowStartTime();
						timer.Init( endTime, () => 
						{
							alertController.Close();
						}, false);
					}
				}
			}
		}

		private void Refresh()
		{
			// While the locked group is hidden, an event end time of -1 is treated as no event
			// running: the countdown to the next start is shown and the effect hidden. Any other
			// value hides the timer and shows the effect.
			if(!LockedGroup.activeInHierarchy)
			{
				//=== GET TIME
				long endTime = EventBattleUtility.GetRainbowEventEndTime();

				//=== VERIFY TIMER IS OVER
				if(endTime == -1)
				{
					//=== VERIFY IT'S NOT ON COOLDOWN
					long nextRainbowTime = EventBattleUtility.GetNextRainbowStartTime();

					//=== INIT TIMER
					TimerGroup.SetActive( true );
					// Re-evaluates when the countdown ends, so the button switches to the effect
					// without being re-enabled.
					EventStartTimer.Init( nextRainbowTime, () => 
					{
						Refresh();
					}, false );

					FXObject.SetActive( false );
				}
				else
				{
					EventStartTimer.StopAllCoroutines();
					TimerGroup.SetActive( false );

					FXObject.SetActive( true );
				}
			}
			else
			{
				FXObject.SetActive( false );
				TimerGroup.SetActive( false );
			}
		}

		private void OnLockedStateChanged()
		{
			Refresh();
		}
	}
}
