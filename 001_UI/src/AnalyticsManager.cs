/*
 * Builds analytics event payloads as string-keyed dictionaries from game state held by the client,
 * inventory, campaign and character managers. Awake publishes the component through Instance.
 * SetupUserId must run before any Report method does anything, and SetupUserBattleId should run
 * after it and before any battle events. Each Report method checks the same two gates, copies its
 * info object's fields into a new dictionary and calls AddCommonEvents to append account-wide
 * fields. Purchases take a separate path in ReportRevenueEvent, which also reports the purchase to
 * the FizzManager ingestion client, Adjust and Facebook.
 */
using UnityEngine;
using System.Collections.Generic;
using BELNEZA;
using BELNEZA.Client;
using BELNEZA.Client.Model;
using Newtonsoft.Json;
using System;
using com.adjust.sdk;

public class AnalyticsManager : MonoBehaviour {
	/// <summary>
	/// Set in Awake with no uniqueness check, so Instance returns whichever AnalyticsManager ran
	/// Awake most recently, and null before any has.
	/// </summary>
	private static AnalyticsManager _instance;

	/// <summary>
	/// Empty until SetupUserId runs. Every Report method except ReportRevenueEvent's first call
	/// returns early while this is empty, so events raised before login produce nothing.
	/// </summary>
	private string userId = string.Empty;
	/// <summary>
	/// Shared by the battle start, interaction, stats and result events, so they all carry the same
	/// battle_id until SetupUserBattleId runs again.
	/// </summary>
	private string battleId = string.Empty;

	#region Analytics Info

	/// <summary>
	/// The info classes below are plain field bags that callers fill and pass to the matching
	/// Report method, which copies them key by key. Unset fields keep their initializer values, so
	/// string fields yield either "placeholder" or an empty string.
	/// </summary>
	public class EconomyInfo {
		public string economy_type = "placeholder";
		public string virtual_currency = string.Empty;
		public int virtual_currency_amount = 0;
		public int virtual_currency_free_amount = 0;
		public int virtual_currency_paid_amount = 0;
		public int virtual_currency_balance = 0;
		public string action = "placeholder";
		public string source = "placeholder";
		public string target = "placeholder";
	}

	public class RankInfo {
		public string rank_type = "placeholder";
		public int rank_minor_change = 0;
		public int rank_major_change = 0;
		public int rank_minor_balance = 0;
		public int rank_major_balance = 0;
	}

	public class BattleStatsInfo {
		public string battle_stat_type = string.Empty;
		public int c_wave_number = 0;
		public string c_character = string.Empty;
		public string c_ability_id = string.Empty;
		public int c_ability_level = 0;
		public int c_ability_times_used = 0;
		public int c_ability_times_drawn = 0;
		public string c_companion = string.Empty;
		public int c_companion_level = 0;
		public int c_companion_might = 0;
	}

	public class BattleInteractionInfo {
		public string action = "placeholder";
		public string source = "placeholder";
		public string target = "placeholder";
		public string battle_type = string.Empty;
		public string battle_target_player_id = "placeholder";
		public string battle_target = string.Empty;
		public string c_character = string.Empty;
		public int interaction_time;
		public int interaction_value;
	}

	public class BattleStartInfo {
		public string battle_type = string.Empty;
		public string battle_target = string.Empty;
		public string battle_target_player_id = "placeholder";
		public string c_character = string.Empty;
		public int c_character_might = 0;
		public int c_character_level = 0;
		public int c_character_gems = 0;
		public List<string> c_loadout = new List<string>();
		public int c_campaign_energy = 0;
	}

	public class InventoryInfo {
		public string eventType = "placeholder";
		public string source = "placeholder";
		public string action = "placeholder";
		public string target = "placeholder";
		public int target_quantity = 0;
		public int stack_quantity = 0;
		public int target_balance = 0;
		public int target_quality = 0;
		public int target_rarity = 0;
		public int target_value = 0;
		public string inventory_type = "placeholder";
		public int inventory_free_space = 0;
		public int inventory_max_space = 0;
	}

	public class SocialGroupInfo {
		public string socialgroup_type = "guild";
		public string socialgroup_id = string.Empty;
		public int socialgroup_membership = 0;
		public string action = "placeholder";
		public string target = "placeholder";
		public string target_player_id = "placeholder";
		public string socialgroup_name = string.Empty;
		public string socialgroup_value = "placeholder";
		public string c_location = "placeholder";
		public string c_type = "placeholder";
		public string c_character = "placeholder";
	}

