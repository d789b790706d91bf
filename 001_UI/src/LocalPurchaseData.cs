/*
 * Holds a list of purchases, each pairing a product ID with its receipt string, filled by field
 * assignment or the two-argument constructor.
 */
using System.Collections.Generic;
using UnityEngine;

public class LocalPurchaseData {
    public List<LocalPurchase> Purchases = new List<LocalPurchase>();
}

public class LocalPurchase {
    public string ProductId;
    public string Receipt;

    public LocalPurchase() { }

    public LocalPurchase( string productId, string receipt ) {
        Receipt = receipt;
        ProductId = productId;
    }
}
