namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// Texts of the desktop's Workflow ActionAccelerator (the actions its menus add). The keep/remove row
    /// conditions are the headers of the table view's "Keep rows" / "Remove rows" menu items, which it passes
    /// on; the row filter templates take the column as {0} and name the expression functions under the names
    /// the function table registers them by (FunctionTable.FunctionLibrary's FormatStringSource ids).
    /// </summary>
    public static partial class Resources
    {
        public static string DecimalSeparatorComma => ",";
        public static string GreaterThan => ">";
        public static string LessThan => "<";
        // The "trim rows at this value" condition: [column] = value.
        public static new string Equals => " = ";
        public static string ExpressionOpenParentheses => "(";
        public static string ExpressionCloseParentheses => ")";
        public static string True => "True";
        public static string False => "False";
        public static string Empty => "Nothing";

        // Property change descriptions (undo entries).
        public static string PropertyChangeDescriptionNames => "Names";
        public static string PropertyChangeDescriptionPositionRules => "Position rules";
        public static string PropertyChangeDescriptionColumns => "Column names";
        public static string PropertyChangeDescriptionValues => "Values";

        // Keep/remove conditions handled by their own actions.
        public static string ConditionDuplicate => "Duplicates";
        public static string ConditionError => "Errors";
        public static string ConditionText => "Text";
        public static string ConditionNumber => "Numbers";

        // Keep/remove conditions turned into an expression filter, with their templates.
        public static string ConditionMissing => "Empty";
        public static string ConditionFormatMissing => IsEmptyFunction + "({0})";
        public static string ConditionPresent => "Not empty";
        public static string ConditionFormatPresent => "not " + IsEmptyFunction + "({0})";
        public static string ConditionIsText => "Not text";
        public static string ConditionFormatText => "not " + FormatStringSource.GetString(-1288349626) + "({0})";
        public static string ConditionIsNumber => "Not numbers";
        public static string ConditionFormatNumber => "not " + FormatStringSource.GetString(-1288349272) + "({0})";
        public static string ConditionIsError => "Not errors";
        public static string ConditionFormatError => "not " + FormatStringSource.GetString(-1288349303) + "({0})";
        public static string ConditionCustom1 => "Dates";
        public static string ConditionFormatCustom1 => IsTextDateFunction + "({0})";
        public static string ConditionCustom2 => "Not dates";
        public static string ConditionFormatCustom2 => "not " + IsTextDateFunction + "({0})";
        public static string ConditionCustom3 => "Booleans";
        public static string ConditionFormatCustom3 => IsBooleanFunction + "({0})";
        public static string ConditionCustom4 => "Not booleans";
        public static string ConditionFormatCustom4 => "not " + IsBooleanFunction + "({0})";

        // "Unique" has no function of the expression language to test it: no header matches, so the
        // accelerator reports it as an unrecognised condition.
        public static string ConditionIsDuplicate => null;
        public static string ConditionFormatDuplicate => null;

        public static string KeepExpressionFilterOperator => "and ";
        public static string RemoveExpressionFilterOperator => "not (";
        public static string RemoveExpressionFilterJoinOperator => "and ";

        public static string Morph_ActionAccelerator_UnrecognisedCondition => "The row condition is not recognised.";
        public static string Morph_ActionAccelerator_NoFormatDetected => "No date format was detected. Please enter the format.";

        private static string IsEmptyFunction => FormatStringSource.GetString(-1288349206);
        private static string IsTextDateFunction => FormatStringSource.GetString(-1288350006);
        private static string IsBooleanFunction => FormatStringSource.GetString(-1288349597);
    }
}
