/*
 * Counts the gem-crafting notifications for gems of the type set through SetType that can be
 * crafted now from the quantities held in the inventory.
 */
using BELNEZA.Client.Gamedata;

namespace BELNEZA.Events
{
	public class NotificationsGemsController : NotificationsListenerController
	{
		private string _type;

		protected override int GetNotificationCount(object config)
		{
			// Get the number of gems that we can craft based on the resources we have
			System.Collections.Generic.Dictionary<string, object> notifications = NotificationsManager.Instance.GetNotificationsForType(BELNEZA.Events.NotificationType.GEM_CRAFTING);

			if(notifications != null)
			{
				int count = 0;
				foreach(object notification in notifications.Values)
				{
					GemData gem = notification as GemData;
					if(gem == null)
						continue;

					if (gem.Type.Equals(_type))
					{
                        bool hasAllResources = true;

                        // A gem counts only if every required item is held in at least the
                        // required quantity, and the first shortfall ends the check. For example,
                        // a gem needing 3 of A and 1 of B, with 5 A and 0 B held, fails on B and
                        // is not counted.
                        foreach(GamedataKeyValueStringInteger pair in gem.RequiredItems)
						{
							int resources = InventoryManager.Instance.GetQuantity(pair.Key);
							if(resources < pair.GetValue())
							{
								hasAllResources = false;
								break;
							}
						}

                        if(hasAllResources)
                        {
							count++;
                        }
					}
				}

				return count;
			}
			return 0;
		}

		public void SetType(string type)
		{
			_type = type;
		}
	}
}
