using System.Diagnostics.CodeAnalysis;

namespace Morph.Server.Dto {

	/// <summary>
	/// Well-known and supported values of the `error.errorcode` response payload of the topcode `MutableStateError`.
	/// </summary>
	public static class MutableStateErrorCode {
		/// <summary>
		/// Same strings as the shared connector codes where they overlap, plus read-password and
		/// key errors.
		/// </summary>
		public static readonly string WrongWritePasswordError = "WrongWritePasswordError";
		public static readonly string WrongReadPasswordError = "WrongReadPasswordError";
		public static readonly string AttemptWriteReadOnlyError = "AttemptWriteReadOnlyError";
		public static readonly string KeyAlreadyExistsError = "KeyAlreadyExistsError";
		public static readonly string RecordNotFoundError = "RecordNotFoundError";
		public static readonly string UnspecifiedError = "UnspecifiedError";
	}
}
