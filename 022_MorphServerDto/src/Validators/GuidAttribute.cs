/*
 * Checks that a string parses as a GUID through Guid.TryParse. Null and empty strings are
 * controlled by AllowEmpty.
 */
using System.ComponentModel.DataAnnotations;
using System;

namespace Morph.Server.Dto.Validators
{
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Parameter)]
	public class GuidAttribute : ValidationAttribute
	{
		private const string DefaultErrorMessage = "{0} does not represent valid GUID.";

		public bool AllowEmpty { get; set; } = true;

		public GuidAttribute() : base(DefaultErrorMessage)
		{

		}

		public override bool IsValid(object value)
		{
			// Null and "" return AllowEmpty, which is true by default. A string of spaces is not
			// treated as empty here, so it reaches TryParse and fails.
			if (value == null || "".Equals(value))
				return AllowEmpty;

			// A value that is not a string, even a Guid, throws rather than failing validation.
			if (!(value is string valueAsString))
				throw new ArgumentException("Value is not a string.", nameof(value));
			return Guid.TryParse(valueAsString, out var _);
		}
	}
}
