/*
 * Models one campaign chapter and difficulty as read from JSON, with its node list and completion
 * data, and lets a held instance take new values in place through CopyCampaign. Nodes are updated
 * by position: existing Node objects are overwritten through Node.Copy, missing ones are appended
 * and surplus ones are removed from the end. Node checks whether a free drop is available by
 * estimating current server time from the shared ClientManager timestamps and the Unity clock.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace BELNEZA.Client.Model
{
    public class Campaign
    {
        [JsonProperty("chapter")]
        public int Chapter;
        [JsonProperty("difficulty")]
        public int Difficulty;
        [JsonProperty("completed")]
        public float Completed;
        [JsonProperty("completed_node_ids")]
        public List<int> CompletedNodeIds;
        [JsonProperty("completed_node_map")]
        public Dictionary<string, int> CompletedNodeStars;
        [JsonProperty("nodes")]
        public List<Node> Nodes;

        /// <summary>
        /// Linear search by Id; returns null when the list is null or no node matches.
        /// </summary>
        public Node FindNode(int nodeId)
        {
            if (Nodes != null)
            {
                for (int i = 0; i < Nodes.Count; i++)
                {
                    Node node = Nodes[i];
                    if (node.Id == nodeId) {
                        return node;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Counts the entries of the star map, not of CompletedNodeIds, so the two can differ if
        /// the server sends them out of step.
        /// </summary>
        public int GetTotalNumberOfCompletedNodes()
        {
            return CompletedNodeStars.Count;
        }

        public void CopyCampaign(Campaign campaign)
        {
            // A null source leaves every field unchanged.
            if (campaign == null)
            {
                return;
            }

            Chapter = campaign.Chapter;
            Difficulty = campaign.Difficulty;
            Completed = campaign.Completed;
            // Both completion collections are taken by reference, so this campaign and the source
            // share the same list and dictionary afterwards.
            CompletedNodeIds = campaign.CompletedNodeIds;
            CompletedNodeStars = campaign.CompletedNodeStars;

            // With no incoming nodes the local node list is kept as it is rather than cleared.
            if (campaign.Nodes == null)
            {
                return;
            }

            if (Nodes == null)
            {
                Nodes = new List<Node>();
            }

            // Matching positions reuse the existing Node objects, so references held elsewhere see
            // the new values; only extra incoming nodes are added by reference.
            for (int i = 0; i < campaign.Nodes.Count; i++)
            {
                if (i < Nodes.Count)
                {
                    Nodes[i].Copy(campaign.Nodes[i]);
                }
                else
                {
                    Nodes.Add(campaign.Nodes[i]);
                }
            }

            // Trims surplus nodes from the end; for 5 local and 3 incoming nodes, count is 2 and
            // index is 3, so indices 4 and 3 are removed.
            if (Nodes.Count > campaign.Nodes.Count)
            {
                int count = Nodes.Count - campaign.Nodes.Count;
                int index = Nodes.Count - count;
                if (index < 0) index = 0;

                for (int i = Nodes.Count - 1; i >= index; i--)
                {
                    Nodes.RemoveAt(i);
                }
            }
        }
    }

    public class Node
    {
        [JsonProperty("node")]
        public int Id;
        [JsonProperty("value")]
        public int Value;
        [JsonProperty("expires_at")]
        public long ExpiresAt;
        [JsonProperty("p_count")]
        public int Count;
        [JsonProperty("paid")]
        public bool Paid;
        [JsonProperty("played")]
        public bool Played;
        [JsonProperty("price")]
        public int Price;        

        public void Copy(Node node)
        {
            Id = node.Id;
            Value = node.Value;
            ExpiresAt = node.ExpiresAt;
            Count = node.Count;
            Paid = node.Paid;
            Played = node.Played;
            Price = node.Price;
        }

        /// <summary>
        /// Server time is estimated as ServerTS plus the client clock advance since DeltaTS; with
        /// ServerTS 1000, DeltaTS 20 and realtimeSinceStartup 50 the estimate is 1030, and a drop
        /// is free if the node is paid or ExpiresAt is below that.
        /// </summary>
        public bool IsFreeDropAvailable()
        {
            double clientElapsedTime = UnityEngine.Time.realtimeSinceStartup - ClientManager.Instance.DeltaTS;
            double estimatedServerTime = ClientManager.Instance.ServerTS + clientElapsedTime;
            return (Paid == true || ExpiresAt < estimatedServerTime);
        }

        /// <summary>
        /// A node counts as completed once its Value is positive.
        /// </summary>
        public bool IsCompleted()
        {
            return (Value > 0);
        }
    }
}