	public class BattleResultInfo {
		public string battle_type = string.Empty;
		public string battle_target = string.Empty;
		public string battle_target_player_id = "placeholder";
		public bool result_is_win = false;
		public int result_value = 0;
		public int result_duration = 0;
		public string c_character = string.Empty;
		public List<string> c_loadout = new List<string>();
		public int c_character_level = 0;
		public int c_character_might = 0;
		public int c_character_gems = 0;
		public int c_innate_abilities_used = 0;
		public int c_other_abilities_used = 0;
		public int c_revives_used = 0;
		public float c_average_framerate = 0;
		public int c_mana_used = 0;
		public int c_energy_gained = 0;
		public int c_waves_cleared = 0;
		public int c_campaign_energy = 0;
		public int c_player_went_first = 0;
	}
	#endregion

	/// <summary>
	/// Reads the static field only; nothing here creates an instance when none exists.
	/// </summary>
	public static AnalyticsManager Instance
	{
		get
		{
			return _instance;
		}
	}
	void Awake()
	{
		_instance = this;
	}

	/// <summary>
	/// Must run before SetupUserBattleId, because the non-PvP battle id is built from userId.
	/// </summary>
	public void SetupUserId() { 
		userId = ClientManager.Instance.User.Id;
	}

	/// <summary>
	/// PvP fight types reuse the server match id, so both players' events can share it. Every other
	/// fight type gets userId, a dash and the client's UTC time. With userId "u1" and a time value
	/// of 500, the id is "u1-500". If userId is still empty, the id starts with "-".
	/// </summary>
	public void SetupUserBattleId() { 
		switch( BattleManager.Instance.GetFightType() ) {
			case BattleManager.FightType.TYPE_PVP:
			case BattleManager.FightType.TYPE_PVP_ASYNC:
			case BattleManager.FightType.TYPE_PVP_TRAINING:
				battleId = ClientManager.Instance.PVPService.MatchID;
				break;
			default:
				battleId = userId + "-" + ClientManager.Instance.GetUTCTime();
				break;
		}
	}

	/// <summary>
	/// Every Report method opens with the same two gates: server calls must be enabled and userId
	/// must be set. If either fails, the method returns without building anything.
	/// </summary>
	public void ReportActivityEvent(string action, string target) {
		if( !Setup.ShouldCallServer() )
			return;

		if(string.IsNullOrEmpty(userId))
		{
			return;
		}

		Dictionary<string, object> ActivityEvent = new Dictionary<string, object>();
		ActivityEvent.Add("developer_player_id", userId);
		ActivityEvent.Add("action", action);
		ActivityEvent.Add("target", target);
		AddCommonEvents(ActivityEvent);
	}

	/// <summary>
	/// The skipped flag goes into the payload as a bool under c_skipped.
	/// </summary>
	public void ReportFunnelEvent(string id, string step, bool skipped=false) {
		if( !Setup.ShouldCallServer() )
			return;
		
		if(string.IsNullOrEmpty(userId))
		{
			return;
		}

		Dictionary<string, object> FunnelEvent = new Dictionary<string, object>();
		FunnelEvent.Add("developer_player_id", userId);
		FunnelEvent.Add("funnel_id", id);
		FunnelEvent.Add("funnel_step", step);
		FunnelEvent.Add("c_skipped", skipped );
		AddCommonEvents(FunnelEvent);
	}

	// progression
	public void ReportProgressionEvent(string id, int major_balance = 0, int minor_balance = 0, int major_advancement = 0, int minor_advancement = 0, string tgt = "") {
		if( !Setup.ShouldCallServer() )
			return;
		
		if(string.IsNullOrEmpty(userId)) {
			return;
		}

		Dictionary<string, object> progressionEvent = new Dictionary<string, object>();
		progressionEvent.Add("prog_type", id);
		progressionEvent.Add("developer_player_id", userId);

		// An empty or null target is replaced with "placeholder", so prog_target is always present
		// and non-empty.
		if(!string.IsNullOrEmpty(tgt)) {
			progressionEvent.Add("prog_target", tgt);
		} else {
			progressionEvent.Add("prog_target", "placeholder");
		}
		
		progressionEvent.Add("prog_major_balance", major_balance);
		progressionEvent.Add("prog_minor_balance", minor_balance);

		progressionEvent.Add("prog_major_advancement", major_advancement);
		progressionEvent.Add("prog_minor_advancement", minor_advancement);

		AddCommonEvents(progressionEvent);
	}

