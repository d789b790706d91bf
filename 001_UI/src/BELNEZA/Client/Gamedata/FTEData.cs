/*
 * Describes one sequenced step with dialogue, speaker and highlight flags loaded from JSON, and
 * decides whether its contextual conditions hold for the current player. Steps are ordered by
 * their Sequence value through CompareTo. ContextualConditionsMet walks the ContextualConditions
 * map, reading each key as a condition kind plus an optional id after a separator and each value
 * as a number. It checks each condition against player stats, inventory and characters from
 * ClientManager, InventoryManager and CharacterManager.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using BELNEZA.Client.Model;
using Newtonsoft.Json;

namespace BELNEZA.Client.Gamedata
{
	public class FTEData: IComparable<FTEData>
	{
        [JsonProperty("id")]
        public string ID;

        [JsonProperty("checkpoint")]
        public bool Checkpoint;

        [JsonProperty("prereq_ids")]
        public List<string> Prereq_IDS;

        /// <summary>
        /// Json ID for event fte.
        /// </summary>
        [JsonProperty("event_id")]
        public string event_id;

        [JsonProperty("component_ids")]
        public List<string> ComponentIDs;

        [JsonProperty("turn_ready")]
        public bool WaitForPlayerTurnReady;

        [JsonProperty("dialogue")]
        public string Dialogue;

        [JsonProperty("seq")]
        public int Sequence;

        /// <summary>
        /// Speaker is read from portrait_id and SpeakerName from speaker_id, so these field names
        /// do not follow their JSON keys.
        /// </summary>
        [JsonProperty("portrait_id")]
        public string Speaker;

        [JsonProperty("speaker_id")]
        public string SpeakerName;

        [JsonProperty("rot")]
        public int rotation;

        [JsonProperty("radius")]
        public float radius;

        [JsonProperty("arrow_bool")]
        public bool ShowArrow;

        [JsonProperty("mask_bool")]
        public bool ShowMask;

        [JsonProperty("pulse_bool")]
        public bool ShowPulse;

        [JsonProperty("allow_popup")]
        public bool AllowPopup;

        [JsonProperty("continue_sequence")]
        public bool ContinueSequence;

        [JsonProperty("skippable_ids")]
        public List<string> SkipIds;

        /// <summary>
        /// The player level req.
        /// </summary>
        [JsonProperty("player_level_req")]
        public int PlayerLevelReq;

        /// <summary>
        /// Flag for FTEs that are part of only an event.
        /// </summary>
        [JsonProperty("event_only")]
        public bool EventOnly;

        [JsonProperty("contextual_fte")]
        public bool ContextualEnabled;

        [JsonProperty("contextual_conditions")]
        public Dictionary<string, object> ContextualConditions;

        /// <summary>
        /// Type of prefab to load.
        /// </summary>
        [JsonProperty("position")]
        public string PrefabToLoad;

        /// <summary>
        /// These are condition key prefixes: PLAYERLEVEL must match the whole key, while all the
        /// others are matched with StartsWith, so a key may carry an id after the prefix.
        /// </summary>
        private const string PLAYERLEVEL = "playerlevel";
        private const string CHARACTERCANLEVEL = "charactercanlevel_";
        private const string HAVEITEM = "haveitem=";
        private const string HAVEANYITEM = "haveanyitem=";
        private const string FIRSTITEM = "firstitem=";
        private const string GEMEQUIPPED = "gemequipped_";
        private const string HAVESOFTCURRENCY = "softcurrency";
        private const string CHARHASEVO = "characterevo_";

		 public FTEData ()
		{
		}

        /// <summary>
        /// Null sorts before any step. Otherwise the sign of the Sequence difference decides the
        /// order, e.g. 3 against 5 gives -2, so sorting puts lower sequences first.
        /// </summary>
        public int CompareTo(FTEData other)
        {
            if (other == null)
            {
                return 1;
            }

            return this.Sequence - other.Sequence;
        }

        /// <summary>
        /// Returns false on the first failed condition, and true when all conditions are met or the
        /// map is empty; unknown keys are skipped. ContextualConditions must not be null, because
        /// the loop enumerates its keys. Values are read with Convert.ToInt32.
        /// </summary>
        public bool ContextualConditionsMet()
        {
            // Cleared once a firstitem key passes, after which later item keys in enumeration
            // order are not checked at all.
            bool needsItem = true;
            foreach(string k in ContextualConditions.Keys)
            {
                if (k.Equals(PLAYERLEVEL))
                {
                    int levelReq = System.Convert.ToInt32(ContextualConditions[k]);
                    if (levelReq > (int)ClientManager.Instance.UserStat.Level)
                    {
                        return false;
                    }
                }

                else if (k.StartsWith(HAVEITEM) || (k.StartsWith(HAVEANYITEM) || k.StartsWith(FIRSTITEM)))
                {
                    if (needsItem)
                    {
                        // The item id is the text after the first '=', so "haveitem=a1" with value
                        // 3 checks item a1 and fails if the inventory holds only 2.
                        string[] itemSplit = k.Split('=');
                        if (itemSplit.Length < 2)
                        {
                            return false;
                        }

                        int quantity;
                        string itemId = itemSplit[1];
                        if (k.StartsWith(HAVEITEM) || k.StartsWith(FIRSTITEM))
                        {
                            quantity = InventoryManager.Instance.GetQuantity(itemId);
                            
                            if (k.StartsWith(FIRSTITEM))
                            {
                                needsItem = false;
                            }
                        }

                        // Actually has HAVEANYITEM prefix
                        else
                        {
                            quantity = InventoryManager.Instance.GetAnyQuantity(itemId);
                        }

                        int quantityNeeded = System.Convert.ToInt32(ContextualConditions[k]);
                        if (quantityNeeded > quantity)
                        {
                            return false;
                        }
                    }
                }

                else if(k.StartsWith(GEMEQUIPPED))
                {
                    // Passes only when the character exists and has no gems, and the dictionary
                    // value is not read. Only the segment between the first and second '_' is used
                    // as the character id.
                    string[] gemSplit = k.Split('_');
                    if (gemSplit.Length < 2)
                    {
                        return false;
                    }

                    string characterId = gemSplit[1];
                    Character selectedChar = CharacterManager.Instance.FindCharacterById(characterId);
                    if ( selectedChar == null || selectedChar.Gems != null && selectedChar.Gems.Count > 0)
                    {
                        return false;
                    }
                }

                else if (k.StartsWith(HAVESOFTCURRENCY))
                {
                    // Compares the value against the player's SoftCurrency, and any key starting
                    // with softcurrency is treated the same way.
                    int softCurrentNeeded = System.Convert.ToInt32(ContextualConditions[k]);
                    if ((int)ClientManager.Instance.UserStat.SoftCurrency < softCurrentNeeded)
                    {
                        return false;
                    }

                }

                else if(k.StartsWith(CHARHASEVO))
                {
                    // Passes only for an existing character at evolution level 0. It then selects
                    // that character as a side effect, even if a later condition fails.
                    string[] evoCharSplit = k.Split('_');
                    if (evoCharSplit.Length < 2)
                    {
                        return false;
                    }

                    string characterId = evoCharSplit[1];
                    Character selectedChar = CharacterManager.Instance.FindCharacterById(characterId);
                    if (selectedChar == null || selectedChar.GetEvolutionData().Level > 0)
                    {
                        return false;
                    }

                    CharacterManager.Instance.SelectCharacterById(characterId);
                }
            }

            return true;
        }
	}
}
