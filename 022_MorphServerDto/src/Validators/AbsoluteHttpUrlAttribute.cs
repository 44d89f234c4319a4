using System.ComponentModel.DataAnnotations;
using System;

namespace Morph.Server.Dto.Validators
{
	/// <summary>
	/// Accepts null, but any other non-string value is rejected.
	/// </summary>
	public class AbsoluteHttpUrlAttribute : DataTypeAttribute {

		public AbsoluteHttpUrlAttribute() : base(DataType.Url)
		{

		}

		public override bool IsValid(object value)
		{
			if (value == null)
				return true;

			// Cast to a string
			if (value is string str) {

				// Check the scheme
				if (str.StartsWith("http://", StringComparison.OrdinalIgnoreCase) ||
					str.StartsWith("https://", StringComparison.OrdinalIgnoreCase)) {

					// Check whether the URL is absolute.
					return Uri.TryCreate(str, UriKind.Absolute, out _);

				}
			}

			return false;
		}
	}
}
