/*
 * Client calls for campaign play. Each method builds a body and sends it to a /campaign endpoint
 * through ClientManager's client, expecting an OZResponseWrapper. It then forwards either the
 * error with null data or the unwrapped result. StartCampaign returns the battle id that
 * CompleteCampaign and ReviveBattle accept. CompleteCampaign, CompleteGate and Raid apply the
 * returned drops to local state through Consumables.UpdateClientWithDrops, each with its own
 * source tag, before invoking the callback. The lookup calls GetNodes, GetNodesForChapters and
 * ResetNodesForCampaign send their body with a GET.
 */
using System;
using System.Collections.Generic;
using BELNEZA.Client.Model;
using BELNEZA.Keystone;
using Newtonsoft.Json;
using BELNEZA.Client.Gamedata;

namespace BELNEZA.Client.Service
{
    /// <summary>
    /// Result of /campaign/start: the battle id used by later calls, plus a list of drop strings.
    /// </summary>
    public class StartCampaignResponse
    {
        [JsonProperty("battle_id")]
        public string BattleID;
        [JsonProperty ("drops")]
        public List<string> Drops;
    }

    /// <summary>
    /// Result of /campaign/getNodesForChapters: node states, positions and a health-reset flag,
    /// returned together.
    /// </summary>
    public class GetRainbowRoadCampaignsResponse
    {
        [JsonProperty("campaigns")]
        public List<Campaign> Campaigns;

        [JsonProperty("positions")]
        public RainbowRoadScores Positions;

        [JsonProperty("health_reset")]
        public bool HealthReset;
    }

    public class CampaignService
    {
        #region Constructors
        public CampaignService()
        {
        }
        #endregion


        #region Methods
        public void StartCampaign(CampaignInfo campaign, Character selectedCharacter, Action<ResponseError, StartCampaignResponse> callback)
        {
            Dictionary<string, object> body = new Dictionary<string, object>();
            // The whole CampaignInfo object is serialized under "campaign", not just an
            // identifier.
            body["campaign"] = campaign;
            body["chr_id"] = selectedCharacter.ID;

            ClientManager.Instance.Client.At("/campaign/start").Body(body).Post<OZResponseWrapper<StartCampaignResponse>>((err, res) =>
            {
                if (err != null)
                {
                    callback.Invoke(err, null);
                }
                else
                {
                    callback.Invoke(null, res.result);
                }
            }
            );
        }
        
        
        /// <summary>
        /// Call after client wins / completes a campaign
        /// </summary>
        public void CompleteCampaign(CampaignInfo campaign, Character selectedCharacter, string battleId, Action<ResponseError, CampaignCompletedResponse> callback, int healthUsed = -1)
        {
            Dictionary<string, object> body = new Dictionary<string, object>();
            body["campaign"] = campaign;
            body["chr_id"] = selectedCharacter.ID;
            // When battleId is null, the battle_id key is left out entirely rather than sent as
            // null.
            if(battleId != null)
            {
                body["battle_id"] = battleId;
            }

            // The full character comes from CharacterManager's current selection, while chr_id
            // comes from the selectedCharacter parameter; the two are read independently.
            body["char"] = CharacterManager.Instance.SelectedCharacter;

            // -1 is the default meaning "omit": a healthUsed of 0 is still sent, but -1 is not.
            if(healthUsed != -1)
            {
                body["healthUsed"] = healthUsed;
            }

            // When the node cannot be resolved, an empty target string is passed to
            // AnalyticsTarget as is.
            string target = GetAnalyticsTargetForNode (campaign);
            ClientManager.Instance.Client
                .At ("/campaign/complete")
                .Body (body)
                .AnalyticsTarget (target)
                .Post<OZResponseWrapper<CampaignCompletedResponse>> ((err, res) =>
                {
                    if (err != null)
                    {
                        callback.Invoke (err, null);
                    }
                    else
                    {
                        // Drops are applied before the callback so the caller already sees updated
                        // local state; the tag names where the drops came from.
                        Consumables.UpdateClientWithDrops (res.result.Drops, "campaign_complete");
                        callback.Invoke (null, res.result);
                    }
                });
        }

        /// <summary>
        /// Builds the analytics label for a node; a lookup that throws or returns null yields
        /// String.Empty.
        /// </summary>
        string GetAnalyticsTargetForNode(CampaignInfo campaign)
        {
            CampaignData campaignData = null;

            try
            {
                campaignData = GamedataManager.Instance.Gamedata.Campaign.GetCampaignData(campaign.Chapter, campaign.Difficulty, campaign.Node);

                if(campaignData == null) return String.Empty;
            }
            catch(Exception)
            {
                return String.Empty;
            }

            string prefixTarget = "pve_";

            // Chapters from 1001 upward get a rainbow_road prefix; among those, a non-empty
            // GuaranteedBronze list marks a checkpoint.
            if(campaign.Chapter >= 1001)
            {
                if(campaignData.GuaranteedBronze != null && campaignData.GuaranteedBronze.Count > 0)
                {
                    prefixTarget = "rainbow_road_checkpoint_";
                }
                else
                {
                    prefixTarget = "rainbow_road_";
                }
            }

            // The prefix already ends in an underscore, so chapter 3 node 5 gives "pve__3_5", and
            // chapter 1002 node 4 without bronze gives "rainbow_road__1002_4".
            return String.Format("{0}_{1}_{2}", prefixTarget, campaign.Chapter, campaign.Node);
        }

