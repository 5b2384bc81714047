// Stand-in for UnityEngine.HideFlags: editor flags kept on an Object, with no effect here.
using System;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags
    {
        None = 0,
        DontSave = 52,
    }
}
