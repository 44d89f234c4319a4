namespace Morph.DataDrivers.RestApi.Model
{
	/// <summary>
	/// Результат выполнения запроса, который не требует получения уникальных данных (например, HTTP 204 No content)
	/// </summary>
	public sealed class NoContentResult
	{
		/// <summary>
		/// Marker type for requests whose reply has no body to deserialize.
		/// </summary>
		public NoContentResult() { }
	}
}
