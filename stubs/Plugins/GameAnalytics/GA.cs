// Stand-in for the GameAnalytics SDK (GA.API.Design/Error, GA.SettingsGA), an analytics service: records events in memory (GA.API.Events) and sends nothing.
using System.Collections.Generic;
using UnityEngine;

namespace GA {

	public static class API {
		public static readonly List<string> Events = new List<string>();
		public static readonly GA_Design Design = new GA_Design();
		public static readonly GA_Error Error = new GA_Error();

		internal static void Record(string text) {
			Events.Add(text);
			Debug.Log("GameAnalytics " + text);
		}
	}

	public static class SettingsGA {
		public static string Build = "1.0";
	}
}

public class GA_Design {
	public void NewEvent(string eventName) { GA.API.Record("design " + eventName); }
	public void NewEvent(string eventName, float eventValue) { GA.API.Record("design " + eventName + " " + eventValue.ToString(System.Globalization.CultureInfo.InvariantCulture)); }
}

public class GA_Error {
	public enum SeverityType { critical, error, warning, info, debug }
	public void NewEvent(SeverityType severity, string message) { GA.API.Record("error " + severity + " " + message); }
}
