/*
 * Keeps the client's copy of the player's campaign progress in a two-level map from chapter to
 * difficulty to Campaign. The map is filled from the progress download and kept current by the
 * replies to battle, gate, raid, reset and event requests. Queries such as unlock, completion and
 * stars read only this map plus static game data, so they answer false, -1 or null for anything
 * not yet loaded. StartCampaign stores the server's response, whose battle ID CompleteCampaign and
 * ReviveBattle later send. UpdateCampaigns merges completion replies into the map and then
 * re-reads the current chapter from it, and the singleton instance is set in Awake.
 */
using UnityEngine;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client.Service;
using BELNEZA.Client.Model;
using System;
using System.Linq;
using System.Collections.Generic;
using BELNEZA.Telemetry;


public class CampaignManager : ClientListener {
	/// <summary>
	/// Set in Awake; Instance returns null before this component has woken.
	/// </summary>
	private static CampaignManager _instance;
	private List<Campaign> _overallProgress;
	/// <summary>
	/// The campaign last opened through GetNodesForChapterAndDifficulty or GetEventCampaigns;
	/// UpdateCampaigns re-reads it from the map by its chapter and difficulty.
	/// </summary>
	private Campaign _currentChapter;
	/// <summary>
	/// Kept from the last successful StartCampaign and never cleared here, so it supplies the
	/// battle ID to CompleteCampaign and ReviveBattle.
	/// </summary>
	private StartCampaignResponse _startCampaignResponse;
	private List<RainbowRoadEvent> _closestRainbowEvents;

	// key = chapter, key2 = difficulty
	Dictionary<int, Dictionary<int,Campaign>> _campaignMap = new Dictionary<int, Dictionary<int, Campaign>>();

	public CampaignManager() {
	}

	#region GETTERS_SETTERS
	public static CampaignManager Instance {
		get { return _instance; }
	}

	public Campaign CurrentChapter {
		get { return _currentChapter; }
	}

	public List<Campaign> OverallProgress { 
		get { return _overallProgress; } 
	}

	public StartCampaignResponse StartCampaignResponse{ 
		get { return _startCampaignResponse; }
	}

	public List<RainbowRoadEvent> ClosestRainbowEvents { 
		get { return _closestRainbowEvents; } 
	}
	#endregion
	
	#region OVERRIDES
	public override void Awake() {
		_instance = this;
		base.Awake ();
	}
	#endregion

	#region PUBLIC_METHODS

	/// <summary>
	/// A chapter counts as unlocked as soon as any one of its difficulties is in the map.
	/// </summary>
	public bool IsChapterUnlocked(int chapter) {
		return _campaignMap.ContainsKey(chapter);
	}

	public int GetTotalChaptersUnlocked() {
		return _campaignMap.Count;
	}

	/// <summary>
	/// Sums the entries in CompletedNodeStars over every chapter and difficulty, so a node done on
	/// two difficulties counts twice; e.g. 5 entries on one difficulty and 2 on another give 7.
	/// </summary>
	public int GetTotalLevelsUnlocked() {
		int totalLevelsUnlocked = 0;
		foreach (int chap in _campaignMap.Keys) {
			Dictionary<int, Campaign> diffMap = _campaignMap[chap];
			foreach (int diffic in diffMap.Keys) {
				if (diffMap[diffic].CompletedNodeStars != null){
					totalLevelsUnlocked += diffMap[diffic].CompletedNodeStars.Count;
				}
			}
		}
		return totalLevelsUnlocked;
	}

	public Campaign FindByChapterAndDifficulty(int chapter, int difficulty) {
		if(!_campaignMap.ContainsKey(chapter)) {
			return null;
		}
		Dictionary<int,Campaign> difficMap = _campaignMap[chapter];
		if(difficMap == null) {
			return null;
		}
		if(!difficMap.ContainsKey(difficulty)) {
			return null;
		}
		return _campaignMap[chapter][difficulty];
	} 

