/*
 * Describes a SQL command that creates a database table, holding the table name, what to do if the
 * table exists, and a column list in one of two forms. DataTypesMode picks the form: Simple uses
 * SimpleColumns, any other value uses AdvancedColumns, and name collection, validation, reading,
 * saving and documentation consult only the chosen collection. The dialect, connector display name
 * and driver name are stored alongside so GenerateDocumentation can turn column definitions into
 * database type text.
 */
namespace Morph.CSContracts.Commands
{
    using Morph.CSContracts.Actions;
    using Morph.CSContracts.AdvancedDataTypes;
    using Morph.CSContracts.Attributes;
    using Morph.CSContracts.Capabilities;
    using Morph.CSContracts.DataConnectors;
    using Morph.CSContracts.Database.SqlDialects;
    using Morph.CSContracts.Documentation;
    using Morph.CSContracts.Errors;
    using Morph.CSContracts.Util;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;

    [HelpTopic("sqlcommand-create")]
    [ActionCapability(ActionCapability.CreateDatabaseTable)]
    public class SqlCommandCreate : SqlCommandBase
    {
        public SqlCommandCreate(SqlCommandAction action)
            : base(action)
        {
        }

        /// <summary>
        /// TableName can be literal text or, by its Type, refer to a parameter; descriptions and
        /// documentation word themselves differently for the two.
        /// </summary>
        public TypifiedText TableName { get; set; } = new(TypifiedTextType.Text);
        public SqlCreateTableExistsAction TableExistsAction { get; set; }
        public CreateTableDataTypesMode DataTypesMode { get; set; }
        public ExportColumnCollection SimpleColumns { get; set; } = new();
        public AdvancedColumnCollection AdvancedColumns { get; set; } = new();

        public string SqlDialectName { get; set; } = string.Empty;
        public string DataConnectorDisplayName { get; set; } = string.Empty;
        public string DriverName { get; set; } = string.Empty;

        public override void CollectColumnNames(List<string> refColumnNames)
        {
            // Only the column names of the collection selected by DataTypesMode are reported.
            if (this.DataTypesMode == CreateTableDataTypesMode.Simple)
            {
                refColumnNames.AddRange(this.SimpleColumns.Select(x => x.Name));
            }
            else
            {
                refColumnNames.AddRange(this.AdvancedColumns.Select(x => x.Name));
            }
        }

        /// <summary>
        /// Only TableName is scanned for parameter names; column definitions are not.
        /// </summary>
        public override void CollectParameterNames(List<string> refParameterNames)
        {
            this.TableName.CollectParameterNames(refParameterNames);
        }

        public override void ValidateProperties(ErrorCollection res, Morph.CSContracts.Parameters.ParameterCollection parameters)
        {
            this.TableName.ValidateProperties(res, nameof(this.TableName), true, parameters);

            // Each mode requires its own collection to be non-empty; columns in the unused
            // collection don't count, so switching mode with only the other list filled adds this
            // error.
            if (this.DataTypesMode == CreateTableDataTypesMode.Simple && !this.SimpleColumns.Any())
            {
                res.Add("At least one column must be specified to Create a Table");
            }

            if (this.DataTypesMode != CreateTableDataTypesMode.Simple && !this.AdvancedColumns.Any())
            {
                res.Add("At least one column must be specified to Create a Table");
            }
        }

        public override string GetDescription(DataConnectorDefinition dataConnectorDefinition)
        {
            // Non-Text table names are described as parameters; for example a Text name Orders
            // gives "Create new table" followed by Orders formatted by TableName().
            return this.TableName.Type == TypifiedTextType.Text
                ? $"Create new table {this.TableName.Value.TableName()}"
                : $"Create new table in parameter {this.TableName.Value.ParameterName()}";
        }

        public override void Read(XElement data)
        {
            // A missing TableExistsAction falls back to Fail.
            this.TableExistsAction = XmlUtil.GetXAttributeEnumValue(data, nameof(this.TableExistsAction), SqlCreateTableExistsAction.Fail);
            this.TableName.Read(data.Element(nameof(this.TableName)));
            // DataTypesMode has to be read before the columns, because it decides which collection
            // is filled; the other collection is left as it was.
            this.DataTypesMode = XmlUtil.GetXAttributeEnumValue(data, nameof(this.DataTypesMode), CreateTableDataTypesMode.Simple);

            if (this.DataTypesMode == CreateTableDataTypesMode.Simple)
            {
                this.SimpleColumns.Read(data.Element(nameof(this.SimpleColumns)));
            }
            else
            {
                // Advanced columns are read from the element named SimpleColumns, matching what
                // Save writes; changing that name on one side only would lose the columns on
                // reload.
                this.AdvancedColumns.Read(data.Element(nameof(this.SimpleColumns)));
            }

            this.SqlDialectName = XmlUtil.GetXAttributeValue(data, nameof(this.SqlDialectName));
            this.DataConnectorDisplayName = XmlUtil.GetXAttributeValue(data, nameof(this.DataConnectorDisplayName));
            this.DriverName = XmlUtil.GetXAttributeValue(data, nameof(this.DriverName));
        }

