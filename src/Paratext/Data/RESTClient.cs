using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace Paratext.Data
{
	/// <summary>
	/// Calls a web service over HTTP. A "cgi call" is a path below the base URI; query variables come in
	/// name/value pairs. Requests carry basic authentication once it is set. A failed request throws
	/// HttpRequestException.
	/// </summary>
	public class RESTClient
	{
		/// <summary>Extra settings for one request.</summary>
		public class CgiCallOptions
		{
			public Dictionary<string, string> Headers { get; } = new Dictionary<string, string>();
		}

		private sealed class CachedResponse
		{
			public string LastModified;
			public byte[] Content;
		}

		/// <summary>
		/// One HttpClient is shared by every instance; authentication and caching are set per
		/// request, so instances don't share them.
		/// </summary>
		private static readonly HttpClient _httpClient = new HttpClient();
		private readonly string _baseUri;
		private readonly string _version;
		private readonly Dictionary<string, CachedResponse> _cache = new Dictionary<string, CachedResponse>();
		private string _authorization;

		/// <summary>The User-Agent sent with every request; when null, "Paratext/{version}".</summary>
		public static string OverrideApplicationAgent { get; set; }

		public RESTClient(string baseUri, string version)
		{
			// The trailing slash lets BuildUri append the call straight after it.
			_baseUri = baseUri.EndsWith("/") ? baseUri : baseUri + "/";
			_version = version;
		}

		/// <summary>
		/// When set, a GET whose earlier answer had a Last-Modified date is asked with If-Modified-Since, and an
		/// answer of 304 Not Modified gives the earlier content.
		/// </summary>
		public bool UseLastModifiedCaching { get; set; }

		/// <summary>Sets the basic-authentication user; an empty user name sends no credentials.</summary>
		public void SetAuthentication(string username, string password)
		{
			// The header value is the Base64 of UTF-8 "user:password"; a null password is sent as
			// "".
			_authorization = string.IsNullOrEmpty(username)
				? null
				: Convert.ToBase64String(Encoding.UTF8.GetBytes(username + ":" + (password ?? "")));
			// The cached answers were fetched as the former user, so they are dropped.
			lock (_cache)
				_cache.Clear();
		}

		public string Get(string cgiCall, params string[] queryvars)
		{
			return Get((CgiCallOptions)null, cgiCall, queryvars);
		}

		public string Get(CgiCallOptions options, string cgiCall, params string[] queryvars)
		{
			return Encoding.UTF8.GetString(Call(HttpMethod.Get, options, cgiCall, queryvars, null, out _));
		}

		public string Delete(string cgiCall)
		{
			return Encoding.UTF8.GetString(Call(HttpMethod.Delete, null, cgiCall, null, null, out _));
		}

		/// <summary>Saves the answer in <paramref name="outputFile"/>; false when the server has no such file (404).</summary>
		public bool GetFile(string cgiCall, string outputFile, params string[] queryvars)
		{
			byte[] content;
			try
			{
				content = Call(HttpMethod.Get, null, cgiCall, queryvars, null, out _);
			}
			catch (HttpRequestException e) when (e.StatusCode == HttpStatusCode.NotFound)
			{
				return false;
			}
			File.WriteAllBytes(outputFile, content);
			return true;
		}

		public byte[] GetStreaming(string cgiCall, params string[] queryvars)
		{
			return Call(HttpMethod.Get, null, cgiCall, queryvars, null, out _);
		}

		/// <summary>The answer's headers, one "Name: value" a line.</summary>
		public string Head(CgiCallOptions options, string cgiCall, params string[] queryvars)
		{
			Call(HttpMethod.Head, options, cgiCall, queryvars, null, out string headers);
			return headers;
		}

		/// <summary>Posts <paramref name="postData"/> as <paramref name="dataType"/> ("json", "xml" or a media type).</summary>
		public string PostFormData(CgiCallOptions options, string cgiCall, string postData, string dataType = "json")
		{
			return Encoding.UTF8.GetString(Call(HttpMethod.Post, options, cgiCall, null, Content(postData, dataType), out _));
		}

		/// <summary>Puts <paramref name="putData"/> as <paramref name="dataType"/> ("json", "xml" or a media type).</summary>
		public string PutFormData(CgiCallOptions options, string cgiCall, string putData, string dataType = "json")
		{
			return Encoding.UTF8.GetString(Call(HttpMethod.Put, options, cgiCall, null, Content(putData, dataType), out _));
		}

		private static HttpContent Content(string data, string dataType)
		{
			string mediaType = dataType.Contains("/") ? dataType : "application/" + dataType;
			return new StringContent(data ?? "", Encoding.UTF8, mediaType);
		}

		private string BuildUri(string cgiCall, string[] queryvars)
		{
			var uri = new StringBuilder(_baseUri).Append(cgiCall.TrimStart('/'));
			if (queryvars != null && queryvars.Length > 0)
			{
				// An odd count throws before any request is sent.
				if (queryvars.Length % 2 != 0)
					throw new ArgumentException("Query variables come in name/value pairs", nameof(queryvars));
				for (int i = 0; i < queryvars.Length; i += 2)
				{
					// Names and values are escaped. Example: ("q", "a b") gives "?q=a%20b"; a null
					// value gives "q=".
					uri.Append(i == 0 ? '?' : '&').Append(Uri.EscapeDataString(queryvars[i]))
						.Append('=').Append(Uri.EscapeDataString(queryvars[i + 1] ?? ""));
				}
			}
			return uri.ToString();
		}

		private byte[] Call(HttpMethod method, CgiCallOptions options, string cgiCall, string[] queryvars,
			HttpContent content, out string headers)
		{
			string uri = BuildUri(cgiCall, queryvars);
			using (var request = new HttpRequestMessage(method, uri) { Content = content })
			{
				// Added without validation, so an agent string that isn't a well-formed product
				// token is still sent.
				request.Headers.TryAddWithoutValidation("User-Agent", OverrideApplicationAgent ?? "Paratext/" + _version);
				if (_authorization != null)
					request.Headers.Authorization = new AuthenticationHeaderValue("Basic", _authorization);
				if (options != null)
				{
					foreach (KeyValuePair<string, string> header in options.Headers)
						request.Headers.TryAddWithoutValidation(header.Key, header.Value);
				}

				// Only GETs are cached, keyed by the full URI including its query.
				bool useCache = UseLastModifiedCaching && method == HttpMethod.Get;
				CachedResponse cached = null;
				if (useCache)
				{
					lock (_cache)
						_cache.TryGetValue(uri, out cached);
					if (cached != null)
						request.Headers.TryAddWithoutValidation("If-Modified-Since", cached.LastModified);
				}

				using (HttpResponseMessage response = _httpClient.Send(request))
				{
					// The headers are collected before the 304 and error checks, so the out value
					// is set on every path that returns.
					headers = string.Join("\n", response.Headers.Concat(response.Content.Headers)
						.Select(h => h.Key + ": " + string.Join(", ", h.Value)));
					// A 304 counts only when a cached copy was asked about; otherwise it falls
					// outside the 2xx range and throws below.
					if (cached != null && response.StatusCode == HttpStatusCode.NotModified)
						return cached.Content;

					var body = new MemoryStream();
					using (Stream stream = response.Content.ReadAsStream())
						stream.CopyTo(body);
					// The body is read before the status check so that the server's error text
					// ends up in the exception message.
					byte[] data = body.ToArray();
					if (!response.IsSuccessStatusCode)
					{
						// The status code carried on the exception is what lets GetFile tell a 404
						// apart.
						throw new HttpRequestException(
							$"{method} {uri}: {(int)response.StatusCode} {response.ReasonPhrase} {Encoding.UTF8.GetString(data)}",
							null, response.StatusCode);
					}

					DateTimeOffset? lastModified = response.Content.Headers.LastModified;
					// Answers without Last-Modified are never cached.
					if (useCache && lastModified.HasValue)
					{
						// _cache is only ever touched under its own lock.
						lock (_cache)
							_cache[uri] = new CachedResponse { LastModified = lastModified.Value.ToString("R"), Content = data };
					}
					return data;
				}
			}
		}
	}
}
