using System;

namespace Morph.Server.Dto.Validators {
	/// <summary>
	/// Ensures that groupId stems from the user's input and not an internal one (which can differ between Management & Gateway).
	/// </summary>
	public static class GroupIdIdNotationValidator {
		/// <summary>
		/// Whitespace or null ids fail; the "grp_" prefix is matched case-insensitively, so "GRP_1"
		/// passes.
		/// </summary>
		public static bool IsValid(string id) {
			if (String.IsNullOrWhiteSpace(id))
				return false;
			return id.IndexOf("grp_", StringComparison.CurrentCultureIgnoreCase) == 0;
		}
	}
}
