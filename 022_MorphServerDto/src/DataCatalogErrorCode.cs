using System.Diagnostics.CodeAnalysis;

namespace Morph.Server.Dto
{
	/// <summary>
	/// Well-known and supported values of the `error.errorcode` response payload of the topcode `DataCatalogError`.
	/// </summary>
	public static class DataCatalogErrorCode {
		/// <summary>
		/// Codes sent under the `DataCatalogError` topcode; keep wire strings stable.
		/// </summary>
		public static readonly string UnspecifiedError = "UnspecifiedError";
		public static readonly string ConstraintError = "ConstraintError";
		public static readonly string ValidationError = "ValidationError";
		public static readonly string NotFoundError = "NotFoundError";
	}
}
