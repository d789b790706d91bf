/*
 * Supplies rarity and health colors from a UIColors prefab that is loaded lazily on first use and
 * cached in static arrays shared by all callers. LoadColorsFromPrefab fills both arrays and orders
 * the health bands from highest start value to lowest. GetRarityColor and GetHealthColor call it
 * whenever their array is missing, and return white if the colors are still unavailable.
 */
using System;
using System.Linq;

using BELNEZA.Client.Gamedata;
using BELNEZA;
using UnityEngine;

/// <summary>
/// Helps with retrieving different colors for UI components
/// (Look in portal "[UI] - Common Color Schemes" for color schemes for UI components)
/// </summary>
namespace UI
{
    public class UIColorsHelper
    {
        static Color[] RarityColors;
        static UIColors.HealthColor[] HealthColors;

        /// <summary>
        /// Path to the ui colors prefab in Prefabs folder
        /// </summary>
        const string UICOLORS_PREFAB_PATH = "UI/0.0_Global/UIColors";

        #region initialization
        public static void LoadColorsFromPrefab()
        {
            GameObject obj = UIManager.LoadPrefab(UICOLORS_PREFAB_PATH, true, true, BELNEZA.AssetManager.AssetStorage.TEMPORARY);
            if (obj != null)
            {
                UIColors uiColors = obj.GetComponent<UIColors>();
                if (uiColors != null)
                {
                    RarityColors = uiColors.RarityColors;

                    //test sorter in case values are misplaced
                    uiColors.HealthColors.Sort((UIColors.HealthColor a, UIColors.HealthColor b) => { return b.StartValue.CompareTo(a.StartValue); });
                    // The sort happens on the prefab's own list before copying, so GetHealthColor
                    // can assume the first entry has the highest start value and the last has the
                    // lowest.
                    HealthColors = uiColors.HealthColors.ToArray();
                }
            }
        }

        public static Color GetRarityColor(int rarity)
        {
            Color color = Color.white;

            if(RarityColors == null)
            {
                LoadColorsFromPrefab();
            }

            if(RarityColors != null)
            {
                // Rarity is 1-based: rarity 1 maps to the first color, while 0, negatives or
                // values past the end of the array give white.
                int adjRarity = rarity - 1;
                if (adjRarity >= 0 && adjRarity < RarityColors.Length)
                {
                    color = RarityColors[adjRarity];
                }
            }

            return color;
        }

        public static Color GetHealthColor(float health)
        {
            Color color = Color.white;

            if (HealthColors == null || HealthColors.Length <= 0)
            {
                LoadColorsFromPrefab();
            }

            if (HealthColors != null && HealthColors.Length > 0)
            {
                // Health above the highest start value or below the lowest takes that end band's
                // color without blending.
                if (health > HealthColors[0].StartValue)
                {
                    color = HealthColors[0].Color;
                }
                else if (health < HealthColors[HealthColors.Length - 1].StartValue)
                {
                    color = HealthColors[HealthColors.Length - 1].Color;
                }
                else
                {
                    int before = 0, after = 0;
                    // Finds the first band whose start value health reaches, then blends from the
                    // band above it. With start values 1, 0.5 and 0, health 0.75 stops at index 1,
                    // so before is 0, the range is 0.5, curValue is 0.25 and the two colors mix
                    // halfway.
                    for (int i = 0; i < HealthColors.Length; ++i)
                    {
                        before = i - 1; after = i;
                        if (health >= HealthColors[i].StartValue)
                            break;
                    }

                    // Health exactly equal to the top start value stops at i = 0, giving before =
                    // -1; clamping makes both indices 0, so that band's color is returned
                    // unblended.
                    before = Mathf.Clamp(before, 0, HealthColors.Length);
                    after = Mathf.Clamp(after, 0, HealthColors.Length);

                    //lerp of the colors
                    float valueRange = Mathf.Abs(HealthColors[before].StartValue - HealthColors[after].StartValue);
                    float curValue = Mathf.Abs(health - HealthColors[before].StartValue) * 1f;
                    float lerpValue = 0;
                    if (valueRange != 0 && curValue != 0)
                    {
                        lerpValue = curValue / valueRange;
                    }
                    color = Color.Lerp(HealthColors[before].Color, HealthColors[after].Color, lerpValue);
                }
            }

            return color;
        }
    }
    #endregion
}
