/*
 * Defines custom header names and a query parameter name as string constants. The client id, key
 * hash code and webhook secret headers are also grouped into one shared array.
 */
namespace Morph.WebHook.ApiModels.Constants
{
	public class Headers
	{
		/// <summary>
		/// Constants are compile-time values, so this initializer can use constants declared below
		/// it.
		/// </summary>
		public static string[] ImportantHeaders = new[] { ClientId, KeyHashCode, WebHookSecret };
		public const string AdminSecret = "em-AdminSecret";
		public const string ClientId = "em-Client-Id";
		public const string KeyHashCode = "em-Key-Hashcode";
		public const string SigningTime = "em-Time";
		public const string Signature = "em-Signature";
		public const string WebHookSecret = "em-WebHookSecret";
		public const string Session = "em-Session-Id";
	}

	public class Parameters
	{
		public const string SignalRSessionParameter = "session";
	}
}
