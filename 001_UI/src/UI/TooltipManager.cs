using BELNEZA.Client;
using BELNEZA.Keystone.UI;
using UnityEngine;
using static BELNEZA.AssetManager;

namespace UI
{
	/// <summary>
	/// What a tooltip shows beyond its prefab.
	/// </summary>
	public class TooltipItemConfig
	{
		/// <summary>
		/// Countdown shown in the tooltip's timer; "energy" counts down to the next energy point.
		/// </summary>
		public string TimerID;
	}

	/// <summary>
	/// Shows one tooltip at a time on the popup layer. It goes away on the next tap anywhere or
	/// after a few seconds, and opening another replaces it.
	/// </summary>
	public class TooltipManager : MonoBehaviour
	{
		private const float SHOW_TIME = 3.0f;
		private const string TIMER_ENERGY = "energy";

		private static TooltipManager _instance;

		/// <summary>
		/// Made on first use and kept across scenes.
		/// </summary>
		public static TooltipManager Instance
		{
			get
			{
				if (_instance == null)
				{
					GameObject go = new GameObject("TooltipManager");
					DontDestroyOnLoad(go);
					_instance = go.AddComponent<TooltipManager>();
				}
				return _instance;
			}
		}

		private GameObject _tooltip;
		private float _shownAt;
		private int _shownFrame;

		public void ShowTooltip(string prefabPath, TooltipItemConfig config)
		{
			HideTooltip();

			_tooltip = UIManager.LoadPrefab(prefabPath, true, true, AssetStorage.TEMPORARY);
			if (_tooltip == null)
			{
				return;
			}

			WindowsManager.Instance.AddToCanvas(_tooltip, UILayer.POPUP);
			_shownAt = Time.unscaledTime;
			_shownFrame = Time.frameCount;

			if (config != null && config.TimerID == TIMER_ENERGY)
			{
				TimerWidgetController timer = _tooltip.GetComponentInChildren<TimerWidgetController>(true);
				if (timer != null)
				{
					// With full energy there is nothing to count down to, so the timer is hidden.
					double next = ClientManager.Instance.UserStat.PVE.GetTimeForNextEnergyPoint();
					timer.gameObject.SetActive(next > 0);
					if (next > 0)
					{
						timer.Init(next + ClientManager.Instance.GetUTCTime());
					}
				}
			}
		}

		public void HideTooltip()
		{
			if (_tooltip != null)
			{
				Destroy(_tooltip);
				_tooltip = null;
			}
		}

		private void Update()
		{
			if (_tooltip == null)
			{
				return;
			}

			// The tap that opened the tooltip does not close it.
			bool tapped = Input.GetMouseButtonDown(0) && Time.frameCount > _shownFrame;
			if (tapped || Time.unscaledTime - _shownAt > SHOW_TIME)
			{
				HideTooltip();
			}
		}
	}
}