	/// <summary>
	/// A node is open when its chapter and difficulty are loaded and the prerequisite named in game
	/// data has at least one star; no prerequisite, or a prerequisite ID with no matching record,
	/// also opens it.
	/// </summary>
	public bool IsNodeUnlocked(int chapter, int diff, int node) {
		if(!IsChapterAvailable(chapter, diff)) {
			return false;
		}
		// get the camapign data for the requested level
		CampaignData campaignData = GamedataManager.Instance.Gamedata.Campaign.GetCampaignData( chapter, diff, node );
		
		if( campaignData.PreReqID == null ) {
			return true;
		} else {
			CampaignData prereqData = GamedataManager.Instance.Gamedata.Campaign.FindByPK(campaignData.PreReqID);

			// ummmm... this probably shouldn't happen. Either the prereqinfo is empty from data or the campaign data probably doesn't exist
			if( prereqData == null ) {
				return true;
			}
			
			return IsNodeCompleted( prereqData.Chapter, prereqData.Difficulty, prereqData.Node );
		}
	}

	public bool IsNodeCompleted(int chapter, int diff, int node) {
		return GetNodeStars(chapter, diff, node) > 0;
	}

	/// <summary>
	/// Stars are keyed by the node number as a string, so node 3 is looked up as "3". It returns -1
	/// both when the chapter or difficulty isn't loaded and when the node has no entry, so
	/// IsNodeCompleted treats both as not completed.
	/// </summary>
	public int GetNodeStars(int chapter, int diff, int node) {
		if(!IsChapterAvailable(chapter, diff)) {
			return -1;
		}
		Dictionary<string, int> completedNodeStars = _campaignMap[chapter][diff].CompletedNodeStars;
		if(completedNodeStars == null || !completedNodeStars.ContainsKey(node.ToString())) {
			return -1;
		}
		return completedNodeStars[node.ToString()];
	}

	public bool IsChapterAvailable(int chapter, int diff) {
		if(!_campaignMap.ContainsKey(chapter) || _campaignMap[chapter] == null) {
			return false;
		}
		return _campaignMap[chapter].ContainsKey(diff);
	}

	/// <summary>
	/// Returns 0 for a chapter not in the map; otherwise the largest difficulty key, e.g. keys 0
	/// and 2 give 2.
	/// </summary>
	public int GetHighestUnlockedDifficultyForChapter(int chapter) {
		if(!_campaignMap.ContainsKey(chapter)) {
			return 0;
		}
		int highestUnlockedDifficulty = 0;
		Dictionary<int, Campaign> difficMap = _campaignMap[chapter];
		if(difficMap == null) {
			return highestUnlockedDifficulty;
		}
		return difficMap.Keys.Max();
	}

	/// <summary>
	/// Returns null, not an empty list, for a chapter that isn't loaded.
	/// </summary>
	public List<Campaign> GetCampaignsForChapter(int chapter) {
		if(!_campaignMap.ContainsKey(chapter)) {
			return null;
		}
		return _campaignMap[chapter].Values.ToList();
	}


	/// <summary>
	/// Sent by ClientManager once the user's data has arrived: the progress (and the Rainbow Road events) load then,
	/// and this subsystem is ready (AreAllSubsystemsReady) only once they are in.
	/// </summary>
	private void OnClientDataDownloaded()
	{
		// The subsystem reports CONNECTING before the request and CONNECTED in the callback even
		// on failure, so a failed load is only logged and the map stays unfilled.
		OnSubSystemState(ConnectionState.CONNECTING);
		GetOverallProgress(delegate(ResponseError err, List<Campaign> campaigns) {
			if(err != null) {
				Debug.LogError("Campaign progress not loaded: " + err.message);
			}
			OnSubSystemState(ConnectionState.CONNECTED);
		});
	}

