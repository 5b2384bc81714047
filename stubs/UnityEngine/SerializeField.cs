// Stand-in for UnityEngine.SerializeField: marks a private field as serialized (JsonUtility, Instantiate defaults).
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }
}
