/*
 * A rate-the-app popup with a main screen that branches to a rate screen or a feedback screen.
 * Init supplies three optional callbacks, and each button closes the window after calling the
 * matching one. Only "later" and "never" report back through the first callback.
 */
using System;
using static BELNEZA.AssetManager;
using BELNEZA.Keystone.UI;
using UnityEngine;

namespace UI
{
    public class RateMyAppController : WindowController
    {
		#region Serializable
		[SerializeField]
        private GameObject _MainGroup;
        [SerializeField]
        private GameObject _RateUsGroup;
        [SerializeField]
        private GameObject _FeedbackGroup; 

		#endregion

		/// <summary>
		/// Receives true for "never" and false for "later"; null is allowed because every call is
		/// checked.
		/// </summary>
		private Action<bool> _updateRMA;
		private Action _onRate;
		private Action _onFeedback;

		public void Init(Action<bool> updateRMA, Action onRate, Action onFeedback)
		{
			_updateRMA = updateRMA;
			_onRate = onRate;
			_onFeedback = onFeedback;
		}

		#region Util
		private void ToggleScreen(GameObject obj, bool enable)
		{
			if (obj != null)
			{
				obj.SetActive(enable);
			}
		}
        #endregion

        #region Button functions
        public void OnHavingFunTrue()
        {
            ToggleScreen(_MainGroup, false);
            ToggleScreen(_RateUsGroup, true);
		}

		public void OnHavingFunFalse()
        {
            ToggleScreen(_MainGroup, false);
            ToggleScreen(_FeedbackGroup, true);
		}

		public void OnButtonLater()
        {
            Close();
		}

		/// <summary>
		/// Calls base.Close directly so the private Close, which would report false, is skipped.
		/// </summary>
		public void OnButtonNever()
		{
			if (_updateRMA != null)
			{
                _updateRMA(true);
			}
			base.Close(); //Never show it again
		}

		public void OnButtonRate()
        {
			if (_onRate != null)
			{
				_onRate();
			}
			base.Close();
		}

		public void OnGiveFeedback()
		{
			if (_onFeedback != null)
			{
				_onFeedback();
			}
			base.Close();
		}

		/// <summary>
		/// This private method hides the base Close, so calling Close inside this class reports
		/// false and then closes the window.
		/// </summary>
		private void Close()
		{
			if (_updateRMA != null)
			{
                _updateRMA(false);
			}
			base.Close();
		}
        #endregion
    }
}
