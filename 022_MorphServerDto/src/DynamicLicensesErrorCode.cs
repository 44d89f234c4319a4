using System.Diagnostics.CodeAnalysis;

namespace Morph.Server.Dto {

	/// <summary>
	/// Well-known and supported values of the `error.errorcode` response payload of the topcode `DynamicLicensesError`.
	/// </summary>
	public static class DynamicLicensesErrorCode
	{
		/// <summary>
		/// Codes for the `DynamicLicensesError` topcode; the strings are matched by clients.
		/// </summary>
		public static readonly string UnspecifiedError = "UnspecifiedError";
		public static readonly string LicenseTokenObtainError = "LicenseTokenObtainError";

	}
}
