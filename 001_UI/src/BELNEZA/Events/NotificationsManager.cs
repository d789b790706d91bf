/*
 * A lazily created singleton: the first read of Instance builds it and loads the saved flags, and
 * every later caller shares the same in-memory map of type to id to payload. Each store or remove
 * goes through Changed, which rewrites the whole saved entry first and then broadcasts the type.
 * Reads never throw on a missing type or id. They answer with null, zero or a copy, so callers can
 * check counts before they read payloads.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace BELNEZA.Events
{
	/// <summary>
	/// Keeps the badge notifications by type and id, each with an optional payload (a product, a gem, a
	/// "new" flag...). Every change is broadcast as NOTIFICATIONS_UPDATED with the type. Entries whose payload
	/// is null or a bool (the seen/unseen flags) are kept in PlayerPrefs, so badges outlive the session; the
	/// other payloads are rebuilt by their owners.
	/// </summary>
	public class NotificationsManager
	{
		private const string PREFS_KEY = "Notifications";

		/// <summary>
		/// Created on the first read of Instance, so Load runs once per session. A later write to
		/// the prefs key from elsewhere is not read again.
		/// </summary>
		private static NotificationsManager _instance;

		private Dictionary<NotificationType, Dictionary<string, object>> _notifications = new Dictionary<NotificationType, Dictionary<string, object>>();

		public static NotificationsManager Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new NotificationsManager();
					_instance.Load();
				}
				return _instance;
			}
		}

		public void StoreNewNotification(NotificationType type, string id, object payload = null)
		{
			Dictionary<string, object> notifications;
			if (!_notifications.TryGetValue(type, out notifications))
			{
				notifications = new Dictionary<string, object>();
				_notifications.Add(type, notifications);
			}

			// The indexer overwrites the payload of an existing id. Storing the same id twice
			// keeps one entry but still saves and broadcasts each time.
			notifications[id] = payload;
			Changed(type);
		}

		public void RemoveNotification(NotificationType type, string id)
		{
			Dictionary<string, object> notifications;
			// A missing type or id is a silent no-op. Nothing is saved or broadcast unless an
			// entry was actually removed.
			if (_notifications.TryGetValue(type, out notifications) && notifications.Remove(id))
			{
				Changed(type);
			}
		}

		public void RemoveAllNotifications(NotificationType type)
		{
			if (_notifications.Remove(type))
			{
				Changed(type);
			}
		}

		/// <summary>
		/// A copy of the notifications of that type by id, or null when there are none.
		/// </summary>
		public Dictionary<string, object> GetNotificationsForType(NotificationType type)
		{
			Dictionary<string, object> notifications;
			// The caller gets its own dictionary, so it can iterate or change it while the manager
			// keeps changing.
			return _notifications.TryGetValue(type, out notifications) ? new Dictionary<string, object>(notifications) : null;
		}

		public object GetNotificationForID(NotificationType type, string id)
		{
			Dictionary<string, object> notifications;
			object payload;
			// Null covers both a missing entry and an entry stored with a null payload.
			// GetNotificationsCountForID tells the two apart.
			return _notifications.TryGetValue(type, out notifications) && notifications.TryGetValue(id, out payload) ? payload : null;
		}

		public int GetNotificationsCountForType(NotificationType type)
		{
			Dictionary<string, object> notifications;
			return _notifications.TryGetValue(type, out notifications) ? notifications.Count : 0;
		}

		public int GetNotificationsCountForID(NotificationType type, string id)
		{
			Dictionary<string, object> notifications;
			// Ids are unique within a type, so the result is only 0 or 1.
			return _notifications.TryGetValue(type, out notifications) && notifications.ContainsKey(id) ? 1 : 0;
		}

		private void Changed(NotificationType type)
		{
			// Every change rewrites the full set, so the cost grows with the total number of
			// entries.
			Save();
			GameEventsManager.Instance.BroadcastMessage(GameEventsConstants.NOTIFICATIONS_UPDATED, type);
		}

		private void Save()
		{
			// Only null and bool payloads are copied. A type that holds only other payloads gets
			// no key, so after a reload that type is absent entirely.
			Dictionary<NotificationType, Dictionary<string, bool?>> flags = new Dictionary<NotificationType, Dictionary<string, bool?>>();
			foreach (KeyValuePair<NotificationType, Dictionary<string, object>> notifications in _notifications)
			{
				foreach (KeyValuePair<string, object> notification in notifications.Value)
				{
					if (notification.Value == null || notification.Value is bool)
					{
						if (!flags.ContainsKey(notifications.Key))
						{
							flags.Add(notifications.Key, new Dictionary<string, bool?>());
						}
						// The cast to bool? maps a null payload to null and a boxed bool to true
						// or false. That is why only those two kinds pass the check above.
						flags[notifications.Key][notification.Key] = (bool?)notification.Value;
					}
				}
			}

			PlayerPrefs.SetString(PREFS_KEY, JsonConvert.SerializeObject(flags));
		}

		private void Load()
		{
			string saved = PlayerPrefs.GetString(PREFS_KEY, string.Empty);
			// Nothing has been saved yet, so the manager starts empty.
			if (string.IsNullOrEmpty(saved))
			{
				return;
			}

			Dictionary<NotificationType, Dictionary<string, bool?>> flags = JsonConvert.DeserializeObject<Dictionary<NotificationType, Dictionary<string, bool?>>>(saved);
			foreach (KeyValuePair<NotificationType, Dictionary<string, bool?>> notifications in flags)
			{
				Dictionary<string, object> loaded = new Dictionary<string, object>();
				foreach (KeyValuePair<string, bool?> notification in notifications.Value)
				{
					// A saved null comes back as null, and true or false come back as a boxed
					// bool. The payload kinds are the same as before the save.
					loaded[notification.Key] = notification.Value.HasValue ? (object)notification.Value.Value : null;
				}
				// Load runs before anything can be stored, so this assignment fills an empty map.
				_notifications[notifications.Key] = loaded;
			}
		}
	}
}
