/*
 * Error for a required property that has no value. Both values are plain settable fields, and
 * Message is rebuilt from them on every read.
 */
using Morph.CSContracts.Actions;
using Morph.CSContracts.Locations;

namespace Morph.CSContracts.Errors
{
	public class MissingPropertyValueError : Error
	{
		private string _propertyName = string.Empty;

		private string _additionalInformation = string.Empty;

		public MissingPropertyValueError(string propertyName, string additionalInformation = null)
		{
			PropertyName = propertyName;
			AdditionalInformation = additionalInformation;
		}

		public string PropertyName
		{
			get { return _propertyName; }
			set { _propertyName = value; }
		}

		public string AdditionalInformation
		{
			get { return _additionalInformation; }
			set { _additionalInformation = value; }
		}

		public override string Message
		{
			get
			{
				// A null or empty name is replaced by the localized "Unspecified property", so the
				// message never has a blank placeholder.
				string friendlyPropertyName = string.IsNullOrEmpty(PropertyName) ? Localize(/*>alr*/"Unspecified property"/*lar<*/) : PropertyName;
				string message = string.Format(Localize(/*>alr*/"Required property {0} is missing a value"/*lar<*/),
				friendlyPropertyName
				);

				// Optional extra text is joined with one space. Null or empty adds nothing.
				if(!string.IsNullOrEmpty(AdditionalInformation))
				{
					message = message + /*>alr*/" " + /*lar<*/AdditionalInformation;
				}
				return message;
			}
		}
	}
}
