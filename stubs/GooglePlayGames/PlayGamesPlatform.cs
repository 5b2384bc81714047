// Stand-in for Google Play Games: Activate leaves Social's own stand-in platform as the active one.
using UnityEngine;

namespace GooglePlayGames
{
    public class PlayGamesPlatform
    {
        public static PlayGamesPlatform Instance { get; } = new PlayGamesPlatform();

        public static PlayGamesPlatform Activate()
        {
            Debug.Log("PlayGamesPlatform.Activate: Social goes to " + Social.Active.GetType().Name);
            return Instance;
        }
    }
}
