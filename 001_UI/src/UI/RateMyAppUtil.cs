using static BELNEZA.AssetManager;
using BELNEZA.Client;
using BELNEZA.Keystone.UI;
using UnityEngine;

namespace UI
{
    public class RateMyAppUtil : MonoBehaviour
	{
		#region Constants
		//Data
		private const string RMA_USER_PREFS_TIMER_KEY = "RMA_USER_PREFS_TIMER_KEY";

		//Default Urls if we don't have them serverSide
		private const string URL_DEFAULT_RATE = "https://play.google.com/store/apps/details?id=YOUR_APP_ID";
		private const string URL_DEFAULT_FEEDBACK = "https://forum.game.example/";
		private const string URL_DEFAULT_ANDROID_RATE = "market://details?id=YOUR_APP_ID";
		private const string URL_DEFAULT_ANDROID_FEEDBACK = "https://forum.game.example/";
		private const string URL_DEFAULT_IOS_RATE = "itms-apps:itunes.apple.com/app/idYOUR_APP_ID";
		private const string URL_DEFAULT_IOS_FEEDBACK = "https://forum.game.example/";
		#endregion

		#region Members
		/// <summary>
		/// Static, so the flag lasts for the session across scenes until Trigger resets it.
		/// </summary>
		private static bool _showRateMyApp = false;
		#endregion

		// Enabled based on if we got the constants in
		public static bool Enabled
		{
			// The setter does nothing; the value is always worked out from the constants and saved
			// settings.
			get { return GamedataManager.Instance.Gamedata.Constants.IsRMAEnabled() && !IsRMAComplete(); }
			private set { }
		}

		//Explicitly show maybe rate my app after an action
		public static void Flag()
		{
			_showRateMyApp = true;
		}

		public static bool IsFlagged()
		{
			return _showRateMyApp;
		}

		//Trigger to show only after flagged
		public static void Trigger()
		{
			// The flag is cleared after every check that passes Enabled, so one Flag allows at
			// most one attempt.
			if (!Enabled)
				return;
            if (_showRateMyApp && CanStartRMASequence())
			{
				StartRateMyApp();
            }
			_showRateMyApp = false; //Set back to false once the checks happen
		}

		#region Checks
		//Explicitly can show this again
		private static bool CanStartRMASequence()
		{
			//Do not show if not enabled
			if (!Enabled)
			{
				return false;
			}
			// Players below the required level never see the prompt.
			if (ClientManager.Instance.UserStat.Level < GamedataManager.Instance.Gamedata.Constants.GetRMALevelRequirement())
			{
				return false;
			}

			//Explicit, once a rate/never is seen never again
			string userId = ClientManager.Instance.User.Id;
			// The key is per user; no timestamp means the prompt was never postponed, so it may
			// show now.
			if (!PlayerPrefs.HasKey(RMA_USER_PREFS_TIMER_KEY + userId))
            {
                return true;
			}

			//Compare with the current UTC
			if (GetExpireTime(userId) - ClientManager.Instance.GetUTCTime() > 0d)
            {
                return false;
            }

			return true;
		}
        #endregion

        #region Save Progress functions
        public static void UpdateRMAProgress(bool isComplete)
		{
            if (isComplete)
			{
				//After the first "never" don't show them again
				SettingsManager.Instance.CompleteRateMyApp();
			}
			else
            {
				//Lock it so it can only show it again after this time
                PlayerPrefs.SetFloat(RMA_USER_PREFS_TIMER_KEY + ClientManager.Instance.User.Id, (float)ClientManager.Instance.GetUTCTime());
			}
			PlayerPrefs.Save();
        }
        #endregion

        #region Util
		//Convert cooldown from hours into seconds
        private static float GetRMACooldownValue()
        {
			// For example, a constant of 24 gives 86400 seconds.
			return GamedataManager.Instance.Gamedata.Constants.GetRMATimerAmount() * (60 * 60);
        }

		//Get the expireTime, cutoff when it finished UpdateRMAProgress
		private static double GetExpireTime(string userId)
        {
			// With no saved key the fallback is now, so the result is now plus the cooldown.
			return PlayerPrefs.GetFloat(RMA_USER_PREFS_TIMER_KEY + userId, (float)ClientManager.Instance.GetUTCTime()) + GetRMACooldownValue();
        }

		public static bool IsRMAComplete()
        {
            return SettingsManager.Instance.Settings.RateMyAppComplete;
        }
        #endregion

        // Load up the RMA window
        private static void StartRateMyApp()
		{
            GameObject windowObj = WindowsManager.Instance.OpenWindow("UI/0.0_Global/19_Rate_App", UILayer.POPUP);
			if (windowObj != null)
			{
				RateMyAppController controller = windowObj.GetComponent<RateMyAppController>();
				if (controller != null)
				{
					controller.Init(UpdateRMAProgress, GoToRateApp, GoToGiveFeedback);
				}
			}
        }
        
        //Go to store rate
		public static void GoToRateApp()
		{
            UpdateRMAProgress(true);
            Application.OpenURL(GetRateLinkAndroid());
		}

		public static string GetRateLinkAndroid()
        {
			string url = GamedataManager.Instance.Gamedata.Constants.GetStringConstant("rma_url_android_rate");
			//Default as a backup in case it's missing
			if (string.IsNullOrEmpty(url))
			{
				url = URL_DEFAULT_ANDROID_RATE;
			}
			return url;
        }

		public static string GetFeedbackLinkAndroid()
		{
			string url = GamedataManager.Instance.Gamedata.Constants.GetStringConstant("rma_url_android_feedback");
			//Default as a backup in case it's missing
			if (string.IsNullOrEmpty(url))
			{
				url = URL_DEFAULT_ANDROID_FEEDBACK;
			}
			return url;
		}

		public static string GetRateLinkIOS()
		{
			string url = GamedataManager.Instance.Gamedata.Constants.GetStringConstant("rma_url_ios_rate");
			//Default as a backup in case it's missing
			if (string.IsNullOrEmpty(url))
			{
				url = URL_DEFAULT_IOS_RATE;
			}
			return url;
		}

		public static string GetFeedbackLinkIOS()
		{
			string url = GamedataManager.Instance.Gamedata.Constants.GetStringConstant("rma_url_ios_feedback");
			//Default as a backup in case it's missing
			if (string.IsNullOrEmpty(url))
			{
				url = URL_DEFAULT_IOS_FEEDBACK;
			}
			return url;
		}

		//Feedback link
		public static void GoToGiveFeedback()
		{
            UpdateRMAProgress(true);
            Application.OpenURL(GetFeedbackLinkAndroid());
		}
	}
}
