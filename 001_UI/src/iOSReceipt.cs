/*
 * Holds iOS purchase receipt fields read from JSON, with the string fields starting empty rather
 * than null. ParseReceipt takes a raw string, logs it, and tries to read it as a 64-bit
 * transaction id.
 */
using UnityEngine;
using Newtonsoft.Json;
using System;

public class iOSReceipt : Receipt
{
	[JsonProperty("original_transaction_id")]
	public Int64 original_transaction_id;

	[JsonProperty("original_purchase_date_ms")]
	public Int64 original_purchase_date_ms;

	[JsonProperty("transaction_id")]
	public Int64 transaction_id;

	[JsonProperty("quantity")]
	public Int32 quantity;

	[JsonProperty("purchase_date_ms")]
	public Int64 purchase_date_ms;

	[JsonProperty("item_id")]
	public Int64 item_id;

	[JsonProperty("original_purchase_date_pst")]
	public String original_purchase_date_pst = String.Empty;

	[JsonProperty("product_id")]
	public String product_id = String.Empty;

	[JsonProperty("purchase_date")]
	public String purchase_date = String.Empty;

	[JsonProperty("original_purchase_date")]
	public String original_purchase_date = String.Empty;

	[JsonProperty("purchase_date_pst")]
	public String purchase_date_pst = String.Empty;

	[JsonProperty("bid")]
	public String bid = String.Empty;

	public void ParseReceipt(string s)
	{
		Debug.Log("RECEIPT = " + s);
		// On a non-numeric string, TryParse sets transaction_id to 0 and returns false; the result
		// is not checked, so any earlier value is replaced.
		Int64.TryParse(s, out transaction_id);
		Debug.Log("Value Transaction Id = " + transaction_id);
	}
}
