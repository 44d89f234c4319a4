/*
 * Reports an invalid value in the first column. The message template depends on whether a property
 * name is given, and any additional information follows after a space.
 */
using Morph.CSContracts.Locations;
using Morph.CSContracts.Properties;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Errors;

public class InvalidFirstColumnValueError : Error
{
    #region Fields

    private string columnName = string.Empty;
    private string propertyName = string.Empty;
    private string additionalInformation = string.Empty;

    #endregion Fields

    #region Constructor

    public InvalidFirstColumnValueError(
        string columnName,
        string propertyName,
        string? additionalInformation = null)
    {
        ColumnName = columnName;
        PropertyName = propertyName;
        AdditionalInformation = additionalInformation;
    }

    #endregion Constructor

    #region Properties

    public string ColumnName
    {
        get => columnName;
        set => columnName = value;
    }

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
            // An empty PropertyName selects the template that names only the column; otherwise the
            // template also names the property.
            string result =
                string.IsNullOrEmpty(PropertyName)
                    ? string.Format(
                          Localize(nameof(Resources.InvalidFirstColumnValueOnly)),
                          ContractsUtil.ColumnName(ColumnName))

                    : string.Format(
                          Localize(nameof(Resources.InvalidFirstColumnValue)),
                          ContractsUtil.ColumnName(ColumnName),
                          PropertyName);

            // Extra information is appended after one space and only when it is not empty.
            if (!string.IsNullOrEmpty(AdditionalInformation))
            {
                result += " " + AdditionalInformation;
            }

            // A period is added only when the text does not already end with one. For example,
            // "Bad value" with extra information "see row" becomes "Bad value see row.", while
            // "Bad value." is left as it is.
            return StringUtil.AppendIfNotEndsWith(result, ".");
        }
    }

    #endregion Properties
}
