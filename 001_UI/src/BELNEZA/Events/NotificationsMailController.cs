/*
 * Counts mail notification entries whose value is a boxed true. False values and values of any
 * other type are ignored, so setting an entry to false drops it from the count without removing
 * it.
 */
namespace BELNEZA.Events
{
	public class NotificationsMailController : NotificationsListenerController
	{
		protected override int GetNotificationCount(object config)
		{
			// Count the mail notifications that are flagged as set
			System.Collections.Generic.Dictionary<string, object> notifications = NotificationsManager.Instance.GetNotificationsForType(NotificationType.MAIL);
			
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
