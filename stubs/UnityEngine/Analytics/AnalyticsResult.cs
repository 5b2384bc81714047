// Stand-in for UnityEngine.Analytics.AnalyticsResult: the answer to an event sent.
namespace UnityEngine.Analytics
{
    public enum AnalyticsResult
    {
        Ok,
    }
}