	public void GetOverallProgress(Action<ResponseError,List<Campaign>> callback)
	{
		ClientManager.Instance.CampaignService.GetOverallProgress(delegate(ResponseError err, Campaigns response) {
			if(err != null) {
				callback(err, null);
				return;
			}
			// Besides the progress list, the reply carries the Rainbow Road events and the PVP
			// season info, which are stored here too.
			_closestRainbowEvents = response.RainbowRoadEvent;
			_overallProgress = response.Items;
			// Entries are added or overwritten per chapter and difficulty; nothing is removed, so
			// chapters the reply omits stay in the map.
			for (int i = 0; i < _overallProgress.Count; i++) {
				if(!_campaignMap.ContainsKey(_overallProgress[i].Chapter)) {
					_campaignMap[_overallProgress[i].Chapter] = new Dictionary<int, Campaign>();
				}
				_campaignMap[_overallProgress[i].Chapter][_overallProgress[i].Difficulty] = _overallProgress[i];
			}
			UI.PVPMainController.SeasonInfo = response.PVPSeasonInfo;
			callback(null, response.Items);
		});
	}

	public Node GetNodeForChapterAndDifficulty(int nodeId, int chapter, int difficulty) {
		Campaign campaign = FindByChapterAndDifficulty(chapter, difficulty);
		if(campaign != null) {
			return campaign.FindNode(nodeId);
		}
		return null;
	}

	/**
	 * returned for chapter that has been unlocked
	 */ 
	public void GetNodesForChapterAndDifficulty(int chapter, int difficulty, Action<ResponseError, Campaign> callback)
	{	
		if(_campaignMap == null || !_campaignMap.ContainsKey(chapter) || !_campaignMap[chapter].ContainsKey(difficulty)) {
			
			callback(ResponseError.ParsingError(), null);
			return;
		}
		// Set before any fetch, so the current chapter points at the map entry even while the
		// request is outstanding or if it fails.
		_currentChapter = _campaignMap[chapter][difficulty];
		// Cached nodes are returned at once; a missing or empty Nodes list triggers a server fetch
		// whose first returned campaign replaces the map entry and becomes the current chapter.
		if(_currentChapter.Nodes == null || _currentChapter.Nodes.Count <= 0) {
			// we don't have the nodes. fetch them

			CampaignInfo info = new CampaignInfo(chapter, difficulty);
			ClientManager.Instance.CampaignService.GetNodes( info, delegate(ResponseError err, List<Campaign> campaigns) {
				if(err != null) {
					callback(err, null);
					return;
				}
				if(campaigns == null || campaigns.Count == 0) {
					callback(ResponseError.ParsingError(), null);
					return;
				}
				Campaign campaign = campaigns[0];
				if(campaign == null) {
					callback(ResponseError.ParsingError(), null);
					return;
				}
				_currentChapter = campaign;

				if(_campaignMap != null) {
					
					if(!_campaignMap.ContainsKey(campaign.Chapter)) {
						_campaignMap[campaign.Chapter] = new Dictionary<int, Campaign>();
					}
					// This replaces the entry rather than copying into it, so objects taken from
					// the map before the fetch no longer match it.
					_campaignMap[campaign.Chapter][campaign.Difficulty] = campaign;
				}
				callback(null, _currentChapter);
			});
		} else {
			callback(null, _currentChapter);
		}

	}

	public void StartCampaign(CampaignData data, Action<ResponseError, List<string>> callback) {
		StartCampaign(data, null, callback);
	}

	public void StartCampaign(CampaignData data, List<ItemData> consumables, Action<ResponseError, List<string>> callback) {
		// Only the node's chapter, difficulty and node number go into the request, plus
		// consumables when given.
		CampaignInfo info = new CampaignInfo(data.Chapter, data.Difficulty, data.Node);
		if (consumables != null)
		{
			info.AddConsumables(consumables);
		}
		ClientManager.Instance.CampaignService.StartCampaign(info, CharacterManager.Instance.SelectedCharacter, delegate(ResponseError err, StartCampaignResponse res){
			if(err != null) {
				callback(err, null);
				return;
			}
			// Stored only on success, so a failed start leaves the previous response and its
			// battle ID in place.
			_startCampaignResponse = res;
			callback(null, res.Drops);
		});
	}

