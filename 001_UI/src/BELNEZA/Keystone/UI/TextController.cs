using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BELNEZA.Keystone.UI
{
    /// <summary>
    /// A label for text the players write (names, guild names, chat): it shows text and color on
    /// the TextMesh Pro label of its object or children, else on a legacy Text.
    /// </summary>
    public class TextController : MonoBehaviour
    {
        private string _text = string.Empty;
        private Color _color = Color.white;

        public string text
        {
            get { return _text; }
            set
            {
                _text = value ?? string.Empty;
                TextMeshProUGUI label = GetComponentInChildren<TextMeshProUGUI>(true);
                if (label != null)
                {
                    label.text = _text;
                    return;
                }

                Text legacy = GetComponentInChildren<Text>(true);
                if (legacy != null)
                {
                    legacy.text = _text;
                }
            }
        }

        public Color color
        {
            get { return _color; }
            set
            {
                _color = value;
                Graphic label = GetComponentInChildren<TextMeshProUGUI>(true);
                if (label == null)
                {
                    label = GetComponentInChildren<Text>(true);
                }

                if (label != null)
                {
                    label.color = value;
                }
            }
        }
    }
}
