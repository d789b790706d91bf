/*
 * Locks or unlocks one hub feature button: locking hides the button itself, while unlocking shows
 * it and its agglomeration objects, unless the campaign-complete FTE key has been seen. Each shown
 * object is synced to its controller's current stage. The lock state and alert config are then
 * passed on to a HubButton component, if the button has one. Drags on the button move the campaign
 * map.
 */
using UnityEngine;

using BELNEZA;

using BELNEZA.Keystone.UI;

using static BELNEZA.Keystone.UI.Alert;
public class HubButtonController : MonoBehaviour
{
    public bool AgglomerateButtons = false;
    public CampaignMap.MapCanvasController MapController;
    public AgglomerationObject[] AgglomerationObjects;
    public string Name = string.Empty;

    void OnDrag()
    {
        if (MapController != null)
        {
            MapController.DragMap();
        }
    }

    public void SetLocked(bool locked, int levelToUnlock, Alert.Config lockedConfig)
    {
        gameObject.SetActive(!locked);

        for (int i = 0; i < AgglomerationObjects.Length; i++)
        {
            AgglomerationObjects[i].gameObject.SetActive(!locked && !BELNEZA.Client.FTEManager.Instance.HasFTESeen(BELNEZA.FTEKeyConstants.CAMPAIGN_COMPLETE_KEY));

            // activeSelf reads the flag set just above, so only objects that were turned on get
            // their stage restored.
            if (!locked && AgglomerationObjects[i].gameObject.activeSelf)
            {
                AgglomerationObjects[i].SetToAbsoluteStage(AgglomerationObjects[i].Controller.GetStageState());
            }
        }

        HubButton hubButton = gameObject.GetComponent<HubButton>();
        if (hubButton != null)
        {
            hubButton.SetLocked(locked, levelToUnlock, lockedConfig);
        }
    }
}
