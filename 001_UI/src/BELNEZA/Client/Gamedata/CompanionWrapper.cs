/*
 * Companion entries carry a rarity and a character ID. Each display method resolves that ID
 * against the Characters table and takes the name, description and icon from the character. When
 * the character is not found, these methods return an empty string.
 */
using Newtonsoft.Json;
using static BELNEZA.Client.Consumables;

namespace BELNEZA.Client.Gamedata
{
    #region data wrappers
    public class CompanionWrapper : BaseGameData<CompanionData, string>
    {

    }
    #endregion data wrappers

    #region game data models
    public class CompanionData : IConsumable
    {
		#region serialized members

		/// <summary>
		/// (primary key)
		/// </summary>
		[JsonProperty("id")]
		public string ID;

        [JsonProperty("rarity")]
        public int Rarity;

        [JsonProperty("cid")]
        public string CharacterDataID;

		/// <summary>
		/// Defaults to 1 and is what GetQuantity returns.
		/// </summary>
		public int Quantity = 1;

		#endregion serialized members

		#region methods
		public Types ConsumableType()
		{
			return Types.Companion;
		}

		public CharacterData GetCharacterData()
		{
			return GamedataManager.Instance.Gamedata.Characters.FindByPK(CharacterDataID);
		}

		public string GetIcon()
		{
			CharacterData data = GetCharacterData();
			if (data == null)
				return string.Empty;

			// Drops the first five characters of the character's ID before building the path, so
			// an 8-character ID keeps its last 3; an ID shorter than five characters makes
			// Substring throw.
			return "UI/CommonIcons/icon_" + data.ID.Substring(5, data.ID.Length - 5);
		}

		public string GetID()
		{
			return ID;
		}

		public int GetQuantity()
		{
			return Quantity;
		}

		public string GetLocalizedName()
		{
            CharacterData data = GetCharacterData();
            if (data == null)
                return string.Empty;
            return LocalizationManager.Instance.Localize(data.FriendlyName);
		}

		public string GetLocalizedDescription()
		{
            CharacterData data = GetCharacterData();
            if (data == null)
                return string.Empty;
            return LocalizationManager.Instance.Localize(data.Description);
		}

		public int GetSellValue()
		{
			return 0;
		}
		#endregion methods
	}
    #endregion game data models
}
