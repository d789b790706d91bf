/*
 * Supplies background colours for trigger and condition sections of an IMGUI layout, chosen by
 * string id. BeginBackgroundColor opens a vertical group that uses the box skin with a small
 * texture of the chosen colour, and EndBackgroundColor closes it, so every Begin call needs a
 * matching End call. GetConfig loads the component from a prefab under Resources.
 */
using UnityEngine;
using BELNEZA.Keystone;

namespace BridaRio
{
    public class BridaRioConfig : MonoBehaviour
    {
        public Color TriggerBackgroundColor;
        public Color ConditionBackgroundColor;

        public const string TRIGGER_LAYOUT = "trigger_layout";
        public const string CONDITION_LAYOUT = "condition_layout";
       	 
        
        /// <summary>
        /// Each call builds a new 2x2 texture filled with the colour for one of the two known ids.
        /// Any other id returns null.
        /// </summary>
        public Texture2D GetTexture(string id)
        {
            switch(id)
            {
                case TRIGGER_LAYOUT:
                    return GUIUtils.MakeTexture(2,2,TriggerBackgroundColor);

                case CONDITION_LAYOUT:
                    return GUIUtils.MakeTexture(2, 2, ConditionBackgroundColor);

                default:
                    return null;
            }
        }

        public static void BeginBackgroundColor(string id, BridaRioConfig config)
        {
            var texture = config.GetTexture(id);
            GUILayout.BeginVertical(new GUIStyle(GUI.skin.box) { normal = { background = texture } });
            if (texture != null)
                DestroyImmediate(texture);
        }

        public static void EndBackgroundColor()
        {
            GUILayout.EndVertical();
        }

        /// <summary>
        /// Loads the "Configs/BridaRioConfig" prefab from Resources on every call and returns its
        /// BridaRioConfig component.
        /// </summary>
        public static BridaRioConfig GetConfig()
        {
            GameObject o = Resources.Load("Configs/BridaRioConfig") as GameObject;
            return o.GetComponent<BridaRioConfig>();
        }
    }
}
