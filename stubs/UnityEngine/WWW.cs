// Stand-in for Unity's WWW and WWWForm (not Unity's code): real HTTP through HttpClient on a
// background thread. Where the http_proxy environment variable is set, every request, https too,
// goes to that proxy as plain HTTP with the absolute URL: that is how the SDK's fixed service
// addresses are pointed at a server on this machine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public sealed class WWWForm
	{
		private readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
		public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value)); }

		public Hashtable headers
		{
			get { Hashtable h = new Hashtable(); h["Content-Type"] = "application/x-www-form-urlencoded"; return h; }
		}

		public byte[] data
		{
			get
			{
				List<string> parts = new List<string>();
				foreach (KeyValuePair<string, string> f in fields) parts.Add(WWW.EscapeURL(f.Key) + "=" + WWW.EscapeURL(f.Value));
				return Encoding.UTF8.GetBytes(string.Join("&", parts));
			}
		}
	}

	public sealed class WWW
	{
		private static HttpClient client;
		private static string proxy;
		private volatile bool done = false;

		public string error { get; private set; }
		public byte[] bytes { get; private set; }
		public Dictionary<string, string> responseHeaders { get; private set; }
		public bool isDone { get { return done; } }
		public int size { get { return bytes == null ? 0 : bytes.Length; } }
		public string text { get { return bytes == null ? string.Empty : Encoding.UTF8.GetString(bytes); } }

		public WWW(string url) : this(url, null, null) { }
		public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }

		public WWW(string url, byte[] postData, Hashtable headers)
		{
			responseHeaders = new Dictionary<string, string>();
			HttpRequestMessage request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, Route(url));
			if (postData != null) request.Content = new ByteArrayContent(postData);
			if (headers != null)
				foreach (DictionaryEntry h in headers)
					if (!request.Headers.TryAddWithoutValidation((string)h.Key, (string)h.Value) && request.Content != null)
						request.Content.Headers.TryAddWithoutValidation((string)h.Key, (string)h.Value);
			Task.Run(() => Send(request));
		}

		private async Task Send(HttpRequestMessage request)
		{
			try
			{
				using (HttpResponseMessage response = await Client().SendAsync(request))
				{
					bytes = await response.Content.ReadAsByteArrayAsync();
					foreach (KeyValuePair<string, IEnumerable<string>> h in response.Headers) responseHeaders[h.Key] = string.Join(", ", h.Value);
					foreach (KeyValuePair<string, IEnumerable<string>> h in response.Content.Headers) responseHeaders[h.Key] = string.Join(", ", h.Value);
					if (!response.IsSuccessStatusCode) error = (int)response.StatusCode + " " + response.ReasonPhrase;
				}
			}
			catch (Exception e)
			{
				error = e.GetBaseException().Message;
			}
			done = true;
		}

		private static string Route(string url)
		{
			Client();
			return proxy != null && url.StartsWith("https://") ? "http://" + url.Substring(8) : url;
		}

		private static HttpClient Client()
		{
			lock (typeof(WWW))
			{
				string p = Environment.GetEnvironmentVariable("http_proxy");
				// The variable is read on every request, and a new client is built whenever its
				// value differs from the last one, so a proxy set or cleared between requests
				// takes effect on the next request; Unity's WWW reads no such variable.
				if (client == null || p != proxy)
				{
					proxy = string.IsNullOrEmpty(p) ? null : p;
					HttpClientHandler handler = new HttpClientHandler();
					handler.UseProxy = proxy != null;
					if (proxy != null) handler.Proxy = new WebProxy(proxy);
					client = new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(30) };
				}
				return client;
			}
		}

		/// <summary>Form encoding: a space becomes '+'.</summary>
		public static string EscapeURL(string s) { return WebUtility.UrlEncode(s); }
	}
}
