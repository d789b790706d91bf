/*
 * While the FTE system is on and the companion-unlock step is not complete, companion notification
 * types are left out of the sum. Otherwise the base sum is used.
 */
namespace BELNEZA.Events
{
	public class NotificationsMultiLoadoutController : NotificationsMultipleTypesController
	{
		protected override int GetNotificationCount(object config)
		{
			int count = 0;

			if (NotificationTypeList.Length > 0 && Setup.FTEEnabled && !FTE.FtueManager.Instance.IsFTEComplete(BELNEZA.Client.GamedataManager.Instance.Gamedata.Constants.GetCompanionUnlockFTEID()))
			{
				for (int i = 0; i < NotificationTypeList.Length; ++i)
				{
					// For example, with the types {X, COMPANIONS} during that step, only X is
					// counted.
					if (NotificationTypeList[i] != NotificationType.COMPANIONS && NotificationTypeList[i] != NotificationType.COMPANIONS_UPGRADABLE)
					{
						count += NotificationsManager.Instance.GetNotificationsCountForType(NotificationTypeList[i]);
					}
				}
			}
			else
			{
				count = base.GetNotificationCount(config);
			}
			
			return count;
		}
	}
}