	/// <summary>
	/// Copies the four rank counters as given; nothing here checks that each change is consistent
	/// with its balance.
	/// </summary>
	public void ReportRankEvent(RankInfo rankInfo) {
		if( !Setup.ShouldCallServer() )
			return;

		if(string.IsNullOrEmpty(userId))
		{
			return;
		}

		Dictionary<string, object> RankEvent = new Dictionary<string, object>();
		RankEvent.Add("rank_type", rankInfo.rank_type);
		RankEvent.Add("developer_player_id", userId);
		RankEvent.Add("rank_minor_change", rankInfo.rank_minor_change);
		RankEvent.Add("rank_minor_balance", rankInfo.rank_minor_balance);
		RankEvent.Add("rank_major_change", rankInfo.rank_major_change);
		RankEvent.Add("rank_major_balance", rankInfo.rank_major_balance);
		AddCommonEvents(RankEvent);
	}

	/// <summary>
	/// battle_id comes from the last SetupUserBattleId call, not from the info object.
	/// </summary>
	public void ReportBattleStatsEvent(BattleStatsInfo battleStatsInfo) {
		if( !Setup.ShouldCallServer() )
			return;
		
		if(string.IsNullOrEmpty(userId))
		{
			return;
		}

		Dictionary<string, object> BattleStatsEvent = new Dictionary<string, object>();
		BattleStatsEvent.Add("developer_player_id", userId);
		BattleStatsEvent.Add("battle_id", battleId);
		BattleStatsEvent.Add("battle_stat_type", battleStatsInfo.battle_stat_type);
		BattleStatsEvent.Add("c_wave_number", battleStatsInfo.c_wave_number);
		BattleStatsEvent.Add("c_character", battleStatsInfo.c_character);
		BattleStatsEvent.Add("c_ability_id", battleStatsInfo.c_ability_id);
		BattleStatsEvent.Add("c_ability_level", battleStatsInfo.c_ability_level);
		BattleStatsEvent.Add("c_ability_times_used", battleStatsInfo.c_ability_times_used);
		BattleStatsEvent.Add("c_ability_times_drawn", battleStatsInfo.c_ability_times_drawn);
		BattleStatsEvent.Add("c_companion", battleStatsInfo.c_companion);
		BattleStatsEvent.Add("c_companion_level", battleStatsInfo.c_companion_level);
		BattleStatsEvent.Add("c_companion_might", battleStatsInfo.c_companion_might);

		AddCommonEvents(BattleStatsEvent);
	}

	public void ReportBattleInteractionEvent(BattleInteractionInfo battleInteractionInfo) {
		if( !Setup.ShouldCallServer() )
			return;

		if(string.IsNullOrEmpty(userId))
		{
			return;
		}

		Dictionary<string, object> battleInteractionEvent = new Dictionary<string, object>();
		battleInteractionEvent.Add("developer_player_id", userId);
		battleInteractionEvent.Add("battle_id", battleId);
		battleInteractionEvent.Add("battle_type", battleInteractionInfo.battle_type);
		battleInteractionEvent.Add("battle_target_player_id", battleInteractionInfo.battle_target_player_id);
		battleInteractionEvent.Add("action", battleInteractionInfo.action);
		battleInteractionEvent.Add("source", battleInteractionInfo.source);
		battleInteractionEvent.Add("target", battleInteractionInfo.target);
		battleInteractionEvent.Add("c_character", battleInteractionInfo.c_character);
		// Both interaction values are ints on the info class but are stored as floats in the
		// payload.
		battleInteractionEvent.Add("interaction_time", (float)battleInteractionInfo.interaction_time);
		battleInteractionEvent.Add("interaction_value", (float)battleInteractionInfo.interaction_value);

		AddCommonEvents(battleInteractionEvent);
	}

