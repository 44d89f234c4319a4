/*
 * Models a SQL command that reads the field names of one database table. The table name is held as
 * a TypifiedText that starts out as List type. Each method works on that one value: parameter
 * collection, validation, the one-line description, XML read/save, cloning and the generated
 * documentation step. The documentation promises a quoted, tab-delimited text file whose first
 * line holds the field names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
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
	[ActionCapability(ActionCapability.ListDatabaseFields)]
	[HelpTopic("sqlcommand-listfields")]
	public class SqlCommandListFields : SqlCommandBase
    {
        #region Private Members

        /// <summary>
        /// A new command starts with a List-typed name; Read, the setter or Clone replace or fill
        /// it.
        /// </summary>
        private TypifiedText tableName = new TypifiedText(TypifiedTextType.List);

        #endregion

        #region Constructor

        public SqlCommandListFields(SqlCommandAction action)
            : base(action)
        {
        }
        #endregion

        #region Public Properties

        public TypifiedText TableName
        {
            get { return tableName; }
            set { tableName = value; }
        }
        #endregion

        #region Methods

        public override void CollectParameterNames(List<string> refParameterNames)
        {
            this.TableName.CollectParameterNames(refParameterNames);
        }

        public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
        {
            // Validation is handed entirely to the table name, and errors are reported under the
            // Resource.TableName label.
            this.TableName.ValidateProperties(res, Resource.TableName, true, parameters);
        }

        public override string GetDescription(DataConnectorDefinition dataConnectorDefinition)
        {
            // Only a Text-typed name is shown as a table name; Parameter and List types are both
            // shown through ParameterName.
            return "Select and save the field names from table "
                + (this.TableName.Type == TypifiedTextType.Text
                   ? ContractsUtil.TableName(this.TableName.Value)
                   : ContractsUtil.ParameterName(this.TableName.Value));
        }

        public override void Read(XElement data)
        {
            // Read expects the child element under the same Resource.TableName name that Save
            // writes, so the two must stay in step.
            TableName.Read(data.Element(Resource.TableName));
        }

        public override XElement Save(string name)
        {
            var element = new XElement(name);
            element.Add(TableName.Save(Resource.TableName));
            return element;
        }

        public override SqlCommandBase Clone(SqlCommandAction action)
        {
            // The clone gets its own TypifiedText from TableName.Clone instead of sharing this
            // command's instance.
            return new SqlCommandListFields(action)
                {
                    TableName = TableName.Clone()
                };
        }

        public override void GenerateDocumentation(Step step, Appendices appendices)
        {
            var p = new Paragraph("data is selected from the database table ");
            step.Items.Add(p);

            // A List-typed name matches neither branch, so nothing is inserted between the two
            // text fragments.
            if (TableName.Type == TypifiedTextType.Text)
            {
                p.AddTableName(TableName.Value);
            }
            else if (TableName.Type == TypifiedTextType.Parameter)
            {
                p.AddText(ContractsUtil.ParameterName(TableName.Value));
            }

            p.AddText(" and saved to a text file.");

            // These bullets describe the output file format, so they must match what the runtime
            // writes.
            var list = new List(ListType.Unordered, new[] {
                "all fields are surronded with quotes.",
                "data is tab delimited.",
                "first line contains field names."
            });

            step.Items.Add(list);
        }
        #endregion
    }
}
