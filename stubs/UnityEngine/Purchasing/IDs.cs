// Stand-in for UnityEngine.Purchasing.IDs: a product's id per store, kept as given.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public class IDs : IEnumerable
    {
        private Dictionary<string, string> storeIds = new Dictionary<string, string>();

        public void Add(string id, params string[] stores)
        {
            foreach (var store in stores)
            {
                storeIds[store] = id;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return storeIds.GetEnumerator();
        }
    }
}
