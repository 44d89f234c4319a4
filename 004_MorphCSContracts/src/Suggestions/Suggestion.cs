using System.Threading;
using Morph.CSContracts.Actions;
using Morph.FSContracts;

namespace Morph.CSContracts.Suggestions
{
    /// <summary>
    /// One check of a column's values that the desktop runs for its column suggestions (SuggestionRunner creates one
    /// of each kind per field, runs it and keeps those that found something): Run counts the rows whose cell has the
    /// issue; Message tells what was found, Description why it matters. GetFilterAction and GetFixAction give the
    /// action that filters or fixes those rows, or null where a kind offers none (the suggestion row then shows no
    /// button).
    /// </summary>
    public abstract class Suggestion : SuggestionBase
    {
        protected Suggestion(Field field)
        {
            Field = field;
        }

        public Field Field { get; }

        /// <summary>The number of rows with the issue, as counted by the last Run.</summary>
        public int IssueCount { get; private set; }

        public override bool FoundIssues => IssueCount > 0;

        public abstract string Message { get; }

        public abstract string Description { get; }

        public override void Run(CancellationToken cancellationToken)
        {
            IssueCount = CountIssues(cancellationToken);
        }

        /// <summary>
        /// The rows whose cell has the issue; a kind that judges the column as a whole overrides it.
        /// </summary>
        protected virtual int CountIssues(CancellationToken cancellationToken)
        {
            int count = 0;
            for (int row = 0; row < Field.Length; row++)
            {
                if ((row & 0xFFF) == 0)
                    cancellationToken.ThrowIfCancellationRequested();
                if (HasIssue(Field[row]))
                    count++;
            }
            return count;
        }

        protected virtual bool HasIssue(Cell cell) => false;

        public virtual ActionBase GetFilterAction(string columnName) => null;

        public virtual ActionBase GetFixAction(string columnName) => null;

        /// <summary>"1 value" or "3 values", for the messages.</summary>
        protected string Values => IssueCount == 1 ? "1 value" : IssueCount + " values";

        protected static string TextOf(Cell cell) => cell is Cell.Text text ? text.Item : null;
    }
}
