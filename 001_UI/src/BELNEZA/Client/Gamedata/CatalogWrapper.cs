/*
 * Catalog game data table with string keys, plus a linear search by platform product id that
 * returns the first match.
 */
using UnityEngine;
using System;
using Newtonsoft.Json;

namespace BELNEZA.Client.Gamedata
{
    public class CatalogWrapper : BaseGameData<CatalogData, String>
	{
		public CatalogData FindByProductId(string productId)
		{
			for (int i = 0; i < this.Items.Count; i++)
			{
				// This is an exact string match, so a null productId matches entries whose
				// ProductId is null.
				if (this.Items[i].ProductId == productId)
				{
					return this.Items[i];
				}
			} 
			// Returns null when no entry matches.
			return null;
		}
    }
}
