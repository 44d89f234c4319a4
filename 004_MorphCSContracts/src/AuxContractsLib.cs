namespace Morph.CSContracts
{
    /// <summary>
    /// Texts of the messages and descriptions the typified settings build; several are joined with a name, as in
    /// Parameter + ": " + name + " " + IsntDefinedForModuleText.
    /// </summary>
    public static class AuxContractsLib
    {
        public const string Space = " ";
        public const string Column = "Column";
        public const string Parameter = "Parameter";

        /// <summary>
        /// Appended to an item name to allow for its plural, as in "row(s)".
        /// </summary>
        public const string FormParenth = "(s)";

        /// <summary>
        /// Number format for a count written in a description.
        /// </summary>
        public const string SecondOrThirdPluralLowerCaseN = "0";

        public const string IsntDefinedForModuleText = "isn't defined for the module";
        public const string IsntDefinedAsNumberParameterInModuleText = "isn't defined as a number parameter in the module";
        public const string IsTooLargeForWholeNumberText = "holds a value too large for a whole number";
        public const string IsntNumberColumnInDatasetText = "isn't a number column in the dataset";

        public const string ParameterIsntDefinedForModuleErrorText = "The following parameter isn't defined for the module: ";
        public const string ParameterNameNullReferenceErrorText = "The parameter name is not set.";
        public const string ColumnNameNullReferenceErrorText = "The column name is not set.";

        public const string ParameterVariablePrefix = "parameter for ";
        public const string FirstValueOfColumnPrefix = "column for the first value of ";
        public const string FirstValueFromTheColumnTextLowerCaseN = "a number specified by the first value in ";

        public const string NumberMostBeWholeErrorMessage = "The value must be a whole number.";
        public const string MustBeGreaterThanOrEqualErrorMessage = "The value must be greater than or equal to ";
        public const string MustBeLessThanOrEqualErrorMessage = "The value must be less than or equal to ";
    }
}
