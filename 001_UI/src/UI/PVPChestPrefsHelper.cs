/*
 * Stores per-slot PVP chest info (chest ID, state, slot) as JSON in PlayerPrefs. Keys are
 * "PVP_CHEST_SLOT_PREF_INFO_" plus the slot number, prefixed with the current user's nickname, so
 * each account on a device keeps its own entries. Reads return null when nothing is stored. The
 * bulk methods scan slots from 0 up to the maximum slot count in the gamedata constants. Each
 * write and delete saves PlayerPrefs immediately.
 */
using Newtonsoft.Json;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using UnityEngine;

namespace UI
{
	public class PVPChestPrefsHelper
	{
		public class Config
		{
			public string ChestId;
			public PVPChestSlotController.ChestState State;
			public int Slot;
		}

		/// <summary>
		/// Returns null when the key is missing or empty, since PlayerPrefs.GetString then returns
		/// an empty string.
		/// </summary>
		public static Config GetChestSlotPrefs(int slot)
		{
			string pref = GetUserPrefString("PVP_CHEST_SLOT_PREF_INFO_" + slot);

			if (string.IsNullOrEmpty(pref))
			{
				return null;
			}

			return JsonConvert.DeserializeObject<Config>(pref);
		}

		public static void StoreChestSlotPrefs(int slot, Config config)
		{
			string pref = JsonConvert.SerializeObject(config);
			SetUserPrefString("PVP_CHEST_SLOT_PREF_INFO_" + slot, pref);
		}

		public static void DeleteChestSlotPrefs(int slot)
		{
			if (UserPrefsHasKey("PVP_CHEST_SLOT_PREF_INFO_" + slot))
			{
				DeleteUserPrefString("PVP_CHEST_SLOT_PREF_INFO_" + slot);
			}
		}

		/// <summary>
		/// Only slots that already have an entry are rewritten. An entry that deserializes to null
		/// is written back as the JSON text "null".
		/// </summary>
		public static void SetAllChestStates(PVPChestSlotController.ChestState state)
		{
			int totalChests = GamedataManager.Instance.Gamedata.Constants.GetMaxPVPChestSlots();
			for (int i = 0; i < totalChests; i++)
			{
				if (UserPrefsHasKey("PVP_CHEST_SLOT_PREF_INFO_" + i))
				{
					string pref = GetUserPrefString("PVP_CHEST_SLOT_PREF_INFO_" + i);

					Config config = JsonConvert.DeserializeObject<Config>(pref);
					if (config != null)
					{
						config.State = state;
					}
					pref = JsonConvert.SerializeObject(config);
					SetUserPrefString("PVP_CHEST_SLOT_PREF_INFO_" + i, pref);
				}
			}
		}

		/// <summary>
		/// Returns the first slot, in index order, whose stored state matches. Slot is overwritten
		/// with that index, whatever value was stored.
		/// </summary>
		public static Config GetSlotPrefsByState(PVPChestSlotController.ChestState state)
		{
			int totalChests = GamedataManager.Instance.Gamedata.Constants.GetMaxPVPChestSlots();
			for (int i = 0; i < totalChests; i++)
			{
				if (UserPrefsHasKey("PVP_CHEST_SLOT_PREF_INFO_" + i))
				{
					string pref = GetUserPrefString("PVP_CHEST_SLOT_PREF_INFO_" + i);

					Config config = JsonConvert.DeserializeObject<Config>(pref);
					if (config.State == state)
					{
						config.Slot = i;
						return config;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Without a ClientManager instance, the nickname is empty and the bare key is used. These
		/// four helpers repeat the same prefixing.
		/// </summary>
		private static bool UserPrefsHasKey(string key)
		{
			string nickname = string.Empty;
			if (ClientManager.Instance != null)
			{
				nickname = ClientManager.Instance.User.Nickname;
			}
			return PlayerPrefs.HasKey(nickname + key);
		}

		private static string GetUserPrefString(string key)
		{
			string nickname = string.Empty;
			if (ClientManager.Instance != null)
			{
				nickname = ClientManager.Instance.User.Nickname;
			}
			return PlayerPrefs.GetString(nickname + key);
		}

		private static void SetUserPrefString(string key, string setString)
		{
			string nickname = string.Empty;
			if (ClientManager.Instance != null)
			{
				nickname = ClientManager.Instance.User.Nickname;
			}
			PlayerPrefs.SetString(nickname + key, setString);
			PlayerPrefs.Save();
		}

		private static void DeleteUserPrefString(string key)
		{
			string nickname = string.Empty;
			if (ClientManager.Instance != null)
			{
				nickname = ClientManager.Instance.User.Nickname;
			}
			PlayerPrefs.DeleteKey(nickname + key);
			PlayerPrefs.Save();
		}
	}

}
