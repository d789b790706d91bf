/*
 * Shows the badge objects when the count is positive and writes "!" in place of a number, clearing
 * the text when the count is zero.
 */
namespace BELNEZA.Events
{
	public class NotificationsFizzChatController : NotificationsListenerController
	{
		protected override void UpdateNotification(object config)
		{
			int count = GetNotificationCount(config);
			for(int i = 0; i < NotificationObjects.Length; i++)
			{
				NotificationObjects[i].SetActive(count > 0);
			}
			
			if (NotificationCount != null)
			{
				NotificationCount.text = count > 0 ? "!" : string.Empty;
			}
		}
	}

}
