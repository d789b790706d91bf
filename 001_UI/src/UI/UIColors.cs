/*
 * Holds inspector-set color tables: rarity colors, and health colors each paired with a starting
 * value.
 */
using System.Collections.Generic;
using UnityEngine;

namespace UI
{
    public class UIColors : MonoBehaviour
    {
        [System.Serializable]
        public class HealthColor
        {
            public float StartValue;
            public Color Color;
        }

        public Color[] RarityColors;
        public List<HealthColor> HealthColors;
    }
}
