/*
 * Edits the statement text of a custom SQL command in a query editor control. LoadFromCommand
 * copies the statement into the editor, and SaveToCommand writes the editor text back.
 * CheckForChanges reports to the validator only when the text differs from the stored statement.
 * InitConnector gives the editor its data context.
 */
using Editors;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;
using Morph.Server.Sdk.Fragments;
using System.Windows;
using System.Windows.Controls;

namespace Editors
{
    internal sealed partial class CustomCommandEditor : CommandEditorBase5
    {
        public CustomCommandEditor()
        {
            InitializeComponent();
        }

        public SqlCommandCustom GetSqlCommand()
        {
            // The cast throws if the current command is not a SqlCommandCustom.
            return (SqlCommandCustom)this.GetCommand();
        }

        #region Fragment
        public override void LoadFromCommand()
        {
            this.__WriteCommand(this.GetSqlCommand().Statement);
        }
        public override void CheckForChanges(ButtonState validator)
        {
            // String inequality here is ordinal, so a change in whitespace alone also counts as a
            // change.
            if (this.__ReadCommand() != this.GetSqlCommand().Statement)
            {
                validator.AssertStringEquals(this.GetSqlCommand(), "Statement", this.GetSqlCommand().Statement, this.__ReadCommand()); 
            }
        }
        public override void SaveToCommand()
        {
            this.GetSqlCommand().Statement = this.__ReadCommand();
        }
        public override void InitConnector(DbDataConnectorBase connector)
        {
            this.___Query.SetContext(this.__GetDataContext());
        }
        #endregion

        #region Private API
        private string __ReadCommand()
        {
            return this.___Query.Text;
        }
        private void __WriteCommand(string s)
        {
            this.___Query.Text = s;
        }
        #endregion
    }
}
