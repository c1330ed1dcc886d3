// Stand-in for the Unity Analytics plug-in (UnityEngine.Cloud.Analytics), an analytics service:
// custom events are recorded in memory (Events) and printed; nothing is sent.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Cloud.Analytics {

	public enum AnalyticsResult { Ok }

	public static class UnityAnalytics {
		public static readonly List<KeyValuePair<string, IDictionary<string, object>>> Events = new List<KeyValuePair<string, IDictionary<string, object>>>();

		public static AnalyticsResult StartSDK(string appId) { Debug.Log("Analytics started " + appId); return AnalyticsResult.Ok; }

		/// <summary>
		/// Always Ok, unlike the plug-in, which can report failures.
		/// </summary>
		public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData) {
			Events.Add(new KeyValuePair<string, IDictionary<string, object>>(customEventName, eventData));
			Debug.Log("Analytics event " + customEventName + " {" + string.Join(", ", eventData.Select(p => p.Key + "=" + p.Value)) + "}");
			return AnalyticsResult.Ok;
		}
	}
}
