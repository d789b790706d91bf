using UnityEngine;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace BELNEZA.Client.Gamedata
{
    /// <summary>
    /// This is one in-app shop entry, holding the platform product ids, display text, and the raw
    /// bundle contents.
    /// </summary>
    public class CatalogData 
    {
        /// <summary>
        /// Id of the catalog entry
        /// </summary>
        [JsonProperty("id")]
        public string ID;

		/// <summary>
		/// The product id for platform (this one is under review).
		/// </summary>
		[JsonProperty("product_id")]
		public string ProductId;

		/// <summary>
		/// Original product id for platform (this one is currently on platform and approved.).
		/// </summary>
		[JsonProperty("orig_prod")]
		public string OriginalProduct;

        [JsonProperty("ec_id")]
        public string ECId;

        /// <summary>
        /// Product description
        /// </summary>
        [JsonProperty("product_desc")]
        public string ProductDesc;

        /// <summary>
        /// Icon string
        /// </summary>
        [JsonProperty("icon")]
        public string Icon;

        /// <summary>
        /// Category listed on app catalog
        /// </summary>
        [JsonProperty("category")]
        public string Category;

        [JsonProperty("box_name")]
        public string FriendlyName;

        /// <summary>
        /// Package desc for YWUI
        /// </summary>
        [JsonProperty("box_desc")]
        public string FriendlyDesc;

        /// <summary>
        /// Growth
        /// </summary>
        [JsonProperty("growth")]
        public string Growth;

        /// <summary>
        /// Products in bundle
        /// </summary>
        [JsonProperty("product_contents")]
        public object ProductContents;

        /// <summary>
        /// Gets the localized product name
        /// </summary>
        public string GetLocalizedName()
        {
            return LocalizationManager.Instance.Localize(FriendlyName);
        }

		/// <summary>
		/// Gets the localized product description.
		/// </summary>
		public string GetLocalizedDesc(){
			return LocalizationManager.Instance.Localize(FriendlyDesc);
		}

        /// <summary>
        /// Gets the localized product description.
        /// </summary>
        public string GetLocalizedProductDesc()
        {
            return LocalizationManager.Instance.Localize(ProductDesc);
        }
        

        /// <summary>
        /// Gets the icon path
        /// </summary>
        public string GetIconPath()
        {
            return "UI/CommonIcons/" + Icon;
        }
    }

    /// <summary>
    /// This is one item inside a bundle, parsed from CatalogData.ProductContents.
    /// </summary>
    public class ProductContents
    {
        /// <summary>
        /// Product ID
        /// </summary>
        [JsonProperty("id")]
        public string Id;

        /// <summary>
        /// Value
        /// </summary>
        [JsonProperty("value")]
        public string Value;

        /// <summary>
        /// Loc Type
        /// </summary>
        [JsonProperty("loc_t")]
        public string TypeLocId;

        /// <summary>
        /// Loc Format
        /// </summary>
        [JsonProperty("loc_f")]
        public string LocFormat;

        /// <summary>
        /// Gets list of product contents given the object of product contents
        /// </summary>
        public static List<ProductContents> GetProductContents(object productContentsObj)
        {
            if(productContentsObj == null)
            {
                // A missing or empty value gives null rather than an empty list.
                return null;
            }

            // The stored object is turned back into text and parsed again, which relies on its
            // ToString giving JSON text.
            string productContentsString = productContentsObj.ToString();
                        
            if(string.IsNullOrEmpty(productContentsString))
            {
                return null;
            }

            List<ProductContents> productContentsList = JsonConvert.DeserializeObject<List<ProductContents>>(productContentsString);
            return productContentsList;
        }
    }
}
