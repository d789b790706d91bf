/*
 * Counts prism-shop notification entries whose value is a boxed true, ignoring false and non-bool
 * values. A missing table gives 0.
 */
namespace BELNEZA.Events
{
	public class NotificationsPrismController : NotificationsListenerController
	{
		protected override int GetNotificationCount(object config)
		{
			System.Collections.Generic.Dictionary<string, object> notifications = NotificationsManager.Instance.GetNotificationsForType(NotificationType.PRISM_SHOP);

			if(notifications != null)
			{
				int count = 0;
				foreach(string key in notifications.Keys)
				{
					if(notifications[key] is bool && (bool)notifications[key])
						count++;
				}
				
				return count;
			}
			return 0;
		}
	}

}
