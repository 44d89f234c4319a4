/*
 * Reports an invalid property value, with an optional property name and extra text, and ends the
 * message with a period.
 */
using Morph.CSContracts.Locations;
using Morph.CSContracts.Properties;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Errors;

public class InvalidPropertyValueError : Error
{
    #region Fields

    private string propertyName = string.Empty;
    private string additionalInformation = string.Empty;

    #endregion Fields

    #region Constructor

    public InvalidPropertyValueError(string propertyName, string? additionalInformation = null)
    {
        PropertyName = propertyName;
        AdditionalInformation = additionalInformation;
    }

    #endregion Constructor

    #region Properties

    public string PropertyName
    {
        get => propertyName;
        set => propertyName = value;
    }

    public string AdditionalInformation
    {
        get => additionalInformation;
        set => additionalInformation = value;
    }

    public override string Message
    {
        get
        {
            // Without a property name, the fixed resource text is used without formatting;
            // otherwise the name is placed into the template.
            string result = string.IsNullOrEmpty(PropertyName)
                ? Localize(nameof(Resources.InvalidPropertyValueOnly))
                : string.Format(Localize(nameof(Resources.InvalidPropertyValue)), PropertyName);

            if (!string.IsNullOrEmpty(AdditionalInformation))
            {
                result += " " + AdditionalInformation;
            }

            // The same rule as the other value errors: extra text after one space, then a period
            // if one is missing.
            return StringUtil.AppendIfNotEndsWith(result, ".");
        }
    }

    #endregion Properties
}
