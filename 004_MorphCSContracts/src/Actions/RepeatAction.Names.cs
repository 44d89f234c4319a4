namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// The XML attribute names RepeatAction saves its settings under (each the name of the setting).
    /// </summary>
    public partial class RepeatAction
    {
        private const string _useDefaultResultTableAttributeName = "useDefaultResultTable";
        private const string _resultTableNameAttributeName = "resultTableName";
        private const string _condType = "condType";
        private const string _resultMode = "resultMode";
        private const string _whileResultMode = "whileResultMode";
        private const string _useDelayAttributeName = "useDelay";
        private const string _useFailAfterIterationsAttributeName = "useFailAfterIterations";
    }

    /// <summary>
    /// XML element names of the calling actions, and the line break of their descriptions.
    /// </summary>
    public static class XlfConst
    {
        public const string CallableDefinitionElement = "CallableDefinition";
        public const string CallParametersElement = "CallParameters";
        public const string DelayElement = "Delay";
        public const string FailAfterIterationsElement = "FailAfterIterations";
        public const string NL = "\n";
        // ReplaceAction's value set; the transformation version saves the same set as "Values".
        public const string ReplaceSetElement = "Values";
    }

    /// <summary>
    /// Validation property names, description and documentation texts of the repeat action (and of the
    /// other actions of the namespace that read them).
    /// </summary>
    public static class ErrorMessages
    {
        public const string DefCallInput = "Module/project to call";
        public const string ResCallOutput = "Result table name";
        public const string DelayDefaultProperty = "Delay";
        public const string FailAfterIterationsDefaultProperty = "Fail after iterations";
        public const string FailAfterIterationsShouldBePositive = "The number of iterations after which to fail must be positive.";

        public const string DescriptionStepPropertyCall = "Repeatedly call";
        public const string ReturnAccRes = "the accumulated result";
        public const string ReturnToTargetTable = "the result to table";
        public const string DescriptionStepEndPropertyWithWaitingCondition = "Repeat until the called unit returns an empty table, then return ";
        public const string DescriptionStepWhile = "Repeat while the called unit returns a non-empty table, then return ";
        public const string DescriptionStepProgress = ".";

        public const string DocInputParameter = "Repeatedly call ";
        public const string DocResultTable = " until its result table is empty.";
        public const string DocWhileCallResult = " while its result table is not empty.";
        public const string DocResultTableIsAppended = " until its result table is empty. The result tables are appended.";
        public const string DocWhileResultTableIsAppended = " while its result table is not empty. The result tables are appended.";
        public const string DocResultWill = " The result will be returned.";
        public const string DocRepeatCondition = " Result: ";
        public const string DocEndSentence = ".";
        public const string DocDelayUsed = "Wait between calls for the number of seconds in the first value of column ";
        public const string DocDelay = "Wait between calls for ";
        public const string DocMinutes = " second(s).";
        public const string DocFailAfter = "Fail after the number of iterations in the first value of column ";
        public const string DocFailAfterStatic = "Fail after iterations: ";
        public const string DocCallProgramUnit = "Call ";
        public const string DocFollowingParameters = " with the following parameters:";
        public const string DocParameterName = "Parameter of ";
        public const string DocLocation = "Location: ";
        public const string DocThisProject = "this project";
        public const string DocValue = "Value";
        public const string DocCallParameterValue = "";

        // The other actions of the namespace that read this class. Where the transformation version of
        // the same action has the text, it is used; the rest is the member name in words.
        public const string RepeatCountsColumnName = "Repeat counts column name";
        public const string DocRepeatRows = "Repeat each row the number of times given in column ";
        public const string NameToBeReplaced = "Column name";
        public const string DocReplace = "Replace ";
        public const string Value = "value";
        public const string OfInTheColumn = " in the column ";
        public const string IgnoreRow = "Ignore the row";
        public const string UseEmptyValue = "Use an empty value";
        public const string DocOldValue = "Find";
        public const string DocNewValue = "New value";
        public const string NoAnyColumns = "Columns are not defined. Check option 'Sanitize all columns'";
        public const string NoDbColumns = "No database columns are defined";
    }
}
