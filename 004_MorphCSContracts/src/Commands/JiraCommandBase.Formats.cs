namespace Morph.CSContracts.Commands
{
    public abstract partial class JiraCommandBase
    {
        /// <summary>
        /// What the descriptions put around a value given as plain text (nothing), as
        /// TypifiedNamedValue.ToString takes it by default; the same as IssueCommandBase's.
        /// </summary>
        protected const string irregularFieldValueFormat = "";

        /// <summary>
        /// What the descriptions put before the column of a value taken from the first row, as
        /// TypifiedNamedValue.ToString takes it by default; the same as IssueCommandBase's.
        /// </summary>
        protected const string nullFieldValueFormat = TypifiedNumber.FirstValueSpecifiedByText;
    }
}
