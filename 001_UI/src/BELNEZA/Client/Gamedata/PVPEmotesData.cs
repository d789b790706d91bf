/*
 * Holds one PvP emote row from a string-keyed game-data table and resolves its display pieces: a
 * localized button label, a per-hero localized emote text, and a per-hero prefab loaded from a
 * path built from the row id and the hero name.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace BELNEZA.Client.Gamedata
{
    public class PvPEmotesWrapper : BaseGameData<PvPEmotesData, string>
    {
    }

    public class PvPEmotesData
    {
        /// <summary>
        /// Emote I.D.
        /// </summary>
        [JsonProperty("id")]
        public string ID;

        /// <summary>
        /// Is this an emote or some other prefab?
        /// </summary>
        [JsonProperty("is_emote")]
        public bool IsEmote;

        /// <summary>
        /// For how long the emote is displayed.
        /// </summary>
        [JsonProperty("emote_time")]
        public float EmoteTime;

        [JsonProperty("button_string")]
        public string _buttonLocID;

        [JsonProperty("hero_strings")]
        public List<GamedataKeyValueStringInteger> _heroLocIDs;

        public string GetButtonName()
        {
            return LocalizationManager.Instance.Localize(_buttonLocID);
        }

        /// <summary>
        /// Scans the hero list in order and localizes the value of the first entry whose key equals
        /// hero exactly, case included; a null list or no match gives an empty string.
        /// </summary>
        public string GetHeroEmote(string hero)
        {
            if (_heroLocIDs == null)
                return string.Empty;

            for (int i = 0; i < _heroLocIDs.Count; ++i)
            {
                if (_heroLocIDs[i].Key.Equals(hero))
                    return LocalizationManager.Instance.Localize(_heroLocIDs[i]._value);
            }

            return string.Empty;
        }
        
        public GameObject GetEmotePrefab(string hero)
        {
            // Only the hero is lowercased into the path, so ID "wave" with hero "Ninja" loads
            // "UI/Hud/Emotes/wave_ninja"; hero must not be null.
            GameObject emotePrefab =  UI.UIManager.LoadPrefab
                ("UI/Hud/Emotes/" + ID + "_" + hero.ToLower(), true,
                    true, AssetManager.AssetStorage.TEMPORARY);
            return emotePrefab;
        }
    }
}
