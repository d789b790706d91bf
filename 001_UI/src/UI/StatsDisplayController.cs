/*
 * Rebuilds a stat list with one StatWidget per StatInfo. Rows alternate colors and show each value
 * at the given level and rarity. A row can also carry an extra amount. When both a character and
 * gems are given, that amount is the gem bonus in a styled format. Otherwise, when nextLevel is
 * non-zero, it is the gain to that level.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using BELNEZA.Client.Model;
using BELNEZA.Client.Gamedata;

namespace UI
{
    public class StatsDisplayController : MonoBehaviour
    {
        public Transform StatsGroup;

        public Color Row1;
        public Color Row2;

        // Generic level
        public void SetStats(
            int level, List<StatInfo> stats, Character chr = null, 
            List<GemData> gems = null, int nextLevel = 0, int rarity = -1, bool animate = false)
        {
            // Destroy is deferred to the end of the frame, so the old widgets stay until then.
            foreach (Transform t in StatsGroup.transform)
            {
                Destroy(t.gameObject);
            }

            for (int i = 0; i < stats.Count; i++)
            {
                StatInfo info = stats[i];

                Color rowColor = Color.black;
                if (i % 2 == 0)
                {
                    rowColor = Row1;
                }
                else
                {
                    rowColor = Row2;
                }

                int stat = info.Growth(level, rarity);
                int delta = 0;

                StatWidgetController.Options options = new StatWidgetController.Options();
                options.Animate = animate;
                options.RowColor = rowColor;

                // GEM CHECK! (Character)
                if (chr != null && gems != null)
                {
                    // info.ID must match a StatDataType name exactly, or Enum.Parse throws an
                    // ArgumentException.
                    StatDataType statDataType = (StatDataType)Enum.Parse(typeof(StatDataType), info.ID);
                    delta = chr.GetGemValueByStatDataType(statDataType, gems);
                    options.DeltaFormat = "<font=\"CHAPARRALPRO-BOLD SDF\" material=\"CHAPARRALPRO-rarity_05\"> (+{0})</font>";
                }
                
                // Comparison
                else if (nextLevel != 0)
                {
                    // For example, a Growth of 120 at this level and 130 at nextLevel gives a
                    // delta of 10.
                    delta = info.Growth(nextLevel, rarity) - stat;
                }

                // A previous value is set only from level 2 up; at level 1, level - 1 is 0, so the
                // animation has no earlier value.
                if (animate && level - 1 > 0)
                {
                    options.PreviousValue = info.Growth(level - 1, rarity);
                }

                GameObject statWidget = UIManager.LoadPrefab("UI/Widgets/StatWidget", true, true, BELNEZA.AssetManager.AssetStorage.TEMPORARY);
                statWidget.transform.SetParent(StatsGroup, false);

                StatWidgetController controller = statWidget.GetComponent<StatWidgetController>();
                controller.Set(info, stat, delta, options);
            }
        }
    }
}