		/// <summary>
		/// Same body shape as StartCampaign, with no analytics target; drops are tagged
		/// campaign_gate.
		/// </summary>
		public void CompleteGate (CampaignInfo campaign, Character selectedCharacter, Action<ResponseError, CampaignCompletedResponse> callback)
		{
			Dictionary<string, object> body = new Dictionary<string, object>();
			body["campaign"] = campaign;
			body["chr_id"] = selectedCharacter.ID;

			ClientManager.Instance.Client.At ("/campaign/complete/gate").Body(body).Post<OZResponseWrapper<CampaignCompletedResponse>> ((err, res) => 
			{
				if(err != null)
				{
					callback.Invoke (err, null);
				}
				else
				{
                    Consumables.UpdateClientWithDrops(res.result.Drops, "campaign_gate");
                    callback.Invoke (null, res.result);
				}
			}
			);
		}

        /// <summary>
        /// Only the battle id is sent, and only the error is passed on; the response result is
        /// ignored.
        /// </summary>
        public void ReviveBattle (string battleId, Action<ResponseError> callback)
        {
            Dictionary<string, object> body = new Dictionary<string, object> ();
            body ["battle_id"] = battleId;

            ClientManager.Instance.Client.At ("/campaign/revive").Body (body).Post<OZResponseWrapper<CampaignCompletedResponse>> ((err, res) => {
                if (err != null) {
                    callback.Invoke (err);
                } else {
                    callback.Invoke (null);
                }
            });
        }
		
		/// <summary>
		/// Unlike the other completion calls, this sends no character; drops are tagged
		/// campaign_raid.
		/// </summary>
		public void Raid (CampaignInfo campaign, Action<ResponseError, CampaignCompletedResponse> callback)
		{
			Dictionary<string, object> body = new Dictionary<string, object>();
			body["campaign"] = campaign;

			ClientManager.Instance.Client.At ("/campaign/raid").Body(body).Post<OZResponseWrapper<CampaignCompletedResponse>> ((err, res) => 
				{
					if(err != null)
					{
						callback.Invoke (err, null);
					}
					else
					{
						Consumables.UpdateClientWithDrops(res.result.Drops, "campaign_raid");
                        callback.Invoke (null, res.result);
                    }
                }
            );
        }
		
		/// <summary>
		/// Takes no body and returns the wrapped Campaigns object unchanged.
		/// </summary>
		public void GetOverallProgress(Action<ResponseError, Campaigns> callback)
		{
			ClientManager.Instance.Client.At ("/campaign/progress").Get<OZResponseWrapper<Campaigns>> ((err, res) => 
				{
					if(err != null)
					{
						callback.Invoke (err, null);
					}
					else
					{
						callback.Invoke (null, res.result);
					}
				}
			);
		}
		
		/// <summary>
		/// The CampaignInfo goes as the body of a GET; the callback gets only the Items list from
		/// the returned Campaigns.
		/// </summary>
		public void GetNodes (CampaignInfo campaign, Action<ResponseError, List<Campaign>> callback)
		{
			ClientManager.Instance.Client.At ("/campaign/nodes").Body(campaign).Get<OZResponseWrapper<Campaigns>> ((err, res) => 
				{
					if(err != null)
					{
						callback.Invoke (err, null);
					}
					else
					{
						callback.Invoke (null, res.result.Items);
					}
				}
			);
		}

        /// <summary>
        /// The whole list of chapters goes out as one GET body, so one request covers several
        /// chapters.
        /// </summary>
        public void GetNodesForChapters(List<CampaignInfo> campaigns, Action<ResponseError, GetRainbowRoadCampaignsResponse> callback)
        {
            ClientManager.Instance.Client.At("/campaign/getNodesForChapters").Body(campaigns).Get<OZResponseWrapper<GetRainbowRoadCampaignsResponse>>((err, res) =>
                {
                    if (err != null)
                    {
                        callback.Invoke(err, null);
                    }
                    else
                    {
                        callback.Invoke(null, res.result);
                    }
                }
            );
        }

        /// <summary>
        /// A GET returning a CampaignCompletedResponse; unlike the completion calls, it applies no
        /// drops locally.
        /// </summary>
        public void ResetNodesForCampaign(CampaignInfo campaignInfo, Action<ResponseError,CampaignCompletedResponse> callback)
        {
            ClientManager.Instance.Client.At("/campaign/resetNodesForCampaign").Body(campaignInfo).Get<OZResponseWrapper<CampaignCompletedResponse>> ((err, res) =>
                {
                    if (err != null)
                    {
                        callback.Invoke(err, null);
                    }
                    else
                    {
                        callback.Invoke(null, res.result);
                    }
                }
            );
        }


		/// <summary>
		/// Posts the campaign and returns the Node from the response; no drops are applied here.
		/// </summary>
		public void BuyDrops (CampaignInfo campaign, Action<ResponseError, Node> callback)
		{
			ClientManager.Instance.Client.At ("/campaign/drops/buy")
				.Body (campaign)
					.Post<OZResponseWrapper<Node>> ((err, res) =>
				{
					if (err != null) {
						callback.Invoke (err, null);
					} else {
						callback.Invoke (null, res.result);
					}
				}
				);
		}

        #endregion
    }
}
