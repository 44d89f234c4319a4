using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.IO;
using System;

namespace Morph.Server.Dto.Validators {
	/// <summary>
	/// Validates a file or a directory name. Doesn't validate any path, only the name without any path information,
	/// which will be a part of a path in the file system, when passed to Path.Combine.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Parameter, AllowMultiple = false)]
	public class FileNameAttribute : ValidationAttribute {

		private const string DefaultErrorMessage = "The {0} field has a wrong value";

		public FileNameAttribute() : base(DefaultErrorMessage)
		{

		}
		/// <summary>
		/// Null passes; pair with Required when a name must be given.
		/// </summary>
		protected override ValidationResult IsValid(object value, ValidationContext validationContext)
		{
			string s = (string) value;
			if (s == null) {
				return ValidationResult.Success;
			}

			// The set of invalid characters comes from the host OS, so the same name can pass on
			// one platform and fail on another.
			char[] invalidChars = Path.GetInvalidFileNameChars();

			var usedInvalidChars = string.Join(string.Empty, invalidChars.Intersect(s.ToCharArray()));
			if (usedInvalidChars.Length > 0) {
				string joinedChars = string.Join(string.Empty, usedInvalidChars);
				return new ValidationResult("These characters are not allowed: " + joinedChars);
			}
			else if (s == "." || s == ".." || s.EndsWith(".")) {
				return new ValidationResult("The name equals to '.' or '..', or ending with a '.' character is not allowed.");
			}
			else {
				return ValidationResult.Success;
			}
		}
	}
}
