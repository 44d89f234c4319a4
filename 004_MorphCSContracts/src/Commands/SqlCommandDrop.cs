/*
 * Describes a SQL command that deletes a table; the table name, the missing-table setting, and
 * their persistence and validation come from SqlCommandDropTruncateBase.
 */
namespace Morph.CSContracts.Commands
{
    using Morph.CSContracts.Actions;
    using Morph.CSContracts.Attributes;
    using Morph.CSContracts.Capabilities;
    using Morph.CSContracts.DataConnectors;
    using Morph.CSContracts.Documentation;
    using Morph.CSContracts.Util;

    [HelpTopic("sqlcommand-drop")]
    [ActionCapability(ActionCapability.DropDatabaseTable)]
    public class SqlCommandDrop : SqlCommandDropTruncateBase
    {
        public SqlCommandDrop(SqlCommandAction action)
            : base(action)
        {
        }

        /// <summary>
        /// TableName and NoTableAction are the whole state, so copying these two gives a full clone
        /// attached to the given action.
        /// </summary>
        public override SqlCommandBase Clone(SqlCommandAction action)
        {
            return new SqlCommandDrop(action)
            {
                TableName = this.TableName.Clone(),
                NoTableAction = this.NoTableAction
            };
        }

        public override string GetDescription(DataConnectorDefinition dataConnectorDefinition)
        {
            // As in table creation, a non-Text TableName is worded as a parameter reference.
            return this.TableName.Type == TypifiedTextType.Text
                ? $"Delete table {this.TableName.Value.TableName()}"
                : $"Delete table in parameter {this.TableName.Value.ParameterName()}";
        }

        public override void GenerateDocumentation(Step step, Appendices appendices)
        {
            // The table-name sentence and the missing-table sentence are both appended to this one
            // paragraph.
            var paragraph = new Paragraph();
            step.Items.Add(paragraph);
            var tableName = this.TableName;

            if (tableName.Type == TypifiedTextType.Text)
            {
                paragraph.AddText("The table to delete is ");
                paragraph.AddTableName(tableName.Value);
                paragraph.AddText(".");
            }
            else
            {
                paragraph.AddText("The table to delete is in parameter " + tableName.Value.ParameterName() + ".");
            }

            // Any NoTableAction other than Fail is documented as ignore.
            paragraph.AddText("If that table doesn't exist, then the command will " + ((this.NoTableAction == SqlDropTruncateNoTableAction.Fail) ? "fail" : "ignore") + ".");
        }
    }
}
