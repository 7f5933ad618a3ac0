using System;
using System.Collections.Generic;
using Billing;

namespace ObvoTo.IAP {
    /// <summary>
    /// Talks to the billing store. Each request sets Requesting until the store answers, then Success tells
    /// how it went; callers poll both from coroutines. Only a paid answer raises OnPurchased.
    /// </summary>
    public class IAPManager {
        private readonly string[] productIDs;
        private readonly Dictionary<string, BillingProduct> products = new Dictionary<string, BillingProduct>();
        private string[] owned = new string[0];

        public event Action<string> OnPurchased;

        public bool Requesting { get; private set; }
        public bool Success { get; private set; }

        /// <summary>
        /// Ids the store reported as bought, as of the last listing.
        /// </summary>
        public string[] Owned {
            get { return owned; }
        }

        public IAPManager(string[] productIDs) {
            this.productIDs = productIDs;
        }

        public void RequestProductListings() {
            Requesting = true;
            BillingStore.QueryInventory(productIDs, (listed, ownedIDs) => {
                // Null when the store can't be reached.
                if (listed != null) {
                    foreach (BillingProduct p in listed) products[p.ProductId] = p;
                    owned = ownedIDs;
                }
                Success = listed != null;
                Requesting = false;
            });
        }

        public void PurchaseProduct(string productID) {
            Requesting = true;
            BillingStore.Purchase(productID, paid => {
                // Credited before Requesting clears, so the result message sees the new balance.
                if (paid && OnPurchased != null) OnPurchased(productID);
                Success = paid;
                Requesting = false;
            });
        }

        /// <summary>
        /// The listed product, or null when it wasn't listed.
        /// </summary>
        public BillingProduct GetProduct(string productID) {
            BillingProduct p;
            products.TryGetValue(productID, out p);
            return p;
        }
    }
}
