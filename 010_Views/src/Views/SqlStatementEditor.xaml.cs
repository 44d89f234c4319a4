/*
 * Edits the Statement text of a SqlCommandCustom through StatementBox. LoadFromCommand copies the
 * statement into the box, CheckForChanges reports a difference between box and command, and
 * OK_Click_2 writes the box back. The refresh button lets a parameterized-text dialog replace the
 * box text without touching the command.
 */
using Morph.CSContracts.Commands;
using System.Windows;

namespace Views
{
    /// <summary>
    /// Interaction logic for SqlStatementEditor.xaml
    /// </summary>
    internal sealed partial class SqlStatementEditor :
        CommandEditorBase4
    {
        public SqlStatementEditor()
        {
            InitializeComponent();
        }

        public SqlCommandCustom GetCommand()
        {
            // The cast throws InvalidCastException if the edited block is not a SqlCommandCustom;
            // each member calls this again rather than caching the result.
            return (SqlCommandCustom)EditedCommandBlock_Base();
        }

        public override void LoadFromCommand()
        {
            SQLCommandText_Initialize(GetCommand().Statement);
        }

        public override void CheckForChanges(PropertyChangeList warning)
        {
            // string != compares ordinally, so any edit, including whitespace, counts as a change.
            // The entry records the command, a message, the stored statement and the edited text.
            if (SQLCommandText_Text() != GetCommand().Statement)
            {
                warning.Add(GetCommand(), "This action will be changed if you leave the dialog.", GetCommand().Statement, SQLCommandText_Text());
            }
        }

        public override void OK_Click_2()
        {
            GetCommand().Statement = SQLCommandText_Text();
        }

        #region

        private string SQLCommandText_Text()
        {
            return StatementBox.Text;
        }

        private void SQLCommandText_Initialize(string e)
        {
            StatementBox.Text = e;
        }

        #endregion

        #region Control Events

        private void RefreshFromDatabase_Click(object sender, RoutedEventArgs e)
        {
            string newText = ParameterizedTextDialog.EditText(SQLCommandText_Text(), CommandBlock_WorkspaceActionViewModel().GetProject());

            // A null dialog result leaves the box untouched; any other result replaces the box
            // text, and the command changes only when OK_Click_2 runs.
            if (newText != null)
            {
                SQLCommandText_Initialize(newText);
            }
        }

        #endregion
    }
}
