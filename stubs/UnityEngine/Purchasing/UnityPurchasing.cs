// Stand-in for UnityEngine.Purchasing.UnityPurchasing: a store that lists every product at $0.99 and declines payment unless a test has armed it.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public static class UnityPurchasing
    {
        private static bool completeNextPurchase;

        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var products = new List<Product>();
            foreach (var definition in builder.products)
            {
                products.Add(new Product(definition, new ProductMetadata("$0.99")));
            }
            var store = new Store(listener, new ProductCollection(products));
            // The listener is called back synchronously, inside Initialize, whereas Unity IAP
            // calls back later, once the store has answered.
            listener.OnInitialized(store, store);
        }

        public static void CompleteNextPurchaseForTest()
        {
            completeNextPurchase = true;
        }

        private class Store : IStoreController, IExtensionProvider, IAppleExtensions
        {
            private IStoreListener listener;

            public ProductCollection products { get; private set; }

            public Store(IStoreListener listener, ProductCollection products)
            {
                this.listener = listener;
                this.products = products;
            }

            public void InitiatePurchase(string productId)
            {
                InitiatePurchase(products.WithID(productId));
            }

            public void InitiatePurchase(Product product)
            {
                bool complete = completeNextPurchase;
                completeNextPurchase = false;
                if (product == null)
                {
                    listener.OnPurchaseFailed(null, PurchaseFailureReason.ProductUnavailable);
                }
                else if (complete)
                {
                    listener.ProcessPurchase(new PurchaseEventArgs(product));
                }
                else
                {
                    listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                }
            }

            public T GetExtension<T>()
            {
                return this is T extension ? extension : default(T);
            }

            public void RestoreTransactions(Action<bool> callback)
            {
                // Failure is reported at once and nothing is restored, whereas the Apple store
                // reports whether the restore succeeded.
                callback(false);
            }
        }
    }
}
