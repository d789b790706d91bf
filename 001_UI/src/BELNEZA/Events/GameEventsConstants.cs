/*
 * Holds the string ids used to register and broadcast events through GameEventsManager. Every id
 * except one has the same text as its constant name. GetAllConstants uses reflection to list the
 * ids by field name.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace BELNEZA.Events
{
	/*
	 * Event name should follow this format:
	 * Object part: 
	 * - e.g. "ATTACK", "SKILL_1"
	 * Action part: "ENABLED" or "DISABLED"
	 * - e.g. "ATTACK_ENABLED", "SKILL_1_DISABLED"
	 * Final pattern: [OBJECT]_[ACTION]. Use upper case for everything.
	 */

	public class GameEventsConstants
	{
		/// <summary>
		/// Ids are compared as plain strings in GameEventsManager, so two constants with the same
		/// value would reach the same listeners.
		/// </summary>
		public const string USER_STATS_UPDATED = "USER_STATS_UPDATED";
		public const string BACK_BUTTON_PRESSED = "BACK_BUTTON_PRESSED";
		public const string NOTIFICATIONS_UPDATED = "NOTIFICATIONS_UPDATED";
		public const string CARD_POPUP_ENABLED = "CARD_POPUP_ENABLED";
		public const string CARD_POPUP_DISABLED = "CARD_POPUP_DISABLED";
		public const string ABILITY_CARD_UPDATED = "ABILITY_CARD_UPDATED";
		public const string ACCOUNT_UPDATED = "ACCOUNT_UPDATED";
		/// <summary>
		/// Its value ends in an underscore, and unlike every other constant here, its name differs
		/// from its value.
		/// </summary>
		public const string PRISM_SHOP_PREFIX = "PRISM_SHOP_";
		public const string GUILD_MESSAGE_RECEIVED = "GUILD_MESSAGE_RECEIVED";
		public const string QUEST_RECEIVED = "QUEST_RECEIVED";
		public const string ON_QUIT_LOADOUT = "ON_QUIT_LOADOUT";
		public const string OPEN_CAMPAIGN_NODE = "OPEN_CAMPAIGN_NODE";
		public const string ON_PLAYER_LEVEL_UP = "ON_PLAYER_LEVEL_UP";
		public const string INVENTORY_POPUP_ENABLED = "INVENTORY_POPUP_ENABLED";
		public const string INVENTORY_POPUP_DISABLED = "INVENTORY_POPUP_DISABLED";
		public const string EVENT_OPEN_GACHA = "EVENT_OPEN_GACHA";
		public const string ON_CHAT_CONNECTED = "ON_CHAT_CONNECTED";
		public const string ON_CARD_DONATED = "ON_CARD_DONATED";
		public const string ON_CARD_REQUESTED = "ON_CARD_REQUESTED";
		public const string ON_GUILD_MEMBER_KICKED = "ON_GUILD_MEMBER_KICKED";
		public const string ON_GUILD_FRIENDLY_BATTLE_MESSAGE = "ON_GUILD_FRIENDLY_BATTLE_MESSAGE";
		public const string REFRESH_PVP_CHEST_SLOTS = "REFRESH_PVP_CHEST_SLOTS";
		public const string LATEST_PVP_CHEST_SLOTS = "LATEST_PVP_CHEST_SLOTS";
		public const string ON_PVP_CHEST_OPENING = "ON_PVP_CHEST_OPENING";
		public const string ANIMATE_PVP_MAIN_VIEW = "ANIMATE_PVP_MAIN_VIEW";
		public const string ANIMATE_STAR_CHEST_COUNT = "ANIMATE_STAR_CHEST_COUNT";
		public const string PRODUCT_PURCHASE_SUCCESSFUL = "PRODUCT_PURCHASE_SUCCESSFUL";
		public const string PRODUCT_PURCHASE_FAILED = "PRODUCT_PURCHASE_FAILED";
		public const string FTE_EVENT = "FTE_EVENT";
		public const string CLICKABLE_CHEST_READY = "CLICKABLE_CHEST_READY";
		public const string REPLAY_KIT_OPTIONS_CHANGED = "REPLAY_KIT_OPTIONS_CHANGED";
		public const string ANDROID_VIDEO_CAPTURE_OVERLAY_STATE_CHANGED = "ANDROID_VIDEO_CAPTURE_OVERLAY_STATE_CHANGED";
		public const string ON_MAIN_MODE_FADE_IN = "ON_MAIN_MODE_FADE_IN";

		/// <summary>
		/// Returns the constant names, not their values. The two match for every entry except
		/// PRISM_SHOP_PREFIX, whose name is listed rather than "PRISM_SHOP_".
		/// </summary>
		public static List<string> GetAllConstants()
		{
			// GetFields with no flags returns all public fields, static or instance, so any public
			// field added to this class would also appear in the list.
			FieldInfo[] fields = typeof(GameEventsConstants).GetFields();

			List<string> events = new List<string>();
			for(int i = 0; i < fields.Length; i++)
			{
				events.Add(fields[i].Name);
			}

			return events;
		}
	}
}
