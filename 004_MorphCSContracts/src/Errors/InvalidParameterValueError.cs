/*
 * Reports an invalid parameter value, using the parameter name formatted by ContractsUtil and
 * optionally a property name and extra text.
 */
using Morph.CSContracts.Locations;
using Morph.CSContracts.Properties;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Errors;

public class InvalidParameterValueError : Error
{
    public string ParameterName { get; set; } = string.Empty;
    public string PropertyName { get; set; } = string.Empty;
    public string AdditionalInformation { get; set; } = string.Empty;

    public InvalidParameterValueError(
        string parameterName,
        string propertyName,
        string? additionalInformation = null)
    {
        ParameterName = parameterName;
        PropertyName = propertyName;
        AdditionalInformation = additionalInformation;
    }

    public override string Message
    {
        get
        {
            // An empty PropertyName selects the template with only the parameter; otherwise the
            // second template also names the property.
            string result =
                string.IsNullOrEmpty(PropertyName)
                    ? string.Format(
                          Localize(nameof(Resources.InvalidParameterValue)),
                          ContractsUtil.ParameterName(ParameterName))

                    : string.Format(
                          Localize(nameof(Resources.InvalidParameterValue2)),
                          ContractsUtil.ParameterName(ParameterName),
                          PropertyName);

            if (!string.IsNullOrEmpty(AdditionalInformation))
            {
                result += " " + AdditionalInformation;
            }

            // The message always ends with exactly the one period added here when none was
            // present.
            return StringUtil.AppendIfNotEndsWith(result, ".");
        }
    }
}
