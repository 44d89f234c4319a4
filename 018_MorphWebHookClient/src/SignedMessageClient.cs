using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Morph.WebHook.ApiModels;
using Morph.WebHook.ApiModels.Exceptions;
using Newtonsoft.Json;

namespace Morph.WebHook.Client
{
	/// <summary>
	/// Base of the web hook API clients: sends JSON requests whose every message is signed with
	/// the client's primary private key (RSA, SHA-256, PKCS#1 padding).
	/// The signed text is the method, the path with query, the signing time, the client id and
	/// the body, one per line; the signature goes in <see cref="Headers.Signature"/>, beside the
	/// client id, the public key hash and the time, so the server finds the public key by its
	/// hash and checks the message.
	/// </summary>
	public abstract class SignedMessageClient
	{
		/// <summary>
		/// Readers of the abstract models an answer holds (a workspace's providers and rules).
		/// </summary>
		private static readonly JsonConverter[] ResponseConverters = { new AccessControlModelConverter(), new AuthenticationModelConverter() };

		private readonly ConnectionConfiguration connectionConfiguration;
		private readonly ClientCredentials credentials;
		private readonly HttpClient httpClient;

		protected SignedMessageClient(ConnectionConfiguration connectionConfiguration, ClientCredentials credentials, HttpClient httpClient)
		{
			this.connectionConfiguration = connectionConfiguration ?? throw new ArgumentNullException(nameof(connectionConfiguration));
			this.credentials = credentials ?? throw new ArgumentNullException(nameof(credentials));
			this.httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
		}

		protected Task<TResult> GetAsync<TResult>(string url, object queryParams, CancellationToken cancellationToken, Dictionary<string, string> additionalHeaders)
			=> SendAsync<TResult>(HttpMethod.Get, url, null, queryParams, cancellationToken, additionalHeaders);

		protected Task<TResult> PostAsync<TRequest, TResult>(string url, TRequest request, object queryParams, CancellationToken cancellationToken, Dictionary<string, string> additionalHeaders)
			=> SendAsync<TResult>(HttpMethod.Post, url, SerializeBody(request), queryParams, cancellationToken, additionalHeaders);

		protected Task<TResult> PutAsync<TRequest, TResult>(string url, TRequest request, object queryParams, CancellationToken cancellationToken, Dictionary<string, string> additionalHeaders)
			=> SendAsync<TResult>(HttpMethod.Put, url, SerializeBody(request), queryParams, cancellationToken, additionalHeaders);

		protected Task<TResult> DeleteAsync<TResult>(string url, object queryParams, CancellationToken cancellationToken, Dictionary<string, string> additionalHeaders)
			=> SendAsync<TResult>(HttpMethod.Delete, url, null, queryParams, cancellationToken, additionalHeaders);

		/// <summary>
		/// A null request (NoContentRequest) sends no body at all.
		/// </summary>
		private static string SerializeBody<TRequest>(TRequest request)
			=> request == null ? null : JsonConvert.SerializeObject(request);

		private async Task<TResult> SendAsync<TResult>(HttpMethod method, string url, string body, object queryParams, CancellationToken cancellationToken, Dictionary<string, string> additionalHeaders)
		{
			var requestUri = BuildUri(url, queryParams);
			using var message = new HttpRequestMessage(method, requestUri);
			if (body != null)
				message.Content = new StringContent(body, Encoding.UTF8, ApiModels.Constants.ContentType.Json);
			if (!string.IsNullOrEmpty(connectionConfiguration.UserAgent))
				message.Headers.TryAddWithoutValidation("User-Agent", connectionConfiguration.UserAgent);
			if (additionalHeaders != null)
				foreach (var header in additionalHeaders)
					message.Headers.TryAddWithoutValidation(header.Key, header.Value);

			Sign(message, requestUri, body);

			using var response = await httpClient.SendAsync(message, cancellationToken).ConfigureAwait(false);
			var responseText = response.Content == null ? null : await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
			if (!response.IsSuccessStatusCode)
				throw BuildException(response.StatusCode, responseText);

			if (typeof(TResult) == typeof(NoContentResult))
				return (TResult)(object)new NoContentResult();
			if (string.IsNullOrWhiteSpace(responseText))
				return default;
			return JsonConvert.DeserializeObject<TResult>(responseText, ResponseConverters);
		}

