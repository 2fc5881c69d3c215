// Stand-in only (no such class in Unity IAP): the purchases the stand-in store knows of. Only a test's own call to
// Record buys a product; it issues the receipt that the store hands to the game and that the DLC server stand-in
// accepts. Kept in memory for the process; Clear forgets every purchase.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public static class StoreLedger
    {
        static readonly Dictionary<string, string> s_Receipts = new Dictionary<string, string>();

        /// <summary>Records a paid purchase of the product and answers its receipt (the same one if already bought).</summary>
        public static string Record(string productId)
        {
            lock (s_Receipts)
            {
                string receipt;
                if (!s_Receipts.TryGetValue(productId, out receipt))
                {
                    receipt = "{\"Store\":\"StandIn\",\"TransactionID\":\"" + Guid.NewGuid().ToString("N") + "\",\"Payload\":\"" + productId + "\"}";
                    s_Receipts[productId] = receipt;
                }
                return receipt;
            }
        }

        public static string ReceiptFor(string productId)
        {
            lock (s_Receipts) { string r; return s_Receipts.TryGetValue(productId, out r) ? r : null; }
        }

        /// <summary>Whether this exact receipt was issued by Record.</summary>
        public static bool IsIssued(string receipt)
        {
            lock (s_Receipts) { return !string.IsNullOrEmpty(receipt) && s_Receipts.ContainsValue(receipt); }
        }

        public static void Clear() { lock (s_Receipts) { s_Receipts.Clear(); } }
    }
}
