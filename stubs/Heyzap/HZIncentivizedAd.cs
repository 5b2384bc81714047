// Stand-in for Heyzap's rewarded ad: Fetch makes one ad available, Show plays it through at once.
namespace Heyzap
{
    public static class HZIncentivizedAd
    {
        public delegate void AdDisplayListener(string state, string tag);

        static AdDisplayListener listener;
        static bool available;

        public static void SetDisplayListener(AdDisplayListener displayListener)
        {
            listener = displayListener;
        }

        public static bool IsAvailable()
        {
            return available;
        }

        public static void Fetch()
        {
            available = true;
        }

        public static void Show()
        {
            if (!available)
            {
                Report("failed");
                return;
            }

            // Heyzap plays the ad before these callbacks arrive; here all three come at once, and
            // the ad always completes.
            available = false;
            Report("show");
            Report("incentivized_result_complete");
            Report("hide");
        }

        static void Report(string state)
        {
            if (listener != null)
            {
                listener(state, "default");
            }
        }
    }
}
