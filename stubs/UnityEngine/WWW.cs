// Stand-in for the Unity engine (UnityEngine.WWW): real HTTP through HttpClient, in the
// background; isDone is set when the answer is in. It honours HttpClient.DefaultProxy
// (http_proxy), read when the first request is made.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	/// <summary>A web request.</summary>
	public class WWW
	{
		private static readonly Lazy<HttpClient> client = new Lazy<HttpClient>(() => new HttpClient());

		private static int inFlight;

		private volatile bool done;

		/// <summary>GET the URL.</summary>
		public WWW(string url) : this(url, null, null)
		{
		}

		/// <summary>POST the form to the URL.</summary>
		public WWW(string url, WWWForm form) : this(url, form.data, HeadersOf(form))
		{
		}

		/// <summary>POST the bytes with the headers, or GET with the headers when postData is null.</summary>
		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			HttpRequestMessage request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
			if (postData != null)
				request.Content = new ByteArrayContent(postData);
			if (headers != null)
			{
				foreach (KeyValuePair<string, string> header in headers)
				{
					if (request.Content != null && header.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
						request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(header.Value);
					else
						request.Headers.TryAddWithoutValidation(header.Key, header.Value);
				}
			}
			Interlocked.Increment(ref inFlight);
			Task.Run(() => Send(request));
		}

		private static Dictionary<string, string> HeadersOf(WWWForm form)
		{
			Dictionary<string, string> headers = new Dictionary<string, string>();
			foreach (System.Collections.DictionaryEntry entry in form.headers)
				headers[(string)entry.Key] = (string)entry.Value;
			return headers;
		}

		private async Task Send(HttpRequestMessage request)
		{
			try
			{
				using (HttpResponseMessage response = await client.Value.SendAsync(request))
				{
					bytes = await response.Content.ReadAsByteArrayAsync();
					Dictionary<string, string> headers = new Dictionary<string, string>();
					foreach (KeyValuePair<string, IEnumerable<string>> header in response.Headers.Concat(response.Content.Headers))
						headers[header.Key.ToUpperInvariant()] = string.Join(", ", header.Value);
					responseHeaders = headers;
					if (!response.IsSuccessStatusCode)
						error = (int)response.StatusCode + " " + response.ReasonPhrase;
				}
			}
			catch (Exception e)
			{
				error = e.Message;
				bytes = new byte[0];
			}
			done = true;
			Interlocked.Decrement(ref inFlight);
		}

		/// <summary>Host side, not engine API: the number of requests whose answer is not in yet.</summary>
		public static int InFlight { get { return Volatile.Read(ref inFlight); } }

		/// <summary>Frees the request; the stand-in holds nothing native.</summary>
		public void Dispose()
		{
		}

		public bool isDone { get { return done; } }

		/// <summary>Null, or what went wrong: the request failed or the answer has an error status.</summary>
		public string error { get; private set; }

		public byte[] bytes { get; private set; } = new byte[0];

		public int size { get { return bytes.Length; } }

		public Dictionary<string, string> responseHeaders { get; private set; } = new Dictionary<string, string>();
	}
}
