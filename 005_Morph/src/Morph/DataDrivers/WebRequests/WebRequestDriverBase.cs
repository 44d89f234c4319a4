/*
 * Base for drivers that send one HTTP request described by a WebRequest and turn the response into
 * an array of Field. Execute hands the subclass's ParseResponseAsync to Send. Send checks its
 * arguments, builds the request through the shared static message builder, takes a rate-limiter
 * lease and sends. It then runs the parser while the response, lease and request messages are
 * still open. The protected helpers support parsers: a status check, a body read that tolerates
 * bad charsets, and copying headers into columns. Dispose releases the HttpClient once.
 */
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using static System.Net.Mime.MediaTypeNames;

namespace Morph.DataDrivers.WebRequests {
	/// <summary>
	/// Provides Web Request driver.
	/// </summary>
	public abstract class WebRequestDriverBase : IDisposable {

		/// <summary>
		/// Connector that supplies the base URL, rate limiter and request settings; set once in the
		/// constructor and never null.
		/// </summary>
		private readonly WebLocationDataConnector dataConnector;
		/// <summary>
		/// Client used for every send; Dispose sets it to null.
		/// </summary>
		protected HttpClient HttpClient;

		protected WebRequestDriverBase(HttpClient httpClient, WebLocationDataConnector webLocationDataConnector) {
			// Both arguments are required; a null throws before any field is assigned.
			this.dataConnector = webLocationDataConnector ?? throw new ArgumentNullException(nameof(webLocationDataConnector));
			this.HttpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
		}

		/// <summary>
		/// Web request message builder (and caching) singleton property.
		/// </summary>
		protected static WebRequestHttpMessageBuilder WebRequestHttpMessageBuilder = new WebRequestHttpMessageBuilder();

		
		protected WebLocationDataConnector WebLocationDataConnector => dataConnector;

		/// <summary>
		/// Throws an exception when the HTTP status code does not indicate success.
		/// </summary>
		/// <param name="httpResponseMessage">HttpResponse.</param>
		protected void EnsureSuccessStatusCode(HttpResponseMessage httpResponseMessage) {
			// IsSuccessStatusCode covers 200–299. For example, a 404 response whose reason phrase
			// is "Not Found" throws "Web request failed with Error 404: Not Found".
			if (!httpResponseMessage.IsSuccessStatusCode) {
				throw new Exception($"Web request failed with Error {(int)httpResponseMessage.StatusCode}: {httpResponseMessage.ReasonPhrase}");
			}
		}

		/// <summary>
		/// Entry point for callers; the result is whatever the subclass parser produces from the
		/// open response.
		/// </summary>
		public async Task<Field[]> Execute(WebRequest webRequest, WebRequestValidationContext webRequestValidationContext, CancellationToken cancellationToken)
			=> await Send(webRequest, (message, response, cancel) => ParseResponseAsync(message, response, cancel), webRequestValidationContext, cancellationToken);

		/// <summary>
		/// Implemented by each driver. The response was sent with ResponseHeadersRead, so the body
		/// must be fully read here, before Send disposes the response.
		/// </summary>
		abstract internal Task<Field[]> ParseResponseAsync(WebRequestMessage webRequestMessage, HttpResponseMessage httpResponsMessage, CancellationToken cancellationToken);

