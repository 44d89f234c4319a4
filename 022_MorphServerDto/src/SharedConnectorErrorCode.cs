using System.Diagnostics.CodeAnalysis;

namespace Morph.Server.Dto {

	/// <summary>
	/// Well-known and supported values of the `error.errorcode` response payload of the topcode `SharedConnectorError`.
	/// </summary>
	public static class SharedConnectorErrorCode {
		/// <summary>
		/// Values may repeat across topcode classes; a code is only meaningful together with its
		/// topcode.
		/// </summary>
		public static readonly string WrongWritePasswordError = "WrongWritePasswordError";
		public static readonly string AttemptWriteReadOnlyError = "AttemptWriteReadOnlyError";
		public static readonly string AlreadyExistsError = "AlreadyExistsError";
		public static readonly string RecordNotFoundError = "RecordNotFoundError";
		public static readonly string ResyncRequiredError = "ResyncRequiredError";
		public static readonly string UnspecifiedError = "UnspecifiedError";
	}
}
