// Stand-in for UnityEngine.ResourceRequest: the result of Resources.LoadAsync, done at once with its asset set.
namespace UnityEngine
{
    public class ResourceRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }
}
