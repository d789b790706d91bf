using UnityEngine;

namespace BELNEZA.Keystone.UI
{
    public class ColorUtil
    {
        /// <summary>
        /// Converts a Color32 to a hex value string
        /// </summary>
        /// <param name="color">The color to convert</param>
        /// <returns>The hex string</returns>
        public static string ColorToHex(Color32 color)
        {
            string hex = color.r.ToString("X2") + color.g.ToString("X2") + color.b.ToString("X2");
            return hex;
        }

        /// <summary>
        /// Converts a hex string to a unity color
        /// </summary>
        /// <param name="hex">The hex string of the color</param>
        /// <returns></returns>
        public static Color HexToColor(string hex)
        {
            byte r = byte.Parse(hex.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
            byte g = byte.Parse(hex.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
            byte b = byte.Parse(hex.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
            // 255 means full opacity
            return new Color32(r, g, b, 255);
        }
    }
}
