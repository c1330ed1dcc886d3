// Stand-in for Unity's WWW and WWWForm: a real HTTP request (GET, or POST of the form's fields) through System.Net.Http,
// usable as a coroutine yield (`yield return www` waits until it is done).
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine {

	public class WWWForm {
		internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
		public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value ?? "")); }
	}

	public class WWW : CustomYieldInstruction, IDisposable {
		/// <summary>
		/// A fixed 30-second limit, which Unity's WWW has no setting for.
		/// </summary>
		static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
		volatile bool done;
		byte[] data = new byte[0];
		string failure;

		public WWW(string url) : this(url, null) { }
		public WWW(string url, WWWForm form) {
			this.url = url;
			Task.Run(() => Request(url, form));
		}

		async Task Request(string url, WWWForm form) {
			try {
				using (HttpResponseMessage r = form == null ? await client.GetAsync(url)
						: await client.PostAsync(url, new FormUrlEncodedContent(form.fields))) {
					data = await r.Content.ReadAsByteArrayAsync();
					if (!r.IsSuccessStatusCode) failure = (int)r.StatusCode + " " + r.ReasonPhrase;
				}
			} catch (Exception e) {
				failure = e.Message;
			} finally {
				done = true;
			}
		}

		public string url { get; private set; }
		public bool isDone { get { return done; } }
		// null when the request succeeded (or is not done)
		public string error { get { return done ? failure : null; } }
		public string text { get { return done ? System.Text.Encoding.UTF8.GetString(data) : ""; } }
		public override bool keepWaiting { get { return !done; } }
		// nothing native to release here: the request disposes its response itself
		public void Dispose() { }
	}
}
