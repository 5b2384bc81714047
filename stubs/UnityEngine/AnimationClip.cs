// Stand-in for UnityEngine.AnimationClip: a blank clip with a length and the animation events it sends while played.
namespace UnityEngine
{
    public class AnimationClip : Object
    {
        public float length { get; set; } = 1f;
        public AnimationEvent[] events { get; set; } = new AnimationEvent[0];

        public void AddEvent(AnimationEvent evt)
        {
            var all = new AnimationEvent[events.Length + 1];
            events.CopyTo(all, 0);
            all[events.Length] = evt;
            events = all;
        }

        // Sends, in order, the events whose time lies in (from, to].
        internal void SendEvents(Component owner, float from, float to)
        {
            foreach (var e in events)
            {
                if (e.time > from && e.time <= to)
                {
                    e.SendTo(owner);
                }
            }
        }
    }
}
