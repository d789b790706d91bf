using System.Collections.Generic;
using Newtonsoft.Json;


namespace BELNEZA.Client.Gamedata
{
    public class ChatRoomsData
    {
        /// <summary>
        /// Room kinds as stored in IsPrivate; the guild room (2) is never listed with the others.
        /// </summary>
        public static class TYPE
        {
            public const int GUILD = 2;
        }

        [JsonProperty("id")]
        public string Id;

        /// <summary>
        /// Tab name id
        /// </summary>
        [JsonProperty("tloc")]
        public string TitleLocId;
        /// <summary>
        /// Chat tab order
        /// </summary>
        [JsonProperty("srt")]
        public int SortOrder;

        /// <summary>
        /// Chat tab visibility
        /// </summary>
        [JsonProperty("en")]
        public int IsEnable;

        /// <summary>
        /// Fetch history chat message count
        /// </summary>
        [JsonProperty("fh")]
        public int FetchHistoryCount;

        /// <summary>
        /// Private chat will not be stored in history
        /// </summary>
        [JsonProperty("priv")]
        public int IsPrivate;

        /// <summary>
        /// Prefix for channel name 
        /// </summary>
        [JsonProperty("prf")]
        public List<string> Prefix;

        /// <summary>
        /// Reply visibility. This value should be 0 if IsPrivate is 0
        /// </summary>
        [JsonProperty("rpen")]
        public int ReplyEnable;

        /// <summary>
        /// Default reply message. This value should be empty if IsPrivate is 0
        /// </summary>
        [JsonProperty("dreply")]
        public string DefaultReplyLocId;
        
        /// <summary>
        /// Welcome Note visibility
        /// </summary>
        [JsonProperty("wn")]
        public int WelcomeNoteEnable;
        
        /// <summary>
        /// Welcome Note text.
        /// </summary>
        [JsonProperty("wnl")]
        public string WelcomeNoteLocId;

		/// <summary>
		/// Toggle to 1 to include in prewiew.
		/// </summary>
		[JsonProperty("iip")]
		public int IncludeInPreview;

		/// <summary>
		/// Toggle if profanity should filter messages for this room.
		/// </summary>
		[JsonProperty("prof")]
		public int IsProfanityEnable;
    }
}