		/// <summary>
		/// Generic over the result so the caller chooses what is done with the live response;
		/// sendFunc runs inside every using block.
		/// </summary>
		private async Task<T> Send<T>(WebRequest webRequest, Func<WebRequestMessage, HttpResponseMessage, CancellationToken, Task<T>> sendFunc, WebRequestValidationContext webRequestValidationContext, CancellationToken cancellationToken) {

			if (webRequest == null)
				throw new ArgumentNullException(nameof(webRequest));

			if (webRequestValidationContext == null)
				throw new ArgumentNullException(nameof(webRequestValidationContext));

			// Fails fast on an already cancelled token, before any message is built.
			cancellationToken.ThrowIfCancellationRequested();

			// Disposal runs in reverse order: response, then lease, then the HttpRequestMessage,
			// then the WebRequestMessage, so the parser can still use both messages.
			using (var webRequestMessage = await WebRequestHttpMessageBuilder.BuildWebRequest(WebLocationDataConnector, webRequest, webRequestValidationContext))
			using (var httpRequestMessage = WebRequestHttpMessageBuilder.BuildHttpRequestMessage(WebLocationDataConnector, webRequestMessage))
				try {
					// The rate-limiter lease is held until parsing finishes, not just until the
					// headers arrive, so a slow body read keeps its slot.
					using (var lease = await WebLocationDataConnector.RateLimiter.Value.AcquireAsync(cancellationToken))
					using (var httpResponse = await HttpClient.SendAsync(httpRequestMessage, HttpCompletionOption.ResponseHeadersRead, cancellationToken))
						return await sendFunc(webRequestMessage, httpResponse, cancellationToken);
				} catch (TaskCanceledException) when (!cancellationToken.IsCancellationRequested) {
					// A TaskCanceledException while the caller's token is not cancelled is taken
					// to be the HttpClient.Timeout expiring, and it is reported as a
					// TimeoutException.
					throw new TimeoutException("Timeout expired while sending the HTTP request.");
				}
		}

		/// <summary>
		/// Gets a content as a string
		/// </summary>
		protected static async Task<string> ReadAsStringSafeAsync(HttpContent httpContent) {
			// Never returns null: missing content and a null read both become an empty string.
			string content = null;
			if (httpContent != null) {
				// UTF-8 is used unless the Content-Type charset names an encoding that
				// Encoding.GetEncoding accepts.
				Encoding encoding = Encoding.UTF8;
				try
				{
					MediaTypeHeaderValue contentType = httpContent.Headers.ContentType;
					if ((contentType != null) && (!string.IsNullOrEmpty(contentType.CharSet)))
					{
						try
						{
							encoding = Encoding.GetEncoding(contentType.CharSet);
						} catch (Exception)
						{
							// EncodingName can be in quotes
							string correctedCharSet = contentType.CharSet.Trim('\"', '\'', '`', ' ');
							try
							{
								encoding = Encoding.GetEncoding(correctedCharSet);
							} catch (Exception) {
							}
						}
					}
				} catch (Exception) {
					// this fallback is used for getting only string value and is not not important for us
				}

				// The reader is created with BOM detection on, so a byte-order mark in the body
				// overrides the chosen encoding.
				using (Stream stream = await httpContent.ReadAsStreamAsync())
				using (var streamReader = new System.IO.StreamReader(stream, encoding, true))
				{
					var resultStr = await streamReader.ReadToEndAsync();
					content = resultStr ?? string.Empty;
				}
			} else {
				content = string.Empty;
			}

			return content;
		}


		/// <summary>
		/// Adds one column per header, named prependText followed by the header name, holding one
		/// text cell. Multiple values are joined with ";", so prefix "Resp." and Set-Cookie values
		/// a and b give column "Resp.Set-Cookie" with cell "a;b". Null headers add nothing.
		/// </summary>
		protected static void FetchHeaders(string prependText, HttpHeaders httpHeaders, List<ColumnBuilder> protoColumns) {
			if (protoColumns == null) {
				throw new ArgumentNullException(nameof(protoColumns));
			}

			if (httpHeaders == null) {
				return;
			}

			// fetch headers
			foreach (KeyValuePair<string, IEnumerable<string>> kvp in httpHeaders) {
				var columnBuilder = new ColumnBuilder(prependText + kvp.Key);
				IEnumerable<string> values = httpHeaders.GetValues(kvp.Key);
				columnBuilder.Add(Cell.ToText(String.Join(";", values)));
				protoColumns.Add(columnBuilder);
			}
		}

		/// <summary>
		/// A second call finds HttpClient null and does nothing.
		/// </summary>
		public void Dispose() {
			if (HttpClient != null) {
				HttpClient.Dispose();
				HttpClient = null;
			}
		}
	}
}
