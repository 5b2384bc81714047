// Stand-in for UnityEngine.Purchasing.PurchaseProcessingResult: the game's answer to a purchase.
namespace UnityEngine.Purchasing
{
    public enum PurchaseProcessingResult
    {
        Complete,
        Pending,
    }
}
