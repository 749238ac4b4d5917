// Stand-in for the Unity engine (UnityEngine): WWW, a real HTTP GET (POST when there is post data) that finishes in the background.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine {
	public class WWW : IDisposable {
		static readonly HttpClient _client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
		readonly Task _task;
		byte[] _bytes = new byte[0];
		public readonly string url;
		public string error { get; private set; }
		public Dictionary<string, string> responseHeaders { get; private set; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		public WWW(string url, byte[] postData, Dictionary<string, string> headers) {
			this.url = url;
			_task = Fetch(postData, headers);
			Host._requests.Add(this);
		}

		async Task Fetch(byte[] postData, Dictionary<string, string> headers) {
			try {
				var request = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, url);
				if (postData != null) request.Content = new ByteArrayContent(postData);
				foreach (var h in headers ?? new Dictionary<string, string>()) {
					if (request.Headers.TryAddWithoutValidation(h.Key, h.Value) || request.Content == null) continue;
					request.Content.Headers.Remove(h.Key);
					request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
				}
				using HttpResponseMessage response = await _client.SendAsync(request).ConfigureAwait(false);
				_bytes = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
				var received = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
				foreach (var h in response.Headers) received[h.Key] = string.Join(", ", h.Value);
				foreach (var h in response.Content.Headers) received[h.Key] = string.Join(", ", h.Value);
				responseHeaders = received;
				if ((int)response.StatusCode >= 400) error = (int)response.StatusCode + " " + response.ReasonPhrase;
			}
			catch (Exception e) {
				error = string.IsNullOrEmpty(e.Message) ? "Could not connect" : e.Message;
			}
		}

		public bool isDone { get { return _task.IsCompleted; } }
		public string text { get { return Encoding.UTF8.GetString(_bytes); } }
		/// <summary>
		/// Does nothing here and the request runs on, unlike Unity, where disposing a WWW aborts
		/// its request.
		/// </summary>
		public void Dispose() { }
		// Host: waits for the answer, at most 10 s of real time.
		internal void Wait() { _task.Wait(TimeSpan.FromSeconds(10)); }
	}
}
