/*
 * Holds the product list read from a "products" JSON key.
 */
namespace BELNEZA.Client.Model
{
	using System.Collections.Generic;
	using Newtonsoft.Json;

	public class ProductWrapper
	{
		[JsonProperty("products")]
		public List<Product> Products;
	}
}
