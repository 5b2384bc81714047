// Stand-in for UnityEngine.RequireComponent: AddComponent adds the named components first.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        internal readonly Type[] types;

        public RequireComponent(params Type[] types)
        {
            this.types = types;
        }
    }
}