	public void CompleteCampaign(CampaignManager.CompleteCampaignConfig config, int value, Action<ResponseError, CampaignCompletedResponse> callback) {
		// Returns without calling the callback when the service, config or its data is missing.
		if(ClientManager.Instance.CampaignService == null || config == null || config.Data == null) {
			return;
		}
		CharacterManager.Instance.StoreCurrentCharacters();

		CampaignInfo info = new CampaignInfo(config.Data);
		info.Value = value;

		string battleId = null;
		if(_startCampaignResponse != null) {
			battleId = _startCampaignResponse.BattleID;
		}
		// -1 is sent for battles that are not event battles; only event battles pass the health
		// used.
		int healthUsed = -1;
		if (config.IsEventBattle)
		{
			healthUsed = config.HealthUsed;
		}
		ClientManager.Instance.CampaignService.CompleteCampaign(info, CharacterManager.Instance.SelectedCharacter, battleId, delegate(ResponseError err, CampaignCompletedResponse result){
			if(err != null) {
				callback(err, null);
				return;
			}
			// On success the reply is merged with analytics on, then the selected character takes
			// the returned level and XP before the callback runs.
			UpdateCampaigns(result, config.Data, true, value);
			CharacterManager.Instance.SelectedCharacter.Update(result.UpdatedCharacterLevel, result.UpdatedCharacterXP);
			callback(null, result);
		}, healthUsed);
		// The telemetry event is sent right after the request is issued, not when it returns, so
		// it fires whatever the server answers.
		TelemetryManager.Instance.CompleteCampaignEvent(info);
	}

	/// <summary>
	/// Same flow as CompleteCampaign but without a battle ID or health value.
	/// </summary>
	public void CompleteGate(CampaignData data, int value, Action<ResponseError, CampaignCompletedResponse> callback) {
		if(ClientManager.Instance.CampaignService == null || data == null) {
			return;
		}

		CharacterManager.Instance.StoreCurrentCharacters();

		CampaignInfo info = new CampaignInfo(data);
		info.Value = value;

		ClientManager.Instance.CampaignService.CompleteGate(info, CharacterManager.Instance.SelectedCharacter, delegate(ResponseError err, CampaignCompletedResponse result){
			if(err != null) {
				callback(err, null);
				return;
			}
			UpdateCampaigns(result, data, true, value);
			CharacterManager.Instance.SelectedCharacter.Update(result.UpdatedCharacterLevel, result.UpdatedCharacterXP);
			callback(null, result);
		});
		TelemetryManager.Instance.CompleteCampaignEvent(info);
	}

