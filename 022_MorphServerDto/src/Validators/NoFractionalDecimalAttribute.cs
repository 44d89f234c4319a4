/*
 * Rejects decimal values that have a fractional part. Null passes.
 */
using System.ComponentModel.DataAnnotations;
using System;

namespace Morph.Server.Dto.Validators
{
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Parameter, AllowMultiple = false)]
	public class NoFractionalDecimalAttribute : ValidationAttribute {
		private const string DefaultErrorMessage = "The {0} field has a wrong value. No fractional part expected";

		public NoFractionalDecimalAttribute() : base(DefaultErrorMessage)
		{

		}
		protected override ValidationResult IsValid(object value, ValidationContext validationContext)
		{
			// Check whether we have a value.
			decimal? val = (decimal?) value;
			// The cast throws InvalidCastException when the member is not a decimal or a nullable
			// decimal.
			if (val == null) return ValidationResult.Success;

			// Any remainder?
			var truncated = decimal.Truncate(val.Value);
			// Truncate drops digits after the point toward zero: 3.0 stays 3 and passes, while
			// -2.5 becomes -2, differs, and fails.
			if (truncated != val.Value) return new ValidationResult(this.ErrorMessage);

			return ValidationResult.Success;
		}
	}
}