	/// <summary>
	/// Besides the two common gates, an empty economy_type also drops the event. The value is used
	/// only as this gate and is never added to the dictionary.
	/// </summary>
	public void ReportEconomyEvent(EconomyInfo eInfo) {
		if( !Setup.ShouldCallServer() )
			return;
		
		if(string.IsNullOrEmpty(userId) || 
		   string.IsNullOrEmpty(eInfo.economy_type)) {
			return;
		}

		// This writes into the caller's EconomyInfo, so the object keeps "placeholder" as its
		// target after the call.
		if(string.IsNullOrEmpty(eInfo.target)) {
			eInfo.target = "placeholder";
		}

		Dictionary<string, object> economyEvent = new Dictionary<string, object>();
		economyEvent.Add("developer_player_id", userId);
		economyEvent.Add("virtual_currency", eInfo.virtual_currency);
		economyEvent.Add("virtual_currency_amount", eInfo.virtual_currency_amount);
		economyEvent.Add("virtual_currency_balance", eInfo.virtual_currency_balance);
		economyEvent.Add("action", eInfo.action);
		economyEvent.Add("source", eInfo.source);
		economyEvent.Add("target", eInfo.target);
		economyEvent.Add("virtual_currency_free_amount", eInfo.virtual_currency_free_amount);
		economyEvent.Add("virtual_currency_paid_amount", eInfo.virtual_currency_paid_amount);

		AddCommonEvents(economyEvent);
	}

	public void ReportInventoryEvent(InventoryInfo invInfo) {
		if( !Setup.ShouldCallServer() )
			return;

		if(string.IsNullOrEmpty(userId))
		{
			return;
		}

		Dictionary<string, object> InventoryEvent = new Dictionary<string, object>();
		InventoryEvent.Add("developer_player_id", userId);
		InventoryEvent.Add("source", invInfo.source);
		InventoryEvent.Add("action", invInfo.action);
		InventoryEvent.Add("target", invInfo.target);
		InventoryEvent.Add("target_quantity", invInfo.target_quantity);
		InventoryEvent.Add("stack_quantity", invInfo.stack_quantity);
		InventoryEvent.Add("target_balance", invInfo.target_balance);
		InventoryEvent.Add("target_quality", invInfo.target_quality);
		InventoryEvent.Add("target_rarity", invInfo.target_rarity);
		InventoryEvent.Add("target_value", invInfo.target_value);
		InventoryEvent.Add("inventory_type", invInfo.inventory_type);
		InventoryEvent.Add("inventory_free_space", invInfo.inventory_free_space);
		InventoryEvent.Add("inventory_max_space", invInfo.inventory_max_space);
		AddCommonEvents(InventoryEvent);
	}

	public void ReportSocialEvent(SocialGroupInfo socialInfo) {
		if( !Setup.ShouldCallServer() )
			return;
		
		if(string.IsNullOrEmpty(userId)) {
			return;
		}

		Dictionary<string, object> SocialEvent = new Dictionary<string, object>();
		SocialEvent.Add("developer_player_id", userId);
		SocialEvent.Add("socialgroup_type", socialInfo.socialgroup_type);
		SocialEvent.Add("socialgroup_id", socialInfo.socialgroup_id);
		SocialEvent.Add("socialgroup_membership", socialInfo.socialgroup_membership);
		SocialEvent.Add("action", socialInfo.action);
		SocialEvent.Add("target", socialInfo.target);
		SocialEvent.Add("target_player_id", socialInfo.target_player_id);
		SocialEvent.Add("socialgroup_value", socialInfo.socialgroup_value);
		SocialEvent.Add("socialgroup_name", socialInfo.socialgroup_name);
		SocialEvent.Add("c_location", socialInfo.c_location);
		SocialEvent.Add("c_type", socialInfo.c_type);
		SocialEvent.Add("c_character", socialInfo.c_character);
		AddCommonEvents(SocialEvent);
	}

