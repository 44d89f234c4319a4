/*
 * Error for a required parameter value, or a property of it, that was not given. Message is
 * composed on each read from the three settable properties.
 */
using Morph.CSContracts.Locations;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Errors
{
	public class MissingParameterError : Error
	{
		public string ParameterName
		{
			get;
			set;
		} = string.Empty;
		public string PropertyName
		{
			get;
			set;
		} = string.Empty;
		public string AdditionalInformation
		{
			get;
			set;
		} = string.Empty;
		public MissingParameterError(string parameterName, string propertyName, string additionalInformation = null)
		{
			ParameterName = parameterName;
			PropertyName = propertyName;
			AdditionalInformation = additionalInformation;
		}

		public override string Message
		{
			get
			{
				string str;
				// When PropertyName is set, the text names parameter.property. Otherwise only the
				// parameter is named.
				if(!string.IsNullOrEmpty(PropertyName))
				{
					str = string.Format(Localize(/*>alr*/"Required property {0}.{1} was not specified"/*lar<*/), ContractsUtil.ParameterName(ParameterName), PropertyName);
				}
				else
				{
					str = string.Format(Localize(/*>alr*/"Required value for {0} was not specified"/*lar<*/), ContractsUtil.ParameterName(ParameterName));
				}
				// Extra information, when present, is appended after a single space, as in "...
				// was not specified" + " " + info.
				if(!string.IsNullOrEmpty(AdditionalInformation))
				{
					str += /*>alr*/" " + /*lar<*/AdditionalInformation;
				}
				return str;
			}
		}
	}
}
