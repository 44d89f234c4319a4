/*
 * Holds the strings that error responses carry in error.topcode. The DataCatalogError,
 * DeviceAuthError, DynamicLicensesError, MutableStateError, SharedConnectorError and
 * ServiceNotReady codes have sibling classes that list their error.errorcode values. These are
 * static readonly fields rather than consts, so they cannot serve as switch case labels or
 * attribute arguments.
 */
using System.Diagnostics.CodeAnalysis;

namespace Morph.Server.Dto {

	/// <summary>
	/// Well-known and supported values of the `error.topcode` response error code.
	/// </summary>
	public static class ReadableErrorTopCode {
		public static readonly string BadArgument = "BadArgument";
		public static readonly string NotFound = "NotFound";
		public static readonly string GeneralError = "GeneralError";
		public static readonly string Conflict = "Conflict";
		public static readonly string Forbidden = "Forbidden";
		public static readonly string Unauthorized = "Unauthorized";
		public static readonly string Gone = "Gone";
		public static readonly string PreconditionFailed = "PreconditionFailed";
		/// <summary>
		/// Unlike its neighbours, this field's name differs from its value, so compare against the
		/// field and not its name.
		/// </summary>
		public static readonly string UnlicensedFeature = "UnlicensedFeatureError";
		public static readonly string SharedConnectorError = "SharedConnectorError";
		public static readonly string DynamicLicensesError = "DynamicLicensesError";
		public static readonly string MutableStateError = "MutableStateError";
		public static readonly string DataCatalogError = "DataCatalogError";
		public static readonly string MetricsError = "MetricsError";
		public static readonly string SharedMemoryError = "SharedMemoryError";
		public static readonly string DeviceAuthError = "DeviceAuthError";
		public static readonly string ServiceNotReady = "ServiceNotReady";
	}
}