	/// <summary>
	/// Merges each campaign in a server reply into the map and sets the reply's NewChapterUnlocked
	/// and LastAvailableChapterComplete flags along the way.
	/// </summary>
	private void UpdateCampaigns(CampaignCompletedResponse result, CampaignData campaignData, bool sendAnalytics = false, int value = 0) {
		if(result == null) {
			return;
		}
		
		for (int i = 0; i < result.Items.Count; i++) {
			Campaign incomingChapter = result.Items[i];
			if(_campaignMap.ContainsKey(incomingChapter.Chapter)) {
				// Copies into the existing object instead of replacing it, so references held
				// elsewhere (such as _currentChapter) see the new stars. A difficulty not yet
				// under this chapter is added as it arrives.
				if(!_campaignMap[incomingChapter.Chapter].ContainsKey(incomingChapter.Difficulty)) {
					_campaignMap[incomingChapter.Chapter][incomingChapter.Difficulty] = incomingChapter;
				} else {
					_campaignMap[incomingChapter.Chapter][incomingChapter.Difficulty].CopyCampaign(incomingChapter);
				}
				// Check to see if we've unlocked the rainbow event
				if (incomingChapter.Chapter == GamedataManager.Instance.Gamedata.Constants.GetIntConstant("max_chapters_available", 0))
				{
					// Happen to have just completed the required node for the rainbow event?
					string reqID = GamedataManager.Instance.Gamedata.Campaign.GetChapterPrereq(incomingChapter.Chapter + 1);
					if (!string.IsNullOrEmpty(reqID))
					{
						result.LastAvailableChapterComplete = campaignData.ID.Equals(reqID);
					}
				}

				// Analytics go out once per incoming item with totals taken after the merge; the
				// two numeric arguments are 0 and 1 here and 1 and 0 for a new chapter.
				if(sendAnalytics) {
					int totalLevelsUnlocked = GetTotalLevelsUnlocked();
					int totalChapters = GetTotalChaptersUnlocked();
					AnalyticsManager.Instance.ReportProgressionEvent("campaign", totalChapters, totalLevelsUnlocked, 0, 1, string.Empty);
				}
			} else {
				// A chapter not yet in the map is added with just this difficulty, and the reply
				// is flagged as having unlocked a new chapter.
				Dictionary<int, Campaign> diffs = new Dictionary<int, Campaign>();
				diffs.Add(incomingChapter.Difficulty, incomingChapter);
				_campaignMap.Add(incomingChapter.Chapter, diffs);
				result.NewChapterUnlocked = true;

				if(sendAnalytics) {
					int totalLevelsUnlocked = GetTotalLevelsUnlocked();
					int totalChapters = GetTotalChaptersUnlocked();
					AnalyticsManager.Instance.ReportProgressionEvent("campaign", totalChapters, totalLevelsUnlocked, 1, 0, string.Empty);
				}
			}
		}

		// Re-reads the current chapter from the map by its own chapter and difficulty, which
		// relies on _currentChapter being set and present in the map, as it is after
		// GetNodesForChapterAndDifficulty or GetEventCampaigns.
		_currentChapter = _campaignMap[_currentChapter.Chapter][_currentChapter.Difficulty];
	}

	/// <summary>
	/// Raid merges without analytics and does not update the character's level or XP.
	/// </summary>
	public void Raid(CampaignData data, Action<ResponseError, CampaignCompletedResponse> callback) {
		CampaignInfo info = new CampaignInfo(data);
		CharacterManager.Instance.StoreCurrentCharacters();
		ClientManager.Instance.CampaignService.Raid(info, delegate(ResponseError err, CampaignCompletedResponse result){
			if(err != null) {
				callback(err, null);
				return;
			}
			UpdateCampaigns(result, data);
			callback(null, result);
		});
		TelemetryManager.Instance.RaidCampaignEvent(info);
	}

	/**
	 * This will reset character's health for the current running Event Battle 
	 */ 
	public void ReviveBattle(Action<ResponseError> callback) 
	{
		// Returns with no callback when the service is missing.
		if(ClientManager.Instance.CampaignService == null) {
			return;
		}
		// Without a stored start response there is no battle ID, so the callback gets an error at
		// once.
		if(_startCampaignResponse == null) {
			callback(new ResponseError("Invalid battle"));
			return;
		}
		ClientManager.Instance.CampaignService.ReviveBattle(_startCampaignResponse.BattleID, callback); 
	}

	/**
	 * This will use the purchase drop on the server and retrieve the new node.
	 */ 
	public void BuyDrops(CampaignData campaignData, Action<ResponseError> callback)
	{
		CampaignInfo campaignInfo = new CampaignInfo(campaignData);

		ClientManager.Instance.CampaignService.BuyDrops( campaignInfo, delegate( ResponseError err, Node updatedNode ) {
			if(err != null) {
				callback(err);
				return;
			}
			// The cached campaign and node are looked up directly, so this chapter and difficulty
			// must be in the map with the node loaded; the node is then updated in place.
			Campaign campaign = _campaignMap[campaignInfo.Chapter][campaignInfo.Difficulty];
			Node node = campaign.FindNode(campaignInfo.Node);
			node.Copy(updatedNode);
			callback(null);
		});
	}

