using UnityEngine;

/// <summary>
/// <para>UI Component for statuses which takes the family ID as a parameter and initializes the icon using the gameplay utility and plays the flash animation.</para>
/// </summary>
public class StatusIconController : MonoBehaviour
{
    public GameObject IconImageContainer;
    public GameObject IconBackground;

    private GameObject _iconObj;

    public void Init(string familyID)
    {
        if (IconImageContainer == null)
        {
            return;
        }

        // The old icon is always removed first, so an empty familyID clears the icon.
        if (_iconObj != null)
        {
            Destroy(_iconObj);
        }

        if (string.IsNullOrEmpty(familyID))
        {
            return;
        }

        _iconObj = GameplayUtility.CreatePropertyIcon(familyID, IconImageContainer.transform);
        // Puts the new icon last in its container, then the container last among its siblings, so
        // both draw on top.
        _iconObj.transform.SetAsLastSibling();
        IconImageContainer.transform.SetAsLastSibling();
        _iconObj.AddComponent<UIMaterialConnector>();
    }
}
