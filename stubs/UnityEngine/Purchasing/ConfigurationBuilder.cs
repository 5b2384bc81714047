// Stand-in for UnityEngine.Purchasing.ConfigurationBuilder: collects the products the store will list.
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> products = new List<ProductDefinition>();

        public static ConfigurationBuilder Instance(StandardPurchasingModule module)
        {
            return new ConfigurationBuilder();
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
        {
            // storeIDs is ignored here, whereas Unity IAP records it as the product's per-store
            // ids.
            products.Add(new ProductDefinition(id, type));
            return this;
        }
    }
}
