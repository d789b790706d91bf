/*
 * TriggerEvent broadcasts the stored EventString through GameEventsManager and does nothing if the
 * string is null or empty.
 */
using UnityEngine;
using BELNEZA.Events;

namespace UI
{
    [System.Serializable]
    public class UIAnimEventController : MonoBehaviour
    {
        [HideInInspector]
        public string EventString;

        public void TriggerEvent()
        {
            if (string.IsNullOrEmpty(EventString)) { return; }

            //Broadcast

            GameEventsManager.Instance.BroadcastMessage(EventString);
        }
    }
}