	public void ReportBattleStartEvent(BattleStartInfo battleStartInfo) {
		if( !Setup.ShouldCallServer() )
			return;

		if(string.IsNullOrEmpty(userId))
		{
			return;
		}

		// Joins loadout entries with a trailing semicolon: ["a","b"] becomes "a;b;" and an empty
		// list becomes "".
		string loadout = string.Empty;
		for(int i = 0; i < battleStartInfo.c_loadout.Count; i++) {
			loadout += battleStartInfo.c_loadout[i] + ";";
		}

		Dictionary<string, object> battleStartEvent = new Dictionary<string, object>();
		battleStartEvent.Add("developer_player_id", userId);
		battleStartEvent.Add("battle_id", battleId);
		battleStartEvent.Add("battle_type", battleStartInfo.battle_type);
		battleStartEvent.Add("battle_target", battleStartInfo.battle_target);
		battleStartEvent.Add("battle_target_player_id", battleStartInfo.battle_target_player_id);
		battleStartEvent.Add("c_character", battleStartInfo.c_character);
		battleStartEvent.Add("c_character_might", battleStartInfo.c_character_might);
		battleStartEvent.Add("c_character_level", battleStartInfo.c_character_level);
		battleStartEvent.Add("c_character_gems", battleStartInfo.c_character_gems);
		battleStartEvent.Add("c_loadout", loadout);
		battleStartEvent.Add("c_campaign_energy", battleStartInfo.c_campaign_energy);

		// Only the exact battle_type "fte" adds the funnel keys. Their step is read from
		// FtueManager at call time.
		if( battleStartInfo.battle_type == "fte" ) {
			battleStartEvent.Add("funnel_id", "fte");
			battleStartEvent.Add("funnel_step", BELNEZA.FTE.FtueManager.Instance.CurrentFunnelId);
		} 

		AddCommonEvents(battleStartEvent);
	}

	void DisplayDebugInfo(string infoEvent, Dictionary<string, object> info) {
	}

	/// <summary>
	/// Built the same way as the start event, with the same loadout format and fte funnel keys,
	/// plus result and per-battle counters.
	/// </summary>
	public void ReportBattleResultsEvent(BattleResultInfo battleResultInfo) {
		if( !Setup.ShouldCallServer() )
			return;

		if(string.IsNullOrEmpty(userId))
		{
			return;
		}

		string loadout = string.Empty;
		for(int i = 0; i < battleResultInfo.c_loadout.Count; i++) {
			loadout += battleResultInfo.c_loadout[i] + ";";
		}
		
		Dictionary<string, object> battleResultEvent = new Dictionary<string, object>();
		battleResultEvent.Add("developer_player_id", userId);
		battleResultEvent.Add("battle_id", battleId);
		battleResultEvent.Add("battle_type", battleResultInfo.battle_type);
		battleResultEvent.Add("battle_target", battleResultInfo.battle_target);
		battleResultEvent.Add("battle_target_player_id", battleResultInfo.battle_target_player_id);
		battleResultEvent.Add("result_is_win", battleResultInfo.result_is_win);
		battleResultEvent.Add("result_value", battleResultInfo.result_value);
		battleResultEvent.Add("result_duration", battleResultInfo.result_duration);
		battleResultEvent.Add("c_character", battleResultInfo.c_character);
		battleResultEvent.Add("c_loadout", loadout);
		battleResultEvent.Add("c_character_level", battleResultInfo.c_character_level);
		battleResultEvent.Add("c_character_might", battleResultInfo.c_character_might);
		battleResultEvent.Add("c_character_gems", battleResultInfo.c_character_gems);
		battleResultEvent.Add("c_energy_gained",battleResultInfo.c_energy_gained);
		battleResultEvent.Add("c_waves_cleared",battleResultInfo.c_waves_cleared);
		battleResultEvent.Add("c_mana_used", battleResultInfo.c_mana_used);
		battleResultEvent.Add("c_campaign_energy", battleResultInfo.c_campaign_energy);
		battleResultEvent.Add("c_average_framerate", battleResultInfo.c_average_framerate);
		battleResultEvent.Add("c_revives_used", battleResultInfo.c_revives_used);
		battleResultEvent.Add("c_innate_abilities_used", battleResultInfo.c_innate_abilities_used);
		battleResultEvent.Add("c_other_abilities_used", battleResultInfo.c_other_abilities_used);
		battleResultEvent.Add("c_player_went_first", battleResultInfo.c_player_went_first);

		if( battleResultInfo.battle_type == "fte" ) {
			battleResultEvent.Add("funnel_id", "fte");
			battleResultEvent.Add("funnel_step", BELNEZA.FTE.FtueManager.Instance.CurrentFunnelId);
		} 

		AddCommonEvents(battleResultEvent);
	}

