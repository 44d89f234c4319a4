/*
 * Limits a shared memory key by the length of its escaped storage form. Values that are not
 * strings are not checked.
 */
using System.ComponentModel.DataAnnotations;
using System;

namespace Morph.Server.Dto.Validators {
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Parameter)]
	public class SharedMemoryKeyAttribute : ValidationAttribute
	{
		private const string DefaultErrorMessage = "The {0} field has a wrong value";

		public SharedMemoryKeyAttribute() : base(DefaultErrorMessage)
		{

		}

		protected override ValidationResult IsValid(object value, ValidationContext validationContext)
		{
			if (!(value is string sharedMemoryKey))
				return ValidationResult.Success;
			// The 260 limit applies to "memory-" plus the escaped key, where each escaped
			// character becomes a three-character %XX. 90 spaces give 7 + 270 = 277 and fail,
			// while 253 letters give exactly 260 and pass.
			string escapedKey = Uri.EscapeDataString("memory-" + sharedMemoryKey);
			if (escapedKey.Length > 260) {
				return new ValidationResult("The key is too long");
			}
			return ValidationResult.Success;
		}
	}
}
