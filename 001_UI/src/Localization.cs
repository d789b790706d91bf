/*
 * Fills a TextMeshPro label, or failing that a legacy UI Text, with the localized string for
 * LOC_ID; it also runs in the editor, and Refresh can be called again after the language changes.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class Localization : MonoBehaviour
{
    public string LOC_ID;

    // Use this for initialization
    void Start( )
    {
        Refresh();
    }

    public void Refresh()
    {
        TMPro.TextMeshProUGUI tmpText = GetComponent<TMPro.TextMeshProUGUI>();

        // The TMP path also takes the manager's font when one is loaded; the legacy Text path only
        // sets text, and nothing changes while no manager exists.
        if (tmpText != null && LocalizationManager.Instance != null)
        {
            if (LocalizationManager.Instance.LocFont != null)
                tmpText.font = LocalizationManager.Instance.LocFont;

            if (LOC_ID.Length > 0)
                tmpText.text = LocalizationManager.Instance.Localize(LOC_ID);
        }
        else if (tmpText == null)
        {
            Text text = GetComponent<Text>();
            if (text != null && LocalizationManager.Instance != null)
            {
                if (LOC_ID.Length > 0)
                    text.text = LocalizationManager.Instance.Localize(LOC_ID);
            }
        }
    }
}
