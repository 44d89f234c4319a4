using System;

namespace Morph.Server.Dto.Validators {
	/// <summary>
	/// Ensures that userId stems from the user's input and not an internal one (which can differ between Management & Gateway).
	/// </summary>
	public static class UserIdNotationValidator {
		/// <summary>
		/// Whitespace or null ids fail; the "usr_" prefix is matched case-insensitively.
		/// </summary>
		public static bool IsValid(string id) {
			if (String.IsNullOrWhiteSpace(id))
				return false;
			return id.IndexOf("usr_", StringComparison.CurrentCultureIgnoreCase) == 0;
		}
	}
}