	/// <summary>
	/// Sums Quantity over every gem whose ID contains the given text anywhere, not only at the
	/// start. With IDs "ruby_1" (3) and "big_ruby" (2), the text "ruby" gives 5. An empty inventory
	/// gives 0.
	/// </summary>
	public int GetGemBalance(string prefix) { 
		var gemInv = InventoryManager.Instance.Inventory.Gems;
		int balance = 0;
		for(int i = 0; i < gemInv.Count; i++) { 
			if(gemInv[i].ID.Contains(prefix)) {
				balance += gemInv[i].Quantity;
			}
		}
		return balance;
	}

	/// <summary>
	/// Appends the fields shared by every event. It uses Dictionary.Add, so a caller that already
	/// put any of these keys in src, other than socialgroup_id, makes it throw ArgumentException.
	/// </summary>
	public void AddCommonEvents(Dictionary<string, object> src) {
		src.Add("c_gamedata_version", GamedataManager.Instance.Version);
		// LastIAP is cast to int first, dropping any fraction, and then stored as a float.
		src.Add("c_last_iap_time", (float)(int)ClientManager.Instance.UserStat.LastIAP);
		src.Add("c_essence_balance", (int)ClientManager.Instance.UserStat.SoftCurrency);
		src.Add("c_emeralds_balance", ClientManager.Instance.UserStat.TotalPremiumCurrency);
		src.Add("c_gem_ruby_balance", GetGemBalance("ruby"));
		src.Add("c_gem_sapph_balance", GetGemBalance("sapph"));
		src.Add("c_gem_amet_balance", GetGemBalance("amet"));
		src.Add("c_gem_topaz_balance", GetGemBalance("topaz")); 
		src.Add("c_gem_opal_balance", GetGemBalance("opal"));
		src.Add("c_gem_dia_balance", GetGemBalance("dia"));

		// Checked first so that ReportSocialEvent's own socialgroup_id is kept. Otherwise the
		// player's guild id is used, or "placeholder" when there is none.
		if(!src.ContainsKey("socialgroup_id")) {
			if(string.IsNullOrEmpty(ClientManager.Instance.UserStat.GuildId)) {
				src.Add("socialgroup_id", "placeholder");
			} else {
				src.Add("socialgroup_id", ClientManager.Instance.UserStat.GuildId);
			}
		}
		src.Add("c_max_campaign_level", CampaignManager.Instance.GetTotalLevelsUnlocked());
		// Counts abilities across all characters: two characters with 3 and 4 abilities give
		// c_cards_owned 7.
		var characters = CharacterManager.Instance.Characters;
		int cards = 0;
		for(int i = 0; i < characters.Count; i++) {
			cards += characters[i].Abilities.Count;
		}
		src.Add("c_cards_owned", cards);

		src.Add("c_player_level", (int)ClientManager.Instance.UserStat.Level);
	}

	public void ReportUserEvent(string userName) {
		if( !Setup.ShouldCallServer() )
			return;

		if(string.IsNullOrEmpty(userId))
		{
			return;
		}

		Dictionary<string, object> UserEvent = new Dictionary<string, object>();
		UserEvent.Add("developer_player_id", userId);
		UserEvent.Add("c_gamedata_version", GamedataManager.Instance.Version);
		UserEvent.Add("username", userName);
	}

	/// <summary>
	/// Adds the channel type and message length, then the common fields.
	/// </summary>
	public void ReportChatEvent(string chatChannel, string guildId, int messageLength) {
		if( !Setup.ShouldCallServer() )
			return;

		if(string.IsNullOrEmpty(userId))
		{
			return;
		}
		
		Dictionary<string, object> ChatEvent = new Dictionary<string, object>();
		ChatEvent.Add("developer_player_id", userId);
		ChatEvent.Add("chat_channel_type", chatChannel);
		ChatEvent.Add("chat_length", messageLength);
		AddCommonEvents(ChatEvent);
	}

	public void ReportGuildEvent() {

	}

	private const string EVENT_NAME_REVENUE = "purchase_f";

