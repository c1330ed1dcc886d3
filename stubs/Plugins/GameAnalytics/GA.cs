// Stand-in for the GameAnalytics Unity SDK (GA), an analytics service: events are recorded in memory
// (GA.Events) and printed; nothing is sent.
using System.Collections.Generic;
using UnityEngine;

public static class GA {
	public static readonly List<string> Events = new List<string>();
	public static readonly GA_API API = new GA_API();

	internal static void Record(string text) {
		Events.Add(text);
		Debug.Log("GameAnalytics " + text);
	}
}

public class GA_API {
	public readonly GA_Design Design = new GA_Design();
}

public class GA_Design {
	public void NewEvent(string eventName) { GA.Record("design " + eventName); }
	public void NewEvent(string eventName, float eventValue) { GA.Record("design " + eventName + " " + eventValue); }
}
