// Stand-in for UnityEngine.Purchasing.ProductType: how a product is sold.
namespace UnityEngine.Purchasing
{
    public enum ProductType
    {
        Consumable,
        NonConsumable,
        Subscription,
    }
}
