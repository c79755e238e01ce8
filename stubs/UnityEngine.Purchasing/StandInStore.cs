// Stand-in for the phone's app store behind Unity IAP (IStoreController): it knows its catalogue's prices and answers
// every purchase UNPAID (OnPurchaseFailed) unless a test's own call has marked that product paid (MarkPaid).
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine.Purchasing
{
    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
        void ConfirmPendingPurchase(Product product);
    }

    public class StandInStore : IStoreController, IExtensionProvider
    {
        // The store's catalogue (product id -> price in USD), as set up in the store's console for this app.
        public static readonly Dictionary<string, decimal> prices = new Dictionary<string, decimal>
        {
            { "com.runanempire.starter", 3.99m }, { "com.runanempire.handful", 4.99m }, { "com.runanempire.pile", 9.99m },
            { "com.runanempire.sack", 20.99m }, { "com.runanempire.chest", 54.99m }, { "com.runanempire.vault", 109.99m },
        };
        static readonly HashSet<string> paid = new HashSet<string>();

        // A test's own call: the next purchase of this product is paid.
        public static void MarkPaid(string productId)
        {
            paid.Add(productId);
        }

        readonly IStoreListener listener;
        readonly HashSet<string> pendingTransactions = new HashSet<string>();

        internal StandInStore(IStoreListener listener, List<ProductDefinition> definitions)
        {
            this.listener = listener;
            var list = new List<Product>();
            foreach (var definition in definitions)
            {
                decimal price;
                bool known = prices.TryGetValue(definition.id, out price);
                var metadata = known
                    ? new ProductMetadata("$" + price.ToString("0.00", CultureInfo.InvariantCulture), price)
                    : new ProductMetadata(null, 0);
                list.Add(new Product(definition, metadata, known));
            }
            products = new ProductCollection(list);
        }

        public ProductCollection products { get; private set; }

        public void InitiatePurchase(Product product)
        {
            if (!product.availableToPurchase)
            {
                listener.OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable);
                return;
            }
            if (!paid.Remove(product.definition.id))
            {
                listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                return;
            }
            string transactionId = Guid.NewGuid().ToString("N");
            product.receipt = "{\"Store\":\"StandInStore\",\"TransactionID\":\"" + transactionId + "\",\"Payload\":\"\"}";
            if (listener.ProcessPurchase(new PurchaseEventArgs(product)) == PurchaseProcessingResult.Pending)
            {
                pendingTransactions.Add(product.definition.id);
            }
        }

        public void ConfirmPendingPurchase(Product product)
        {
            pendingTransactions.Remove(product.definition.id);
        }
    }
}
