// Stand-in for the Google Play in-app billing plugin under ObvoTo.IAP.IAPManager. There is no store account here:
// it lists the products asked for, without store details, and answers every purchase unpaid unless a test sets Paid.
using System;
using System.Collections.Generic;

namespace Billing
{
    /// <summary>A listed product; the stand-in has no store details, so Title, Description and Price stay null.</summary>
    public class BillingProduct
    {
        public string ProductId, Title, Description, Price;
    }

    public static class BillingStore
    {
        /// <summary>Set only by a test's own call: purchases are then answered paid.</summary>
        public static bool Paid;
        static readonly List<string> owned = new List<string>();

        /// <summary>Answers with the products asked for and the ids bought paid so far.</summary>
        public static void QueryInventory(string[] productIds, Action<BillingProduct[], string[]> onQueried)
        {
            onQueried(Array.ConvertAll(productIds, id => new BillingProduct { ProductId = id }), owned.ToArray());
        }

        public static void Purchase(string productId, Action<bool> onAnswered)
        {
            if (Paid) owned.Add(productId);
            onAnswered(Paid);
        }
    }
}