	/// <summary>
	/// Checks the six required values in argument order and throws ArgumentNullException at the
	/// first null one. Empty strings pass.
	/// </summary>
	public void actualReportRevenueEvent(string productId, 
	                                     string displayPrice, string priceLocale, 
	                                     string receiptId, string storeId, 
	                                     string paymentType,
	                                     Dictionary<string, object> optionalFields) {

		Dictionary<string, object> revenueEvent;
		if (optionalFields != null)
		{
			// Copies optionalFields, so the caller's dictionary is not changed. A copied key that
			// matches iap_sku or a later key makes Add throw.
			revenueEvent = new Dictionary<string, object>(optionalFields);
		}
		else
		{
			revenueEvent = new Dictionary<string, object>();
		}

		if (productId == null)
		{
			throw new ArgumentNullException("productId", "Value for productId must be set and can not be null!");
		}
		else
		{
			revenueEvent.Add("iap_sku", productId);
		}

		if (displayPrice == null)
		{
			throw new ArgumentNullException("displayPrice", "Value for displayPrice must be set and can not be null!");
		}
		else
		{
			revenueEvent.Add("displayed_price", displayPrice);
		}
		
		if (priceLocale == null)
		{
			throw new ArgumentNullException("priceLocale", "Value for priceLocale must be set and can not be null!");
		}
		else
		{
			revenueEvent.Add("price_locale", priceLocale);
		}

		if (receiptId == null)
		{
			throw new ArgumentNullException("receiptId", "Value for receiptId must be set and can not be null!");
		}
		else
		{
			revenueEvent.Add("receipt_id", receiptId);
		}

		if (storeId == null)
		{
			throw new ArgumentNullException("storeId", "Value for storeId must be set and can not be null!");
		}
		else
		{
			revenueEvent.Add("store_id", storeId);
		}

		if (paymentType == null)
		{
			throw new ArgumentNullException("paymentType", "Value for paymentType must be set and can not be null!");
		}
		else
		{
			revenueEvent.Add("payment_type", paymentType);
		}
	}

	public void ReportRevenueEvent(Product p, string receipt) {
		// Runs before the server and userId gates, so this ingestion call happens even when no
		// other reporting does.
		FizzManager.Instance.FizzClient.Ingestion.ProductPurchased(p.ProductInfo.id, p.ProductInfo.price_val, p.ProductInfo.currency, receipt);

		if( !Setup.ShouldCallServer() )
			return;

		if (string.IsNullOrEmpty(userId))
		{
			return;
		}

		string store_id = string.Empty;
		store_id = "google_play";

		string receiptId = string.Empty;
		receiptId = receipt;

		// Carries current_balance and the common fields into actualReportRevenueEvent as its
		// optional fields.
		Dictionary<string, object> revenueParams = new Dictionary<string, object>();
		revenueParams.Add("developer_player_id", userId);
		revenueParams.Add("current_balance", ClientManager.Instance.UserStat.TotalPremiumCurrency);
		AddCommonEvents(revenueParams);

		string paymentType = string.Empty;
		string paymentData = string.Empty;
		paymentType = "currency";

		// The locale "USD", store "google_play" and payment type "currency" are fixed here
		// regardless of the product. The displayed price is p.Price formatted with ToString.
		actualReportRevenueEvent(p.ID, 
			p.Price.ToString(), "USD", 
			receiptId, store_id, 
			paymentType, revenueParams  );

		string key = "ADJUST_EVENT_TOKEN";
		if(p != null) {
			AdjustEvent adjustEvent = new AdjustEvent(key);
			// Revenue goes to Adjust rounded to two decimals, so 1.234 is sent as 1.23 with the
			// product's currency.
			double value = Math.Round(p.ProductInfo.price_val, 2);
			adjustEvent.setRevenue(value, p.ProductInfo.currency);
			Adjust.trackEvent(adjustEvent);
		} else {
		}

		// The Facebook purchase uses the unrounded price and currency, with a single item and the
		// product id as content id.
		var eventParams = new Dictionary<string, object>();
		eventParams["fb_num_items"] = 1;
		eventParams["fb_content_type"] = "iap";
		eventParams["fb_content_id"] = p.ProductInfo.id;
		eventParams["fb_currency"] = p.ProductInfo.currency;
		eventParams["IAPPurchaseValue"] = p.ProductInfo.price_val;
		Facebook.Unity.FB.LogPurchase(p.ProductInfo.price_val, p.ProductInfo.currency, eventParams);
	}
}
