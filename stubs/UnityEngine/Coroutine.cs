// Stand-in for UnityEngine.Coroutine: a running IEnumerator, stepped by EngineHost after Update as its yielded value allows.
using System;
using System.Collections;

namespace UnityEngine
{
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        internal bool done;
        object wait;
        int waitFrame;
        double waitUntil;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
        }

        internal bool Ready
        {
            get
            {
                if (waitFrame >= Time.frameCount)
                {
                    return false;
                }
                switch (wait)
                {
                    case WaitForSeconds _: return Time.now >= waitUntil;
                    case AsyncOperation op: return op.isDone;
                    case Coroutine co: return co.done;
                    // Any other yield, such as WaitForEndOfFrame or WaitForFixedUpdate, resumes
                    // after the next Update here; Unity resumes those at frame end or after
                    // FixedUpdate.
                    default: return true;
                }
            }
        }

        internal void Advance()
        {
            bool more;
            try
            {
                more = routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                more = false;
            }
            if (!more)
            {
                done = true;
                return;
            }
            wait = routine.Current;
            waitFrame = Time.frameCount;
            if (wait is IEnumerator nested)
            {
                wait = owner.StartCoroutine(nested);
            }
            if (wait is WaitForSeconds w)
            {
                waitUntil = Time.now + w.seconds;
            }
        }
    }
}
