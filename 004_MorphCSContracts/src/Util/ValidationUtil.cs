/*
 * Validation helpers for column, parameter, module and table names, Windows paths, required
 * properties and separator and table-dependency rules. The Is... methods are pure predicates that
 * return bool. The Validate... methods run a check and, on failure, add an error to the caller's
 * ErrorCollection, usually also returning whether the value passed so callers can combine results.
 * Several name checks let a plain space through but reject other whitespace, such as tabs or line
 * breaks.
 */
namespace Morph.CSContracts.Util;

using System.IO;
using Morph.FSContracts;
using Actions;
using Errors;
using Parameters;

public static partial class ValidationUtil
{
    /// <summary>
    /// Upper limit on table name length, enforced by ValidateQlikViewTableName.
    /// </summary>
    private const int MaxQlikViewTableName = 32;

    public const string MsgInvalidColumnName = "Column name cannot contain square brackets.";

    public const string MsgInvalidParameterName = "Parameter name is not valid. " +
                                         "Curly braces and non-printable characters are not allowed. " +
                                         "Name length cannot exceed 100 characters.";

    /// <summary>
    /// The message is rebuilt on every read and lists the characters that
    /// Path.GetInvalidFileNameChars reports on the running platform.
    /// </summary>
    public static string MsgInvalidParameterNameForCommandLine
    {
        get
        {
            string chars = $"'{string.Join(", ", Path.GetInvalidFileNameChars().Where(ch => Char.IsWhiteSpace(ch) || ch != ' '))}";

            return "Parameter name is not valid for a command line. " +
                                         $"It must not contain non-printable characters, '\"', '|', '=' or characters invalid for a Windows command line: {chars}'";
        }
    }

    public const string MsgEqualDecimalThousandSeparators =
        "Both decimal and thousand separators can't be set to the same value ({0}).";

    /// <summary>
    /// Null or empty counts as valid. Otherwise a name fails if it contains '[', ']' or any
    /// whitespace other than ' ': "Sales Q1" passes, but a tab between the two words fails.
    /// </summary>
    public static bool IsValidColumnName(string columnName)
    {
        return String.IsNullOrEmpty(columnName)
               || ((columnName.Contains("[") || columnName.Contains("]")) == false
                   && columnName.Any(ch => Char.IsWhiteSpace(ch) && ch != ' ') == false);
    }

    /// <summary>
    /// Unlike column names, null, empty and whitespace-only names fail here. So do names longer
    /// than 100 characters, names with either curly brace, and names with whitespace other than '
    /// '.
    /// </summary>
    public static bool IsValidParameterName(string parameterName)
    {
        return parameterName is not null
               && String.IsNullOrWhiteSpace(parameterName) == false
               && parameterName.Length <= 100
               && parameterName.Contains("{") == false
               && parameterName.Contains("}") == false
               && parameterName.Any(ch => Char.IsWhiteSpace(ch) && ch != ' ') == false;
    }

    /// <summary>
    /// Null fails. Otherwise the name must contain none of the platform's invalid file-name
    /// characters, no '"' and no '='.
    /// </summary>
    public static bool IsParameterNameValidForCommandLine(string parameterName)
    {
        if (parameterName == null)
        {
            return false;
        }

        char[] invalidChars = Path.GetInvalidFileNameChars();

        return parameterName.IndexOfAny(invalidChars) == -1
               && (parameterName.Contains('\"') == false
                   && parameterName.Contains('=') == false);
    }

    public static bool IsValidWindowsPath(string path)
    {
        // Null throws here instead of returning false, unlike the name predicates above.
        if (path == null)
        {
            throw new ArgumentNullException(nameof(path));
        }

        // https://msdn.microsoft.com/en-GB/library/system.io.path.getinvalidpathchars%28v=vs.110%29.aspx
        return path.IndexOfAny(System.IO.Path.GetInvalidPathChars()) == -1;
    }

