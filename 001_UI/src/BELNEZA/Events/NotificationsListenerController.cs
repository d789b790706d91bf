using TMPro;
using UnityEngine;

namespace BELNEZA.Events
{
	/// <summary>
	/// A badge for one notification type: while enabled it follows NOTIFICATIONS_UPDATED, shows its badge
	/// objects when the count is above zero and writes the count into NotificationCount.
	/// </summary>
	public class NotificationsListenerController : MonoBehaviour
	{
		public NotificationType NotificationType;
		public GameObject[] NotificationObjects = new GameObject[0];
		public TextMeshProUGUI NotificationCount;

		protected void OnEnable()
		{
			GameEventsManager.Instance.RegisterListener(GameEventsConstants.NOTIFICATIONS_UPDATED, UpdateNotification);
			UpdateNotification(NotificationType);
		}

		protected void OnDisable()
		{
			GameEventsManager.Instance.UnregisterListener(GameEventsConstants.NOTIFICATIONS_UPDATED, UpdateNotification);
		}

		protected virtual int GetNotificationCount(object config)
		{
			return NotificationsManager.Instance.GetNotificationsCountForType(NotificationType);
		}

		protected virtual void UpdateNotification(object config)
		{
			int count = GetNotificationCount(config);
			for (int i = 0; i < NotificationObjects.Length; i++)
			{
				if (NotificationObjects[i] != null)
				{
					NotificationObjects[i].SetActive(count > 0);
				}
			}

			if (NotificationCount != null)
			{
				NotificationCount.text = count > 0 ? count.ToString() : string.Empty;
			}
		}
	}
}