	public void GetEventCampaigns( Action<ResponseError, GetRainbowRoadCampaignsResponse> callback )
	{
		List<CampaignInfo> campInfos = new List<CampaignInfo>();
		// Builds one request entry per run of consecutive records sharing a chapter, using the
		// difficulty of the first record in each run; e.g. records for chapters 7, 7, 8 give two
		// entries.
		List<CampaignData> rrdata = GamedataManager.Instance.Gamedata.Campaign.GetRainbowRoadCampaignData();
		int lastChapter = -1;
		for (int i = 0; i < rrdata.Count; i++) {
			if(rrdata[i].Chapter != lastChapter) {
				CampaignInfo info = new CampaignInfo(rrdata[i].Chapter, rrdata[i].Difficulty);
				campInfos.Add(info);
				lastChapter = rrdata[i].Chapter;
			}
		}
		ClientManager.Instance.CampaignService.GetNodesForChapters(campInfos, delegate(ResponseError err, GetRainbowRoadCampaignsResponse response) {
			if(err != null) {
				callback(err, null);
				return;
			}
			if(response == null || response.Campaigns == null) {
				callback(ResponseError.ParsingError(), null);
				return;
			}

			// A reset signalled by the server clears all characters' health locally before
			// merging.
			if(response.HealthReset == true) {
				EventBattleUtility.ResetAllCharactersHealth();
			}

			List<Campaign> campaigns = response.Campaigns;

			// New chapters and difficulties are added as given; existing entries are copied into
			// so outside references see the change.
			for (int i = 0; i < campaigns.Count; i++) {
				Campaign campaign = campaigns[i];
				
				if(!_campaignMap.ContainsKey(campaign.Chapter)) {
					Dictionary<int, Campaign> diffMap = new Dictionary<int, Campaign>();
					diffMap.Add(campaign.Difficulty, campaign);
					_campaignMap.Add(campaign.Chapter, diffMap);
					continue;
				}
				if(!_campaignMap[campaign.Chapter].ContainsKey(campaign.Difficulty)) {
					_campaignMap[campaign.Chapter].Add(campaign.Difficulty, campaign);
					continue;
				}
				_campaignMap[campaign.Chapter][campaign.Difficulty].CopyCampaign(campaign);
			}

			// The last campaign in the reply becomes the current chapter, which is the reply's
			// object rather than the map entry when one already existed.
			if(campaigns.Count > 0) {
				_currentChapter = campaigns[campaigns.Count-1];
			}
			callback(null, response);
		});	
	}

	public void ResetNodesForCampaign(CampaignData data, Action<ResponseError> callback)
	{
		// Only chapter and difficulty are sent; on success all character health is reset before
		// the reply is merged.
		CampaignInfo campaignInfo = new CampaignInfo(data.Chapter, data.Difficulty);

		ClientManager.Instance.CampaignService.ResetNodesForCampaign( campaignInfo, delegate( ResponseError err, CampaignCompletedResponse res ) {
			if(err != null) {
				callback(err);
				return;
			}
			
			EventBattleUtility.ResetAllCharactersHealth();
			
			UpdateCampaigns(res, data);
			callback(null);
		});
	}

	/**
	 * This function does both,
	 * 1) use the potion on server and update character's revive status
	 * 2) update health on client as well.
	 */ 
	public void ReviveCharacterForEventBattle(Character character, string potionId, Action<ResponseError> callback)
	{
		// Health is reset locally only after the server accepts the potion.
		InventoryManager.Instance.UsePotion(potionId, character.ID, delegate(ResponseError ResponseError) {
			if(ResponseError != null) {
				callback(ResponseError);
				return;
			}

			EventBattleUtility.ResetCharacterHealth(character.ID);

			callback(null);
		});
	}
	#endregion

	/// <summary>
	/// Options for CompleteCampaign; HealthUsed is sent only when IsEventBattle is true, otherwise
	/// -1 is sent.
	/// </summary>
	public class CompleteCampaignConfig
	{
		public CampaignData Data;
		public int HealthUsed = -1;
		public bool IsEventBattle = false;

		public CompleteCampaignConfig()
		{

		}
	}
}
