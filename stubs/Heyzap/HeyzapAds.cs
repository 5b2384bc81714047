// Stand-in for the Heyzap ads SDK entry point: start and the mediation test suite only write to the log.
using UnityEngine;

namespace Heyzap
{
    public static class HeyzapAds
    {
        public static void Start(string publisherId, int options)
        {
            Debug.Log("HeyzapAds.Start " + publisherId + " options " + options);
        }

        public static void ShowMediationTestSuite()
        {
            Debug.Log("HeyzapAds.ShowMediationTestSuite");
        }
    }
}
