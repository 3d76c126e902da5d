// Stand-in for Unity's UnityEngine.Analytics (Analytics.CustomEvent logs and records the event; nothing is sent) and the UnityEngine.Assertions namespace.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok = 0 }

    public static class Analytics
    {
        /// <summary>The events sent since the engine was reset, in order: name and parameters (for the host and tests).</summary>
        public static readonly List<KeyValuePair<string, IDictionary<string, object>>> Sent = new List<KeyValuePair<string, IDictionary<string, object>>>();

        static Analytics()
        {
            Engine.Resetting += Sent.Clear;
        }

        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            Sent.Add(new KeyValuePair<string, IDictionary<string, object>>(customEventName, eventData));
            var text = new StringBuilder("Analytics.CustomEvent ").Append(customEventName);
            if (eventData != null)
            {
                foreach (KeyValuePair<string, object> pair in eventData)
                {
                    text.Append(' ').Append(pair.Key).Append('=').Append(pair.Value);
                }
            }
            Debug.Log(text.ToString());
            return AnalyticsResult.Ok;
        }
    }
}

namespace UnityEngine.Assertions
{
    // src names the namespace (using UnityEngine.Assertions) but calls none of its members.
    public static class Assert
    {
    }
}
