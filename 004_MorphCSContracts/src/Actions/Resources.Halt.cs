namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// XML names, property labels and texts of HaltAction and HaltOnTypeMismatchAction. HaltWarnMode,
    /// ExecutionCondition, ErrorMessageType, ErrorExpression, ErrorColumnName, IsDataTypeDesired, DataType,
    /// AllowEmptyValues and CheckAllColumns are XML names (Save writes and ReadOverride reads each under the
    /// same constant).
    /// </summary>
    public static partial class Resources
    {
        // HaltAction: XML names.
        public const string HaltWarnMode = "HaltWarnMode";
        public const string ExecutionCondition = "ExecutionCondition";
        public const string ErrorMessageType = "ErrorMessageType";
        public const string ErrorExpression = "ErrorExpression";
        public const string ErrorColumnName = "ErrorColumnName";

        // HaltAction: property label, description and documentation texts.
        public const string ErrorColumn = "Error message column";
        public const string Halt = "Halt when ";
        public const string Warn = "Warn when ";
        public const string WhenTableEmpty = "the table is empty";
        public const string WhenTableNotEmpty = "the table is not empty";
        public const string WhenAllRows = " is true for all rows";
        public const string WhenAnyRow = " is true for any row";
        public const string WarnSuffix = " (warning)";
        public const string DocumentHaltIsTrue = "Halt the project execution";
        public const string DocumentHaltTableIsEmpty = " The execution is halted if the table is empty.";
        public const string DocumentHaltTableIsNotEmpty = " The execution is not halted if the table is empty.";
        public const string DocumentWarnIsTrue = "Show a warning";
        public const string DocumentWarnTableIsEmpty = " The warning is shown if the table is empty.";
        public const string DocumentWarnTableIsNotEmpty = " The warning is not shown if the table is empty.";
        public const string DocumentErrorMessageErrorMessageIs = "The error message is";
        public const string DocumentErrorMessageWarnMessageIs = "The warning message is";
        public const string DocumentHaltcalculatedAsExpressionColan = " calculated by the expression: ";

        // HaltOnTypeMismatchAction: XML names.
        public const string IsDataTypeDesired = "IsDataTypeDesired";
        public const string DataType = "DataType";
        public const string AllowEmptyValues = "AllowEmptyValues";
        public const string CheckAllColumns = "CheckAllColumns";

        // HaltOnTypeMismatchAction: message, description and documentation texts.
        public const string ErrorNoColumns = "No columns are specified.";
        public const string DocumentHalt = "Halt if values are ";
        public const string Not = "not ";
        public const string DescriptionDataType = " in ";
        public const string AllColumns = "all columns";
        public const string And = " and ";
        public const string Other = " other columns";
        public const string DocumentAllColumns = "all columns.";
        public const string DocumentColumnListed = "the columns listed below.";
        public const string DocumentAllowEmptyValues = " Empty values ";
        public const string DocumentNull = "are allowed.";
        public const string DocumentNotNull = "are not allowed.";
    }
}
