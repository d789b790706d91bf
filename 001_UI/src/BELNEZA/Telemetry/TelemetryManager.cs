using System;
using System.Collections.Generic;
using BELNEZA.Client;
using BELNEZA.Client.Model;
using Cyletix.UnityNxSignal;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace BELNEZA.Telemetry
{
	/// <summary>
	/// Sends RedshiftAnalytics events through the NxSignal analytics SDK. An event goes out only
	/// when the game data's Telemetry section enables its type (and its str_1 as event id).
	/// </summary>
	public class TelemetryManager : MonoBehaviour
	{
		public const string ENVIRONMENT = "dev";

		private static TelemetryManager _instance;
		private bool _started;

		public static TelemetryManager Instance
		{
			get { return _instance; }
		}

		void Awake()
		{
			_instance = this;
		}

		void Start()
		{
			try
			{
				// A null app id makes the SDK read its api_key from its own settings resource.
				NxAnalytics.Instance.init(null, ENVIRONMENT, new Dictionary<string, object>());
				_started = true;
			}
			catch (Exception e)
			{
				UnityEngine.Debug.LogWarning("Telemetry disabled: " + e.Message);
			}
		}

		/// <summary>
		/// The event's fields become the event's values under their own names; eventType names the event.
		/// </summary>
		public void Send(RedshiftAnalytics stat)
		{
			if (stat == null || !_started || GamedataManager.Instance == null || GamedataManager.Instance.Gamedata == null || GamedataManager.Instance.Gamedata.Telemetry == null
				|| !GamedataManager.Instance.Gamedata.Telemetry.GetEnabled(stat.eventType, stat.str_1))
			{
				return;
			}
			var values = JObject.FromObject(stat).ToObject<Dictionary<string, object>>();
			values.Remove("eventType");
			try
			{
				NxAnalytics.Instance.SendMessage(stat.eventType, values);
				UnityEngine.Debug.Log("Telemetry sent: " + stat.eventType + " " + stat.str_1);
			}
			catch (Exception e)
			{
				UnityEngine.Debug.LogWarning("Telemetry event " + stat.eventType + " refused: " + e.Message);
			}
		}

		public void ButtonPressed(Button button)
		{
			if (button == null)
			{
				return;
			}
			var stat = new RedshiftAnalytics();
			stat.eventType = "button";
			stat.str_1 = button.name;
			stat.str_2 = GameModeManager.Instance != null ? GameModeManager.Instance.CurrentModeType.ToString() : string.Empty;
			Send(stat);
		}

		public void CompleteCampaignEvent(CampaignInfo info)
		{
			Send(CampaignEvent("campaign_complete", info));
		}

		public void RaidCampaignEvent(CampaignInfo info)
		{
			Send(CampaignEvent("campaign_raid", info));
		}

		private RedshiftAnalytics CampaignEvent(string eventType, CampaignInfo info)
		{
			var stat = new RedshiftAnalytics();
			stat.eventType = eventType;
			stat.str_1 = info.Chapter + "_" + info.Node;
			stat.num_1 = info.Chapter;
			stat.num_2 = info.Difficulty;
			stat.num_3 = info.Node;
			stat.num_4 = info.Value;
			return stat;
		}
	}
}
