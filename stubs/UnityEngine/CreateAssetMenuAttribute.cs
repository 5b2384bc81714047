// Stand-in for UnityEngine.CreateAssetMenuAttribute: an editor hint, no effect here.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string menuName { get; set; }
    }
}
