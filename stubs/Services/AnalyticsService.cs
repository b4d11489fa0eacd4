// Stand-in for the analytics service: not its code.
using UnityEngine;

namespace Services
{
    // Writes every event it is given to the log.
    public static class AnalyticsService
    {
        public static void DesignEvent(string eventId, float? value)
        {
            Debug.Log("Analytics: design " + eventId + (value.HasValue ? " = " + value.Value : ""));
        }

        // flow: "Source" (gained) or "Sink" (spent).
        public static void ResourceEvent(string flow, string currency, int amount, string itemType, string itemId)
        {
            Debug.Log("Analytics: resource " + flow + " " + amount + " " + currency + " (" + itemType + ", " + itemId + ")");
        }

        public static void SetCustomDimension(int index, string value)
        {
            Debug.Log("Analytics: dimension " + index + " = " + value);
        }
    }
}
