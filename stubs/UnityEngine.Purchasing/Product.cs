// Stand-in for Unity IAP's Product, ProductDefinition, ProductMetadata, ProductCollection and PurchaseEventArgs.
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    /// <summary>
    /// Unity IAP's ProductDefinition also carries a store-specific id and a product type; this stub
    /// keeps only the id.
    /// </summary>
    public class ProductDefinition
    {
        public string id { get; private set; }

        public ProductDefinition(string id)
        {
            this.id = id;
        }
    }

    /// <summary>
    /// Unity IAP's ProductMetadata also has a localized title and description and an ISO currency
    /// code; this stub holds only the price, as a number and a string.
    /// </summary>
    public class ProductMetadata
    {
        public decimal localizedPrice { get; private set; }
        public string localizedPriceString { get; private set; }

        public ProductMetadata(string priceString, decimal price)
        {
            localizedPriceString = priceString;
            localizedPrice = price;
        }
    }

    public class Product
    {
        public ProductDefinition definition { get; private set; }
        public ProductMetadata metadata { get; private set; }
        public bool availableToPurchase { get; private set; }
        public string receipt { get; internal set; }

        internal Product(ProductDefinition definition, ProductMetadata metadata, bool availableToPurchase)
        {
            this.definition = definition;
            this.metadata = metadata;
            this.availableToPurchase = availableToPurchase;
        }
    }

    public class ProductCollection
    {
        readonly List<Product> products;

        internal ProductCollection(List<Product> products)
        {
            this.products = products;
        }

        public Product[] all
        {
            get { return products.ToArray(); }
        }

        internal int availableCount
        {
            get { return products.FindAll(p => p.availableToPurchase).Count; }
        }

        public Product WithID(string id)
        {
            return products.Find(p => p.definition.id == id);
        }
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; private set; }

        internal PurchaseEventArgs(Product purchasedProduct)
        {
            this.purchasedProduct = purchasedProduct;
        }
    }
}
