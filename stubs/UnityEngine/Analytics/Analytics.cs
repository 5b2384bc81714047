// Stand-in for UnityEngine.Analytics.Analytics: writes each custom event and its values to the log.
using System.Collections.Generic;

namespace UnityEngine.Analytics
{
    public static class Analytics
    {
        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            var line = "Analytics: " + customEventName;
            foreach (var pair in eventData)
            {
                line += " " + pair.Key + "=" + pair.Value;
            }
            Debug.Log(line);
            return AnalyticsResult.Ok;
        }
    }
}
