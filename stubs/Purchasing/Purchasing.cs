// Stand-in for Unity IAP (UnityEngine.Purchasing), as far as the game's Purchaser calls it. No store is reached and
// nothing is paid: a product's price text comes from the stand-in store's own catalogue (StoreCatalogue), a product
// has a receipt only once a test's own call has recorded its purchase (StoreLedger.Record), and a purchase the game
// starts fails with PaymentDeclined unless one was recorded.
// The store answers at once, inside the call.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
    public enum PurchaseFailureReason { PurchasingUnavailable, ProductUnavailable, UserCancelled, PaymentDeclined }
    public enum InitializationFailureReason { NoProductsAvailable }
    public enum ProductType { NonConsumable }
    public enum PurchaseProcessingResult { Complete }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product product, PurchaseFailureReason reason);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
    }

    public interface IStoreExtension { }
    public interface IExtensionProvider { T GetExtension<T>() where T : IStoreExtension; }
    public interface IAppleExtensions : IStoreExtension { void RestoreTransactions(Action<bool> callback); }

    public interface IPurchasingModule { }
    public class StandardPurchasingModule : IPurchasingModule
    {
        public static StandardPurchasingModule Instance() { return new StandardPurchasingModule(); }
    }

    public class ConfigurationBuilder
    {
        internal readonly Dictionary<string, ProductType> m_Products = new Dictionary<string, ProductType>();
        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) { return new ConfigurationBuilder(); }
        public ConfigurationBuilder AddProduct(string id, ProductType type) { m_Products[id] = type; return this; }
    }

    public class ProductDefinition
    {
        public string id { get; internal set; }
    }

    public class ProductMetadata
    {
        /// <summary>The catalogue's price text; empty for a product the catalogue does not list.</summary>
        public string localizedPriceString { get; internal set; }
    }

    /// <summary>Stand-in only: the stand-in store's catalogue, product id to price text, for the game's products.</summary>
    static class StoreCatalogue
    {
        static readonly Dictionary<string, string> s_Prices = new Dictionary<string, string> { { "story_pack_002", "$2.99" } };
        public static string PriceOf(string id) { string price; return s_Prices.TryGetValue(id, out price) ? price : string.Empty; }
    }

    public class Product
    {
        internal Product(string id) { definition = new ProductDefinition { id = id }; metadata = new ProductMetadata { localizedPriceString = StoreCatalogue.PriceOf(id) }; }
        public ProductDefinition definition { get; private set; }
        public ProductMetadata metadata { get; private set; }
        public bool availableToPurchase { get { return true; } }
        public bool hasReceipt { get { return receipt != null; } }
        /// <summary>The receipt of a recorded purchase, else null.</summary>
        public string receipt { get { return StoreLedger.ReceiptFor(definition.id); } }
    }

    public class ProductCollection
    {
        readonly Dictionary<string, Product> m_Products;
        internal ProductCollection(Dictionary<string, Product> products) { m_Products = products; }
        public Product WithID(string id) { Product p; return id != null && m_Products.TryGetValue(id, out p) ? p : null; }
        public Product[] all { get { return m_Products.Values.ToArray(); } }
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product product) { purchasedProduct = product; }
        public Product purchasedProduct { get; private set; }
    }

    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            if (builder.m_Products.Count == 0)
            {
                listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                return;
            }
            Store store = new Store(listener, builder.m_Products.ToDictionary(p => p.Key, p => new Product(p.Key)));
            listener.OnInitialized(store, store);
        }

        /// <summary>The controller, and the restore extension: restoring replays every recorded purchase.</summary>
        class Store : IStoreController, IExtensionProvider, IAppleExtensions
        {
            readonly IStoreListener m_Listener;
            readonly ProductCollection m_Products;
            public Store(IStoreListener listener, Dictionary<string, Product> products) { m_Listener = listener; m_Products = new ProductCollection(products); }
            public ProductCollection products { get { return m_Products; } }

            public void InitiatePurchase(Product product)
            {
                Debug.Log("[Store] purchase " + product.definition.id + (product.hasReceipt ? ": paid" : ": not paid"));
                if (product.hasReceipt) m_Listener.ProcessPurchase(new PurchaseEventArgs(product));
                else m_Listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
            }

            public T GetExtension<T>() where T : IStoreExtension { return this is T ? (T)(object)this : default(T); }

            public void RestoreTransactions(Action<bool> callback)
            {
                foreach (Product p in m_Products.all.Where(p => p.hasReceipt)) m_Listener.ProcessPurchase(new PurchaseEventArgs(p));
                callback(true);
            }
        }
    }
}
