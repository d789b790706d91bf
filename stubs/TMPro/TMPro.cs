// Stand-in for TextMesh Pro (namespace TMPro): text components keep their text and settings; nothing is laid out or drawn.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions { TopLeft = 257, Top = 258, TopRight = 260, Left = 513, Center = 514, Right = 516, BottomLeft = 1025, Bottom = 1026, BottomRight = 1028 }

    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] protected string m_text = "";
        private readonly TMP_TextInfo _textInfo = new TMP_TextInfo();

        public virtual string text { get => m_text; set { m_text = value ?? ""; SetVerticesDirty(); } }
        public void SetText(string sourceText) => text = sourceText;
        public Color32 faceColor { get; set; } = new Color32(255, 255, 255, 255);
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        public TMP_FontAsset font { get; set; }
        public float fontSizeMax { get; set; } = 72f;
        public TMP_TextInfo textInfo => _textInfo;
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_TextInfo
    {
        public TMP_LinkInfo[] linkInfo = new TMP_LinkInfo[0];
    }

    /// <summary>No text is laid out, so textInfo.linkInfo stays empty.</summary>
    public struct TMP_LinkInfo
    {
        public string GetLinkID() => string.Empty;
    }

    public static class TMP_TextUtilities
    {
        /// <summary>No text is laid out, so no link is ever under a point.</summary>
        public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera) => -1;
    }

    public abstract class TMP_Asset : ScriptableObject
    {
    }

    public class TMP_FontAsset : TMP_Asset
    {
        public void ReadFontDefinition() { }
    }

    [Serializable]
    public class TMP_Sprite
    {
        public int id;
        public string name;
    }

    public class TMP_SpriteAsset : TMP_Asset
    {
        public List<TMP_Sprite> spriteInfoList = new List<TMP_Sprite>();
    }

    public class TMP_SubMesh : MonoBehaviour { }
    public class InlineGraphic : MaskableGraphic { }
}
