using System.Net.Http;

namespace Morph.DataDrivers.RestApi
{
	/// <summary>
	/// API client which can work with a JSON format with no serialization/deserialization.
	/// </summary>
	public sealed class GenericJsonApiClient : BaseJsonApiClient
	{
		/// <summary>
		/// Sends and returns JSON through the base class unchanged, with no model-specific
		/// handling.
		/// </summary>
		public GenericJsonApiClient(HttpClient httpClient) : base(httpClient) { }
	}
}
