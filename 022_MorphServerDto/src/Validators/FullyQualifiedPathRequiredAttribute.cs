/*
 * DataAnnotations check that a path is absolute, passing the decision to
 * PathUtilityHelperInternal.IsPathFullyQualified. On Windows that helper rejects drive-relative
 * forms such as "C:foo" and rooted-relative forms such as "\foo". Elsewhere it uses
 * Path.IsPathFullyQualified.
 */
using Morph.Server.BusinessLogic.Helper;
using System.ComponentModel.DataAnnotations;
using System;

namespace Morph.Server.Dto.Validators
{
	/// <summary>
	/// Verifies whether the value of the property is a valid fully-qualified (absolute) path on the target OS.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Parameter, AllowMultiple = false)]
	public class FullyQualifiedPathRequiredAttribute : ValidationAttribute
	{
		private const string DefaultErrorMessage = "The {0} field has a wrong value";

		public FullyQualifiedPathRequiredAttribute() : base(DefaultErrorMessage)
		{

		}
		protected override ValidationResult IsValid(object value, ValidationContext validationContext)
		{
			// The cast throws InvalidCastException if the attribute is placed on a member that is
			// not a string.
			string s = (string) value;
			if (s == null) {
				return ValidationResult.Success;
			}

			// Null and empty both count as valid, so add Required if a value must be present.
			if (string.IsNullOrEmpty(s)) {
				return ValidationResult.Success;
			}

			if (! PathUtilityHelperInternal.IsPathFullyQualified(s)) {
				return new ValidationResult("The path must not be relative.");
			}

			return ValidationResult.Success;
		}
	}
}
