/*
 * Models a command that deletes all records from one table. The table name and the action to take
 * when the table is missing come from SqlCommandDropTruncateBase. This class adds cloning, a
 * one-line description and a documentation paragraph. Both the description and the documentation
 * name the table directly when its name is Text-typed, and otherwise name the parameter that holds
 * it.
 */
using System;
using System.Linq;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Commands
{
    [ActionCapability(ActionCapability.TruncateDatabaseTable)]
	[HelpTopic("sqlcommand-truncate")]
	public class SqlCommandTruncate : SqlCommandDropTruncateBase
    {
        #region Constructor

        public SqlCommandTruncate(SqlCommandAction action)
            : base(action)
        {
        }

        #endregion

        #region Methods

        public override SqlCommandBase Clone(SqlCommandAction action)
        {
            // Both inherited settings must be copied here; any setting added to the base class
            // would be lost in clones unless it is added too.
            return new SqlCommandTruncate(action)
            {
                TableName = TableName.Clone(),
                NoTableAction = this.NoTableAction
            };
        }

        public override string GetDescription(DataConnectorDefinition dataConnectorDefinition)
        {
            // Any type other than Text, including List, is described as a parameter.
            return TableName.Type == TypifiedTextType.Text
                ? "Delete all records from table " + ContractsUtil.TableName(TableName.Value)
                : "Delete all records from table in parameter " + ContractsUtil.ParameterName(TableName.Value);
        }

        public override void GenerateDocumentation(Step step, Appendices appendices)
        {
            Paragraph p = new Paragraph();
            step.Items.Add(p);

			// The Text branch uses AddTableName for the table; other types get plain text naming
			// the parameter.
			if (TableName.Type == TypifiedTextType.Text)
			{
				p.AddText("The table ");
				p.AddTableName(TableName.Value);
                p.AddText(" is truncated (all records are deleted).");
			}
			else
			{
				p.AddText("The table with name contained in parameter " + ContractsUtil.ParameterName(TableName.Value) + " is truncated (all records are deleted).");
			}

            // Only Fail reads "halt"; every other NoTableAction value reads "continue".
            p.AddText(" If the table does not exist, the module will " + (this.NoTableAction == SqlDropTruncateNoTableAction.Fail ? "halt." : "continue."));
        }

        #endregion
    }
}
