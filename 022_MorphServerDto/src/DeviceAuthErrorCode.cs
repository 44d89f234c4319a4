using System.Diagnostics.CodeAnalysis;

namespace Morph.Server.Dto
{
	/// <summary>
	/// Well-known and supported values of the `error.errorcode` response payload of the topcode `DeviceAuthError`.
	/// </summary>
	public static class DeviceAuthErrorCode
	{
		/// <summary>
		/// AuthPendingError tells a client to keep waiting, unlike the expired and failed codes.
		/// </summary>
		public static readonly string UnspecifiedError = "UnspecifiedError";
		public static readonly string AuthPendingError = "AuthPendingError";
		public static readonly string AuthExpiredError = "AuthExpiredError";
		public static readonly string AuthFailedError = "AuthFailedError";
	}
}
