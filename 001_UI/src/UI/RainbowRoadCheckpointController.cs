/*
 * Checkpoint popup showing the wave reached and its gold reward. The close callback runs from
 * OnDestroy, so it fires however the window goes away.
 */
using System;
using BELNEZA.Keystone.UI;
using BELNEZA.Client.Model;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using BELNEZA.Keystone;
using static BELNEZA.AssetManager;
using BELNEZA;
using BELNEZA.Client.Service;
using Dialogs;
using UnityEngine;
using UnityEngine.UI;
using Spine.Unity.Modules;
using TMPro;
using CurrencyType = BELNEZA.Client.Constants.ECurrency;

namespace UI
{
	public class RainbowRoadCheckpointController : WindowController
	{
		public TextMeshProUGUI WaveText;
		public TextMeshProUGUI RewardText;
		private System.Action _onClose;

		public void Init( Config config, System.Action onClose )
		{
			_onClose = onClose;

			WaveText.text = string.Format( LocalizationManager.Instance.Localize( "ID_CALLOUT_WAVE" ), config.Wave );
			// A TextMeshPro sprite tag picks the gold icon from the "currency" sprite asset by the
			// enum's numeric value, followed by the amount.
			var text = string.Format( "<sprite=\"currency\" index={0}>", (int)CurrencyType.GOLD ) + " " + config.Reward;
			RewardText.text = RewardText.text = text;
		}

		private void OnDestroy()
		{
			if(_onClose != null)
			{
				_onClose();
			}
		}

		/// <summary>
		/// Values the caller fills in before calling Init.
		/// </summary>
		public class Config
		{
			public int Wave;
			public int Reward;
		}
	}
}
