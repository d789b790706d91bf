/*
 * Sums the token totals of every Product stored in the gacha notifications, so the result counts
 * tokens rather than entries. Values of any other type are ignored; for example, products with
 * totals 3 and 2 give 5.
 */
using BELNEZA.Client.Model;

namespace BELNEZA.Events
{
	public class NotificationsGachaController : NotificationsListenerController
	{
		protected override int GetNotificationCount(object config)
		{
			System.Collections.Generic.Dictionary<string, object> notifications = NotificationsManager.Instance.GetNotificationsForType(NotificationType.GACHA);

			if(notifications != null)
			{
				int count = 0;
				foreach(object notification in notifications.Values)
				{
					Product product = notification as Product;
					if(product == null)
						continue;

					count += product.Tokens.Total;
				}

				return count;
			}
			return 0;
		}
	}

}