		private Uri BuildUri(string url, object queryParams)
		{
			var relative = url.TrimStart('/');
			var query = queryParams as IEnumerable<KeyValuePair<string, string>> ?? queryParams.ToDictionary();
			if (query != null)
			{
				var pairs = query.Where(kv => kv.Value != null)
					.Select(kv => Uri.EscapeDataString(kv.Key) + "=" + Uri.EscapeDataString(kv.Value))
					.ToArray();
				if (pairs.Length > 0)
					relative += (relative.Contains('?') ? "&" : "?") + string.Join("&", pairs);
			}
			return new Uri(connectionConfiguration.BaseUrl, relative);
		}

		private void Sign(HttpRequestMessage message, Uri requestUri, string body)
		{
			var key = credentials.PrimaryKey;
			if (key?.PrivateKey == null)
				throw new InvalidOperationException("No private key to sign the message with.");

			var signingTime = DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture);
			var signedText = BuildSignedText(message.Method.Method, requestUri.PathAndQuery, signingTime, credentials.ClientId, body);

			using var rsa = RSA.Create();
			ImportPrivateKey(rsa, key.PrivateKey);
			var signature = rsa.SignData(Encoding.UTF8.GetBytes(signedText), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);

			message.Headers.TryAddWithoutValidation(Headers.ClientId, credentials.ClientId);
			message.Headers.TryAddWithoutValidation(Headers.KeyHashCode, key.PublicKeyHash);
			message.Headers.TryAddWithoutValidation(Headers.SigningTime, signingTime);
			message.Headers.TryAddWithoutValidation(Headers.Signature, Convert.ToBase64String(signature));
		}

		/// <summary>
		/// The text a message's signature covers; a request without body signs an empty last line.
		/// </summary>
		public static string BuildSignedText(string method, string pathAndQuery, string signingTime, string clientId, string body)
			=> string.Join("\n", method.ToUpperInvariant(), pathAndQuery, signingTime, clientId, body ?? string.Empty);

		/// <summary>
		/// The private key is stored as PKCS#1 (RSAPrivateKey) or as PKCS#8 bytes.
		/// </summary>
		private static void ImportPrivateKey(RSA rsa, byte[] privateKey)
		{
			try
			{
				rsa.ImportRSAPrivateKey(privateKey, out _);
			}
			catch (CryptographicException)
			{
				rsa.ImportPkcs8PrivateKey(privateKey, out _);
			}
		}

		private static Exception BuildException(HttpStatusCode statusCode, string responseText)
		{
			BaseApiErrorResponse error = null;
			try
			{
				if (!string.IsNullOrWhiteSpace(responseText))
					error = JsonConvert.DeserializeObject<BaseApiErrorResponse>(responseText);
			}
			catch (JsonException)
			{
			}
			var text = error?.Message ?? responseText ?? statusCode.ToString();

			switch (statusCode)
			{
				case HttpStatusCode.BadRequest when error?.ErrorType == BaseApiErrorResponse.ValidationError:
					return new ValidationException(JsonConvert.DeserializeObject<ValidationErrorResponse>(responseText));
				case HttpStatusCode.BadRequest:
					return new ValidationException(text);
				case HttpStatusCode.Unauthorized:
					return new UnauthorizedException(text);
				case HttpStatusCode.Forbidden:
					return new ForbiddenException(text);
				case HttpStatusCode.NotFound:
					return new NotFoundException(text);
				case HttpStatusCode.Conflict:
					return new ConflictException(text);
				case HttpStatusCode.PreconditionFailed when error?.ErrorType == BaseApiErrorResponse.PreconditionFailed:
					return new PreconditionFailedException(JsonConvert.DeserializeObject<PreconditionFailedErrorResponse>(responseText));
				case (HttpStatusCode)429 when error?.ErrorType == BaseApiErrorResponse.RateLimitError:
					var rateLimit = JsonConvert.DeserializeObject<RateLimitErrorResponse>(responseText);
					return new RateLimitExceededException(rateLimit.QuotaExceeded, rateLimit.RetryAfter, rateLimit.ServerTime);
				case (HttpStatusCode)429:
					return new RateLimitExceededException();
				default:
					return new HttpApiException(statusCode, text);
			}
		}
	}
}
