// Stand-in for UnityEngine.AsyncOperation: a load that a coroutine can wait on until isDone.
namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
    }
}
