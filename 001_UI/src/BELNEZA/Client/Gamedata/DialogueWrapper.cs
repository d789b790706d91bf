/*
 * Dialogue lines are stored as rows sharing an ID. GetDialogueSequence collects the rows for an ID
 * and orders them by Sequence through DialogueData's CompareTo. The result is the lines in
 * ascending Sequence order, each carrying its speaker, portraits, background and effects.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace BELNEZA.Client.Gamedata
{
	#region data wrappers
	public class DialogueWrapper: BaseGameData<DialogueData, string>
	{
		public DialogueWrapper()
		{
		}
        public List<DialogueData> GetDialogueSequence(string id)
        {
            List<DialogueData> output = FindMultipleByPK (id);
            // Sorts in place in ascending Sequence order; List.Sort is not stable, so lines with
            // equal Sequence may come back in any order.
            output.Sort ();
            return output;
        }	
	}
	#endregion data wrappers

	#region game data models
	public class DialogueData : IComparable<DialogueData>
	{
		#region serialized members

		/// <summary>
		/// (primary key)
		/// </summary>
		[JsonProperty("id")]
		public string ID;

		[JsonProperty("dialogue")]
		public string Dialogue;

		[JsonProperty("background")]
		public string Background;

		[JsonProperty("seq")]
		public int Sequence;

		[JsonProperty("speaker")]
		public string Speaker;

		[JsonProperty("port_left_back")]
		public string PortraitLeftBack;

		[JsonProperty("port_left_front")]
		public string PortraitLeftFront;

		[JsonProperty("port_right_front")]
		public string PortraitRightFront;

		[JsonProperty("port_right_back")]
		public string PortraitRightBack;

		[JsonProperty("line_speed")]
		public float LineSpeed;

		[JsonProperty("effect")]
		public string Effect;

        [JsonProperty("slide_transitions")]
        public List<string> SlideTransitions;

        [JsonProperty("override_name")]
        public string OverrideName;
		#endregion serialized members

        #region IComparable
        public int CompareTo(DialogueData other)
        {
            if (other == null) return 1;
            // The subtraction gives the sign: Sequence 3 against 1 yields 2, so the 3 sorts after;
            // a null other yields 1, placing nulls first.
            return Sequence - other.Sequence;
        }
        #endregion
    }
    #endregion game data models

    

}
