/*
 * Counts the notifications of this controller's type whose keys name abilities of the class set
 * through SetType.
 */
using BELNEZA.Client.Gamedata;

namespace BELNEZA.Events
{
	public class NotificationsCharacterAbilityController : NotificationsListenerController
	{
		private GameplayCommon.ClassTypes _classType;

		protected override int GetNotificationCount(object config)
		{
			// Count the ability notifications that belong to this class
			System.Collections.Generic.Dictionary<string, object> notifications = NotificationsManager.Instance.GetNotificationsForType(NotificationType);

			if(notifications != null)
			{
				int count = 0;
				foreach(string key in notifications.Keys)
				{
					// Keys are looked up as ability primary keys, and unknown keys are skipped.
					// For example, two keys for abilities of the matching class plus one unknown
					// key give 2.
					AbilityData ability = Client.GamedataManager.Instance.Gamedata.Abilities.FindByPK(key);
					if(ability == null)
						continue;

					if(ability.Class == _classType)
						++count;
				}

				return count;
			}
			return 0;
		}

		/// <summary>
		/// Sets both filters that GetNotificationCount reads, so call it before the count is taken.
		/// </summary>
		public void SetType(GameplayCommon.ClassTypes classType, NotificationType notificationType)
		{
			_classType = classType;
			NotificationType = notificationType;
		}
	}

}