        public override System.Xml.Linq.XElement Save(string name)
        {
            var output = new System.Xml.Linq.XElement(name);
            // DriverName is not part of this batch; it is added below only when non-empty.
            output.Add(
                XmlUtil.CreateAttribute(nameof(this.TableExistsAction), this.TableExistsAction),
                this.TableName.Save(nameof(this.TableName)),
                XmlUtil.CreateAttribute(nameof(this.DataTypesMode), this.DataTypesMode),
                XmlUtil.CreateAttribute(nameof(this.SqlDialectName), this.SqlDialectName),
                XmlUtil.CreateAttribute(nameof(this.DataConnectorDisplayName), this.DataConnectorDisplayName));

            // Only the collection selected by DataTypesMode is written; the other is not
            // persisted.
            if (this.DataTypesMode == CreateTableDataTypesMode.Simple)
            {
                output.Add(this.SimpleColumns.Save(nameof(this.SimpleColumns)));
            }
            else
            {
                output.Add(this.AdvancedColumns.Save(nameof(this.SimpleColumns)));
            }

            XmlUtil.AddStringAttributeIfNotEmpty(output, nameof(this.DriverName), this.DriverName, false);

            return output;
        }

        /// <summary>
        /// Both collections are cloned even though only one is in use, so a clone that switches
        /// mode still has the other list.
        /// </summary>
        public override SqlCommandBase Clone(SqlCommandAction action)
        {
            return new SqlCommandCreate(action)
            {
                TableName = this.TableName.Clone(),
                TableExistsAction = this.TableExistsAction,
                DataTypesMode = this.DataTypesMode,
                SimpleColumns = this.SimpleColumns.Clone(),
                AdvancedColumns = this.AdvancedColumns.Clone(),
                SqlDialectName = this.SqlDialectName,
                DataConnectorDisplayName = this.DataConnectorDisplayName,
                DriverName = this.DriverName
            };
        }

        public override void GenerateDocumentation(Step step, Appendices appendices)
        {
            // The paragraph is added to the step first and filled afterwards, so the table-name
            // sentence comes before the column table.
            var paragraph = new Paragraph();
            step.Items.Add(paragraph);
            var tableName = this.TableName;

            if (tableName.Type == TypifiedTextType.Text)
            {
                paragraph.AddText("The table will be created with the name ");
                paragraph.AddTableName(tableName.Value);
                paragraph.AddText(".");
            }
            else
            {
                paragraph.AddText("The table will be created using table name " + tableName.Value.ParameterName() + ".");
            }

            if (this.DataTypesMode == CreateTableDataTypesMode.Simple)
            {
                if (!this.SimpleColumns.IsListNullOrEmpty())
                {
                    // The display name check only runs when there are simple columns to document;
                    // with none, the method skips straight to the closing sentence.
                    if (string.IsNullOrEmpty(this.DataConnectorDisplayName))
                    {
                        throw new Exception("Data Connector Display Name must be set for table creation, but wasn't serialized from Morph config.");
                    }

                    step.AddParagraph($"The new table will have these columns:");

                    var columnTable = new Table(3);
                    columnTable.AddRow("Column name", "Type", "New database table");

                    foreach (ExportColumn exportColumn in this.SimpleColumns)
                    {
                        // This lookup walks Action.Table.Group.Project, so the command must be
                        // attached to an action that sits in a table, group and project. The
                        // project's type map converts each column type for the stored connector
                        // and driver.
                        string dbType = this.Action.Table.Group.Project.DataTypesMap.GetTypeNameByColumnType(this.DataConnectorDisplayName, this.DriverName, exportColumn.Type);
                        columnTable.AddRow(exportColumn.Name, exportColumn.Type.GetEnumDescription(), dbType);
                    }

                    step.Items.Add(columnTable);
                }
            }
            else
            {
                if (!this.AdvancedColumns.IsListNullOrEmpty())
                {
                    if (string.IsNullOrEmpty(this.SqlDialectName))
                    {
                        throw new Exception("Sql Dialect Name must be set for table creation, but wasn't serialized from Morph config.");
                    }

                    // Advanced columns carry their own SQL expression, so the dialect is built
                    // from its stored display name and the table has no separate type column.
                    ISqlDialect sqlDialect = SqlDialectsFactory.CreateSqlDialectByDisplayName(this.SqlDialectName);
                    step.AddParagraph($"The new table will have these columns:");

                    var columnTable = new Table(2);
                    columnTable.AddRow("Column name", "New database table");

                    foreach (AdvancedColumn column in this.AdvancedColumns)
                    {
                        columnTable.AddRow(column.Name, column.GetSqlExpression(sqlDialect));
                    }

                    step.Items.Add(columnTable);
                }
            }

            // This closing sentence is added in every case, including when no column table was
            // produced.
            step.AddParagraph($"If the target table already exists, then the action will {TableExistsAction.GetEnumDescription().ToLower()}.");
        }
    }
}
