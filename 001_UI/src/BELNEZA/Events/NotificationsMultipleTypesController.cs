/*
 * Sums the notification counts of every type in NotificationTypeList. An empty list falls back to
 * the single NotificationType, so one controller covers both cases.
 */
namespace BELNEZA.Events
{
	public class NotificationsMultipleTypesController : NotificationsListenerController
	{
		public NotificationType[] NotificationTypeList;
		
		protected override int GetNotificationCount(object config)
		{
			int count = 0;
			
			if (NotificationTypeList.Length > 0)
			{
				for (int i = 0; i < NotificationTypeList.Length; ++i)
				{
					count += NotificationsManager.Instance.GetNotificationsCountForType(NotificationTypeList[i]);
				}
			}
			else
			{
				count = NotificationsManager.Instance.GetNotificationsCountForType(NotificationType);
			}
			
			return count;			
		}
	}
}
