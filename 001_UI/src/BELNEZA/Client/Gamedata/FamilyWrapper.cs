/*
 * Family rows carry localized name and description keys, and load their icon sprites from a per-ID
 * prefab in the UI bundle. GetIcon takes the sprite from the prefab's root Image, and GetModifier
 * takes it from the Image on the child named "modifier". Both return null when the asset or the
 * child is missing.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;

namespace BELNEZA.Client.Gamedata
{
	#region data wrappers
	public class FamilyWrapper : BaseGameData<FamilyData, string>
	{
		public FamilyWrapper()
		{
		}
	}
	#endregion data wrappers

    #region game data models
    public class FamilyData
    {
        #region serialized members

		/// <summary>
		/// (primary key)
		/// </summary>
		[JsonProperty("id")]
        public string ID;

		[JsonProperty("class")]
        public string FamilyClass;

		[JsonProperty("callout")]
		public string Callout;

        [JsonProperty("fid")]
        public string FriendlyName;

		[JsonProperty("showmod")]
		public bool ShowModifierIcon;

		[JsonProperty("icon")]
		public List<string> Icon;

		[JsonProperty("desc")]
		public string Description;		

		#endregion serialized members

        #region methods

        public string GetLocalizedName()
        {
            return LocalizationManager.Instance.Localize(FriendlyName);
        }

        public string GetLocalizedDescription()
        {
            return LocalizationManager.Instance.Localize(Description);
        }
        
        public Sprite GetIcon()
        {
	        // Requests PERMANENT storage from AssetManager; the path is the ID plus ".prefab", so
	        // ID "beast" loads "UI_Bundle/PropertyIcons/beast.prefab".
	        var prefab = AssetManager.Instance.LoadAsset("UI_Bundle/PropertyIcons/" + ID + ".prefab", AssetManager.AssetStorage.PERMANENT) as GameObject;
	        if (prefab == null)
	        {
		        return null;
	        }
	        return prefab.GetComponent<Image>().sprite;
        }

        public Sprite GetModifier()
        {
            var prefab = AssetManager.Instance.LoadAsset("UI_Bundle/PropertyIcons/" + ID + ".prefab", AssetManager.AssetStorage.PERMANENT) as GameObject;
            if (prefab == null)
            {
                return null;
            }
            // With a plain name, Transform.Find looks only at direct children, so a "modifier"
            // object nested deeper is not found.
            var modTransform = prefab.transform.Find("modifier");
            if (modTransform == null )
            {
                return null;
            }
            return modTransform.GetComponent<Image>().sprite;
        }
        #endregion methods
	}
    #endregion game data models

}
