using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json;

namespace Morph.DataDrivers.RestApi
{
	/// <summary>
	/// Base class for the API clients that use JSON format.
	/// </summary>
	public abstract class BaseJsonApiClient : BaseApiClient
	{
		protected JsonSerializerSettings JsonSerializerSettings = new JsonSerializerSettings();
		
		public BaseJsonApiClient(HttpClient httpClient) : base(httpClient) { }
		
		/// <summary>
		/// Streams and byte arrays are sent as they are and are assumed to hold JSON already; any
		/// other model goes through Json.NET with the shared settings. A null model yields null
		/// content, so no body is sent.
		/// </summary>
		protected override HttpContent SerializeModel<T>(T model)
		{
			HttpContent content = null;
			
			if (model != null)
			{
				// Не очень нравится, но ничего лучше не придумал
				if (model is Stream stream)
				{
					// Сериализация порционно
					// Если поток поддерживает псевдослучайный доступ, перемотаем его к началу
					if (stream.CanSeek)
					{
						// Rewinding lets a stream that was read before still be sent from its
						// first byte; a non-seekable stream is sent from wherever it stands.
						stream.Seek(0, SeekOrigin.Begin);
					}
					content = new StreamContent(stream);
					content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
				}
				else if (model is byte[] bytes)
				{
					// Полная сериализация, но тип уже в byte[], так что особой разницы нет
					content = new ByteArrayContent(bytes);
					content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
				}
				else
				{
					// Полная сериализация
					content = new StringContent(JsonConvert.SerializeObject(model, JsonSerializerSettings), Encoding.UTF8,
						"application/json");
				}
			}

			return content;
		}

		/// <summary>
		/// Uses the same settings as serialization so both directions agree on names and
		/// converters.
		/// </summary>
		protected override TResult DeserializeModel<TResult>(string responseAsJson)
		{
			return JsonConvert.DeserializeObject<TResult>(responseAsJson, JsonSerializerSettings);
		}
	}
}
