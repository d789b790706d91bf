/*
 * Shows or hides a loading-screen tip: a null ID hides the tip object and stops, and any other ID
 * shows it and fills the text with that ID's localized string.
 */
using UnityEngine;
using TMPro;

public class LoadingScreenProtipController : MonoBehaviour
{
    public GameObject ProtipObject;
    public TextMeshProUGUI ProtipText;

    public void SetProTip(string locID)
    {
        if (locID == null)
        {
            if (ProtipObject != null)
            {
                ProtipObject.SetActive(false);
            }

            return;
        }

        if (ProtipObject != null)
        {
            ProtipObject.SetActive(true);
        }

        if (ProtipText != null)
        {
            ProtipText.SetText(LocalizationManager.Instance.Localize(locID));
        }
    }

}
