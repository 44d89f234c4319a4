/*
 * Rejects double values whose remainder after division by 1 is above a small threshold. Null
 * passes.
 */
using System.ComponentModel.DataAnnotations;
using System;

namespace Morph.Server.Dto.Validators
{
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Parameter, AllowMultiple = false)]
	public class NoFractionalDoubleAttribute : ValidationAttribute {
		private const string DefaultErrorMessage = "The {0} field has a wrong value. No fractional part expected";

		public NoFractionalDoubleAttribute() : base(DefaultErrorMessage)
		{

		}
		protected override ValidationResult IsValid(object value, ValidationContext validationContext)
		{
			// Check whether we have a value.
			double? val = (double?) value;
			// The cast throws InvalidCastException when the member is not a double or a nullable
			// double.
			if (val == null) return ValidationResult.Success;

			// Any remainder?
			var remainderAbs = Math.Abs(val.Value % 1);

			// % 1 keeps the sign, hence Math.Abs: -2.5 gives 0.5 and fails, while 4.0 gives 0 and
			// passes. For NaN or infinity the remainder is NaN, the comparison is false, and the
			// value passes.
			if (remainderAbs > 4.94e-322) return new ValidationResult(this.ErrorMessage);

			return ValidationResult.Success;
		}
	}
}
