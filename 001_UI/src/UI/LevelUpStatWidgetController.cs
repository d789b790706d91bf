/*
 * A row widget that shows one stat's localized name, icon and value, with the option to count up
 * from the old value to the new one. Set saves its inputs in _lastStatInfo. Replay reruns the row
 * from that snapshot, and ResetValue puts the old number back, so both depend on an earlier Set.
 */
using UnityEngine;
using System;
using TMPro;
using UnityEngine.UI;
using BELNEZA.Keystone.UI;
using BELNEZA.Client.Gamedata;

namespace UI
{
	public class LevelUpStatWidgetController : MonoBehaviour  
	{
		public TextMeshProUGUI Name;
		public TextMeshProUGUI Value;
		public TextMeshProUGUI NewValue;
		public Image Icon;
		public Image Background;

		public Animator Animator;
		public FXUIController StatFX;

		/// <summary>
		/// Snapshot of the last Set arguments. RowColor's black default is always overwritten by
		/// Set.
		/// </summary>
		public class Config
		{
			public string Id;
			public int OldValue;
			public int NewValue;
			public bool Animate;
			public Color RowColor = Color.black;

		}

		private Config _lastStatInfo;

		/// <summary>
		/// Description is used as the stat ID, so it builds both the localization key and the icon
		/// path.
		/// </summary>
		public void Set (StatInfo statInfo, int value, int newValue, bool animate = false, Color rowColor = default(Color))
		{
			Set (statInfo.Description, value, newValue, animate, rowColor);
		}

		public void ResetValue()
		{
			TMProExtension.StopAnimation(Value);
			Value.text = _lastStatInfo.OldValue.ToString();
		}

		public void Replay(bool animate = true)
		{
			if(_lastStatInfo != null)
			{
				Set(_lastStatInfo.Id, _lastStatInfo.OldValue, _lastStatInfo.NewValue, animate, _lastStatInfo.RowColor);
			}
		}

		public void Set (string statID, int value, int newValue, bool animate = false, Color rowColor = default(Color))
		{
			// Stops any count-up still running, so that a replay or reset does not race an earlier
			// animation.
			TMProExtension.StopAnimation (Value);

			// Store our current stat settings in case we need to restore the state of the stat row
			_lastStatInfo = new Config(){ 
				Id = statID, 
				OldValue = value, 
				NewValue = newValue, 
				Animate = animate,
				RowColor = rowColor,
			};

			Name.text = LocalizationManager.Instance.Localize ("ID_STAT_" + statID.ToUpper ());

			NewValue.text = string.Empty;
			// With value 10 and newValue 13, gain is 3 and the text is "13" followed by " +3" in
			// the bold rarity font. A gain of zero or less shows only the new value.
			int gain = newValue - value;
			string stringValue = string.Empty;

			if (gain > 0)
			{
				stringValue = newValue.ToString () +
					string.Format("<font=\"{0}\" material=\"{1}\"> +{2}</font>",
						"CHAPARRALPRO-BOLD SDF",
						"CHAPARRALPRO-rarity_02",
						gain);
			}
			else
			{
				stringValue = newValue.ToString ();
			}

			if (animate)
			{
				// Equal values have nothing to count, so the final text is shown right away.
				if (value == newValue)
				{
					Value.text = stringValue;
				}
				else
				{
					Value.text = value.ToString ();

					// The gain suffix appears only after the count-up ends, and then the stat
					// effect plays if one is set.
					Action animComplete = delegate() {
						Value.text = stringValue;
						if (StatFX != null)
						{
							StatFX.PlayEC ();
						}
					};

					TMProExtension.Animate (Value, value, newValue, animComplete);
				}
			}
			else
			{
				Value.text = stringValue;
			}

			Icon.sprite = UIManager.LoadSprite ("UI/CommonIcons/Stats/icon_stat_" + statID.ToLower(), false, BELNEZA.AssetManager.AssetStorage.TEMPORARY);

			// default(Color) is fully transparent black, and it disables the background.
			// Color.black is opaque, so it differs from the default and is applied as a colour.
			if (rowColor != default(Color))
			{
				Background.color = rowColor;
			}
			else
			{
				Background.enabled = false;
			}
		}
	}
}
