using Morph.DataDrivers.RestApi.Exceptions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Morph.DataDrivers.BridaRen
{
	/// <summary>
	///     An exception representing data validation error.
	/// </summary>
	public class DataValidationException : ApiClientException
	{
		/// <summary>
		/// Only the message-only constructor sets this; it stays empty otherwise.
		/// </summary>
		private string validationSummary = string.Empty;
		/// <summary>
		/// Starts as an empty array so readers never see null unless a caller assigns it.
		/// </summary>
		private FieldError[] validationErrors = Array.Empty<FieldError>();

		public DataValidationException(string message) : base(message)
		{
			ValidationSummary = message;
		}

		/// <summary>
		/// Field errors are copied to an array so later changes to the source don't affect it;
		/// ValidationSummary stays empty here.
		/// </summary>
		public DataValidationException(IEnumerable<FieldError> fieldErrors, string message) : base(message)
		{
			if (fieldErrors == null)
			{
				throw new ArgumentNullException(nameof(fieldErrors));
			}

			ValidationErrors = fieldErrors.ToArray();
		}

		/// <summary>
		///     A message describing each of error messages.
		/// </summary>
		public string ValidationSummary { get => validationSummary; set => validationSummary = value; }

		/// <summary>
		///     An array of errors with field names and related error messages.
		/// </summary>
		public FieldError[] ValidationErrors { get => validationErrors; set => validationErrors = value; }

		/// <summary>
		///     Information about a validation error in the field.
		/// </summary>
		public class FieldError
		{
			private string fieldName;
			private string message;

			/// <summary>
			///     Initializes FieldError instance.
			/// </summary>
			public FieldError()
			{

			}

			/// <summary>
			///     Name of the field containing validation error.
			/// </summary>
			public string Field { get => fieldName; set => fieldName = value; }

			/// <summary>
			///     Error description.
			/// </summary>
			public string Message { get => message; set => message = value; }
		}
	}
}
