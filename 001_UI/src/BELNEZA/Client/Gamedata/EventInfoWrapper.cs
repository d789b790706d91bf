using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace BELNEZA.Client.Gamedata
{
    #region data wrappers
    public class EventInfoWrapper : BaseGameData<EventInfoData, string>
    {

		public EventInfoWrapper()
		{
		}

		/// <summary>
		/// Gets all the avalible Event Information by ID. Will return multiple sequences in eventinfo.json as long as they start with the ID.
		/// </summary>
		/// <returns>EventInfoData of the Event Information with the passed ID.</returns>
		/// <param name="id">Passed EventInfo ID.</param>
        public List<EventInfoData> GetEventInfo(string id)
        {
			// Null when the table is empty, but an empty list when rows exist and none match.
			if ( Items != null && Items.Count > 0)
			{
				// Prefix match, so "evt1" also returns "evt10"; a null id throws.
				var output = Items.FindAll(eventInfo => eventInfo.Id.StartsWith(id)); 
				return output;
			}
			else
				return null;	
        }
    }
    #endregion data wrappers

    #region game data models
    public class EventInfoData
    {
        #region serialized members
        /// <summary>
        /// (primary key)
        /// </summary>
        [JsonProperty("id")]
        public string Id;

		/// <summary>
		/// Description for the Event Information. Is localized.
		/// </summary>
		[JsonProperty("locid")]
        public string Description;

		/// <summary>
		/// Image Path for the infromation for the Event
		/// </summary>
		[JsonProperty("imgpath")]
        public string ImagePath;

		/// <summary>
		/// Header ID for the Event information. Is localized.
		/// </summary>
		[JsonProperty("screen_title_id")] 
		public string HeaderId;
        #endregion serialized members
    }
    #endregion game data models
}
