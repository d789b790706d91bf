/*
 * Fills one stat row. The name is localized from the stat description, the icon path is built from
 * the same description in lower case, and the value can carry a formatted delta. When Animate is
 * set and the value has changed, the label starts at PreviousValue and TMProExtension counts
 * toward the new value. The callback then replaces the label with the final string, including any
 * delta.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
	public class StatWidgetController : MonoBehaviour
	{
		public TextMeshProUGUI Name;
		public TextMeshProUGUI Value;
		public Image Icon;
		public Image Background;

		public class Options
		{
			public int PreviousValue = 0;
			public bool Animate = false;
			public string DeltaFormat = "<font=\"CHAPARRALPRO-BOLD SDF\" material=\"CHAPARRALPRO-rarity_02\"> +{0}</font>";
            /// <summary>
            /// Black is the default, so the background stays visible. Only an all-zero Color makes
            /// Set disable it.
            /// </summary>
            public Color RowColor = Color.black;
		}

		public void Set(BELNEZA.Client.Gamedata.StatInfo statInfo, int value, int delta, Options options = null)
		{
			if (options == null)
			{
				options = new Options();
			}
			Name.text = LocalizationManager.Instance.Localize("ID_STAT_" + statInfo.Description.ToUpper());

			var stringValue = string.Empty;
			// Only positive deltas are appended. For example, value 12 with delta 3 gives 12
			// followed by the styled +3.
			if (delta > 0)
			{
				stringValue = value + string.Format(options.DeltaFormat, delta);
			}
			else
			{
				stringValue = value.ToString();
			}

			if (options != null)
			{
				if (options.Animate)
				{
					if (options.PreviousValue == value)
					{
						Value.text = stringValue;
					}
					else
					{
						Value.text = options.PreviousValue.ToString();
						TMProExtension.Animate(Value, options.PreviousValue, value, () =>
                        {
                            Value.text = stringValue;
                        }, 1f, 1);
					}
				}
				else
				{
					Value.text = stringValue;
				}

                // Load Icon
                Icon.sprite = UIManager.LoadSprite("UI/CommonIcons/Stats/icon_stat_" + statInfo.Description.ToLower());

                // Let's style the row here, if applicable
				if (options.RowColor != new Color())
                {
					Background.color = options.RowColor;
				}
                else
                {
					Background.enabled = false;
				}
			}
		}
	}
}
