/*
 * Rejects Guid.Empty and lets every other value through. The message is a public const so that
 * other code can reuse it.
 */
using System.ComponentModel.DataAnnotations;
using System;

namespace Morph.Server.Dto.Validators
{
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Parameter, AllowMultiple = false)]
	public class NotEmptyAttribute : ValidationAttribute {

		public const string DefaultErrorMessage = "The {0} field must not be empty";

		public NotEmptyAttribute() : base(DefaultErrorMessage)
		{

		}

		public override bool IsValid(object value)
		{
			if (value == null) return true;

			// Only Guid values are examined. An empty string or any other type passes.
			return !(value is Guid) || (Guid)value != Guid.Empty;
		}
	}
}