    /// <summary>
    /// Same null rule as IsValidWindowsPath, but checked against the invalid file-name characters,
    /// which also include directory separators.
    /// </summary>
    public static bool IsValidWindowsFilename(string filename)
    {
        if (filename == null)
        {
            throw new ArgumentNullException(nameof(filename));
        }

        // https://msdn.microsoft.com/en-us/library/windows/desktop/aa365247(v=vs.85).aspx
        return filename.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) == -1;
    }

    /// <summary>
    /// Null is accepted, but empty or whitespace-only names are not. Names are limited to 30
    /// characters, with no whitespace other than ' '.
    /// </summary>
    public static bool IsValidModuleName(string moduleName)
    {
        return moduleName is null
               || (String.IsNullOrWhiteSpace(moduleName) == false
                   && moduleName.Length <= 30
                   && moduleName.Any(ch => Char.IsWhiteSpace(ch) && ch != ' ') == false);
    }

    #region validate... methods

    public static bool ValidateColumnName(ErrorCollection res, string columnName, string columnDisplayName)
    {
        if (!IsValidColumnName(columnName))
        {
            // The error carries the display name, not the raw column name.
            res.AddError(new InvalidColumnNameError(columnDisplayName));
            return false;
        }

        return true;
    }

    public static bool ValidateRequiredStringProperty(ErrorCollection res,
                                                      string value,
                                                      string propertyName,
                                                      bool allowWhiteSpace = false,
                                                      bool required = true)
    {
        // When required is false, every value passes. allowWhiteSpace decides whether "   " counts
        // as present: false rejects it and true accepts it. Null and "" always fail when required.
        bool isValid = !required || (allowWhiteSpace ? !String.IsNullOrEmpty(value) : !String.IsNullOrWhiteSpace(value));
        if (!isValid)
        {
            res.AddError(new MissingPropertyValueError(propertyName));
        }

        return isValid;
    }

    public static bool ValidateRequiredDateTimeProperty(ErrorCollection res,
                                                        DateTime? value,
                                                        string propertyName)
    {
        bool isValid = value.HasValue;
        if (!isValid)
        {
            res.AddError(new MissingPropertyValueError(propertyName));
        }

        return isValid;
    }

    public static bool ValidateColumnExistence(ErrorCollection res,
                                               IDataset dataset,
                                               string columnName,
                                               string tableName = null)
    {
        // A null or empty column name is treated as nothing to check, so it passes.
        if (String.IsNullOrEmpty(columnName) == false && !ContractsUtil.ColumnExists(columnName, dataset))
        {
            res.AddError(new MissingColumnError(columnName, tableName));
            return false;
        }

        return true;
    }

    public static bool ValidateColumnsExistence(ErrorCollection res,
                                                Dataset dataset,
                                                IEnumerable<string> columnNames,
                                                string tableName = null)
    {
        bool isValid = true;
        // The loop stops at the first missing column, so at most one MissingColumnError is added.
        // An empty sequence returns true.
        foreach (var columnName in columnNames)
        {
            if (!ValidateColumnExistence(res, dataset, columnName, tableName))
            {
                isValid = false;
                break;
            }
        }

        return isValid;
    }

    public static bool ValidateDuplicateNames(ErrorCollection res, IEnumerable<string> names,
                                              string namesDescription = "names", bool ignoreCase = false)
    {
        var duplicates = StringUtil.GetDuplicateStrings(names, ignoreCase);
        if (duplicates.Any())
        {
            // One duplicate produces "name duplicated" and several produce "names duplicated". The
            // text is added as a plain message through Add, not as an error object.
            var error = String.Format("{0} cannot include identical names: name{1} duplicated: {2}.",
                                      namesDescription,
                                      duplicates.Count == 1 ? "" : "s",
                                      StringUtil.FormatStrings(duplicates, ", "));
            res.Add(error);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Returns the message of the first rule that fails, or an empty string when the name is valid.
    /// Because the checks run in order, a 40-character name with a bracket reports only the length.
    /// </summary>
    public static string ValidateQlikViewTableName(string tableName)
    {
        if (String.IsNullOrEmpty(tableName))
        {
            return "Table names must be specified.";
        }

        if (tableName.Length > MaxQlikViewTableName)
        {
            return $"Table names cannot be longer than {MaxQlikViewTableName} characters.";
        }

        if (tableName.Contains("[") || tableName.Contains("]"))
        {
            return "Table names cannot contain square brackets.";
        }

        return string.Empty;
    }

    public static void ValidateQlikViewTableName(ErrorCollection res, string tableName)
    {
        var error = ValidateQlikViewTableName(tableName);
        // An empty message means the name is valid, so only failures become an Error.
        if (!String.IsNullOrEmpty(error))
        {
            res.AddError(new Error(error));
        }
    }

    public static bool ValidateRequiredParameterProperty(ErrorCollection res,
                                                         string value,
                                                         string propertyName,
                                                         ParameterCollection parameters)
    {
        // A blank value is reported with InvalidValueKey in front of the property name. parameters
        // is only used once a value exists.
        if (String.IsNullOrWhiteSpace(value))
        {
            res.AddError(new MissingPropertyValueError(InvalidValueKey + propertyName));
            return false;
        }

        // A non-blank value must name an existing parameter. Otherwise MissingParameterError
        // records both the value and the property.
        if (parameters.FindByName(value) == null)
        {
            res.AddError(new MissingParameterError(value, propertyName));
            return false;
        }

        return true;
    }

    public static void ValidateDecimalAndThousandSeparators(ErrorCollection res,
                                                            DecimalSeparator decimalSeparator,
                                                            ThousandSeparator thousandSeparator)
    {
        if (ContractsUtil.AreDecimalAndThousandSeparatorsEqual(decimalSeparator, thousandSeparator))
        {
            // The enum description of the decimal separator fills {0} in
            // MsgEqualDecimalThousandSeparators.
            res.Add(String.Format(MsgEqualDecimalThousandSeparators, EnumUtil.GetEnumDescription(decimalSeparator)));
        }
    }

    public static void ValidateCyclicalDependency(ErrorCollection res, ActionBase action, Table table)
    {
        // Delegates with the action's table as tbl and the given table as tblCheck.
        ValidateCyclicalDependency(res, action.Table, table);
    }

    public static void ValidateCyclicalDependency(ErrorCollection res, Table tbl, Table tblCheck)
    {
        if (MorphUtil.IsTableCyclicallyDependent(tbl, tblCheck))
        {
            // The error is named after tblCheck, the table tested against tbl.
            res.AddError(new CyclicalDependencyError(tblCheck.Name));
        }
    }
    #endregion
}
