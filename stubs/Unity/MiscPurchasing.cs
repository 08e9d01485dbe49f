// Stand-in for Unity IAP (UnityEngine.Purchasing): a store that initialises with the products it is given and answers unpaid.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable, Subscription }
    public enum PurchaseProcessingResult { Complete, Pending }
    public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }
    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }

    public interface IPurchasingModule { }
    public interface IStoreExtension { }
    public interface IAppleExtensions : IStoreExtension { void RestoreTransactions(Action<bool> callback); }
    public interface IExtensionProvider { T GetExtension<T>() where T : IStoreExtension; }
    public interface IStoreController { ProductCollection products { get; } void InitiatePurchase(Product product); }
    public interface IStoreListener
    {
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        static StandardPurchasingModule instance;
        StandardPurchasingModule() { }
        public static StandardPurchasingModule Instance() => instance ??= new StandardPurchasingModule();
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> products = new List<ProductDefinition>();
        ConfigurationBuilder() { }
        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) => new ConfigurationBuilder();
        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            products.RemoveAll(p => p.id == id);
            products.Add(new ProductDefinition(id, type));
            return this;
        }
    }

    public class ProductDefinition
    {
        internal ProductDefinition(string id, ProductType type) { this.id = storeSpecificId = id; this.type = type; }
        public string id { get; }
        public string storeSpecificId { get; }
        internal readonly ProductType type;
    }

    public class ProductMetadata
    {
        internal ProductMetadata(decimal price, string currency)
        {
            localizedPrice = price; isoCurrencyCode = currency;
            localizedPriceString = price.ToString("0.00", CultureInfo.InvariantCulture) + " " + currency;
        }
        public string localizedPriceString { get; }
        public decimal localizedPrice { get; }
        public string isoCurrencyCode { get; }
    }

    public class Product
    {
        internal Product(ProductDefinition definition, ProductMetadata metadata) { this.definition = definition; this.metadata = metadata; }
        public ProductDefinition definition { get; }
        public ProductMetadata metadata { get; }
        /// <summary>
        /// This is always true here. In Unity IAP it is false for a product the store did not
        /// return as purchasable.
        /// </summary>
        public bool availableToPurchase => true;
        public string receipt { get; internal set; }
    }

    public class ProductCollection
    {
        internal ProductCollection(Product[] all) { this.all = all; }
        public Product[] all { get; }
        public Product WithID(string id) => all.FirstOrDefault(p => p.definition.id == id);
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product p) { purchasedProduct = p; }
        public Product purchasedProduct { get; }
    }

    public static class UnityPurchasing
    {
        /// <summary>Initialises at once with the builder's products, priced from the host's table.</summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            // Unity IAP initialises asynchronously and answers the listener later. This stub calls
            // OnInitialized or OnInitializeFailed before Initialize returns, so state set after
            // the call is not yet there.
            if (builder.products.Count == 0) { listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable); return; }
            var store = new Store(listener, builder.products.Select(d =>
                new Product(d, new ProductMetadata(UnityHost.Store.Prices.TryGetValue(d.id, out var p) ? p : UnityHost.Store.DefaultPrice, UnityHost.Store.Currency))).ToArray());
            listener.OnInitialized(store, store);
        }
    }

    /// <summary>The billing service: nothing is paid, so a purchase fails and a restore finds nothing, unless the host sells the next one.</summary>
    sealed class Store : IStoreController, IExtensionProvider, IAppleExtensions
    {
        readonly IStoreListener listener;
        public Store(IStoreListener listener, Product[] products) { this.listener = listener; this.products = new ProductCollection(products); }
        public ProductCollection products { get; }
        public T GetExtension<T>() where T : IStoreExtension => this is T t ? t : default;

        public void InitiatePurchase(Product product)
        {
            UnityHost.Store.Requests.Add(product?.definition.id);
            if (product == null || products.WithID(product.definition.id) != product) listener.OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable);
            else if (!UnityHost.Store.SellNext) listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
            else
            {
                UnityHost.Store.SellNext = false;
                product.receipt = "{\"Store\":\"UnityHost\",\"TransactionID\":\"" + Guid.NewGuid().ToString("N") + "\",\"Payload\":\"" + product.definition.id + "\"}";
                // The returned PurchaseProcessingResult is ignored. In Unity IAP, Pending keeps
                // the transaction open and delivers it again until it is confirmed.
                listener.ProcessPurchase(new PurchaseEventArgs(product));
            }
        }

        /// <summary>
        /// This always reports failure at once and replays nothing. Unity IAP calls ProcessPurchase
        /// for each restored purchase and reports success to the callback.
        /// </summary>
        public void RestoreTransactions(Action<bool> callback) => callback(false);
    }
}

namespace UnityHost
{
    /// <summary>The host's side of the store: prices, and the one switch (for a test's own use) that lets the next purchase succeed.</summary>
    public static class Store
    {
        public static bool SellNext;
        public static decimal DefaultPrice = 0.99m;
        public static string Currency = "USD";
        public static readonly System.Collections.Generic.Dictionary<string, decimal> Prices = new System.Collections.Generic.Dictionary<string, decimal>();
        public static readonly System.Collections.Generic.List<string> Requests = new System.Collections.Generic.List<string>();
    }
}
