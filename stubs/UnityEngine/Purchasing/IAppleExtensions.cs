// Stand-in for UnityEngine.Purchasing.IAppleExtensions: the Apple store's restore call.
using System;

namespace UnityEngine.Purchasing
{
    public interface IAppleExtensions
    {
        void RestoreTransactions(Action<bool> callback);
    }
}
