// Stand-in for UnityEngine.LayerMask: layer names get indices on first ask ("Default" is 0, others 8 to 31).
using System.Collections.Generic;

namespace UnityEngine
{
    public struct LayerMask
    {
        static readonly Dictionary<string, int> layers = new Dictionary<string, int> { { "Default", 0 } };

        public static int NameToLayer(string layerName)
        {
            if (!layers.TryGetValue(layerName, out int layer))
            {
                // An unknown name gets the next free index from 8, unlike Unity, which returns -1.
                layer = 8 + layers.Count - 1;
                if (layer > 31)
                {
                    return -1;
                }
                layers[layerName] = layer;
            }
            return layer;
        }

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string n in layerNames)
            {
                int layer = NameToLayer(n);
                if (layer >= 0)
                {
                    mask |= 1 << layer;
                }
            }
            return mask;
        }
    }
}
