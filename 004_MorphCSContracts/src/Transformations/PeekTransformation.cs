using Morph.CSContracts.Attributes;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using System.Xml.Linq;

namespace Morph.CSContracts.Transformations
{
    /// <summary>
    /// Defines the peek transformation.
    /// </summary>
    [ActionCategory("Transform", new string[] { "Basic" })]
    [MiniHelp("Take a single value from another table (e.g. total) and append it as a new column.")]
    [HelpTopic("peek")]
    [DisplayName("Peek")]
    public class PeekTransformation : ActionBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PeekTransformation"/> class.
        /// </summary>
        public PeekTransformation()
            : base(2, 1)
        {
        }

        string columnName2 = string.Empty;

        /// <summary>
        /// Gets or sets the second column name.
        /// </summary>
        public string ColumnName2
        {
            get
            {
                return columnName2;
            }

            set
            {
                columnName2 = value;
            }
        }

        bool useLastRow;

        /// <summary>
        /// Gets or sets a value indicating whether the last table row should be used.
        /// </summary>
        public bool UseLastRow
        {
            get
            {
                return useLastRow;
            }

            set
            {
                useLastRow = value;
            }
        }

        // Defaults to row 1, which the description reports as "first value".
        private TypifiedNumber rowNumber = new TypifiedNumber(1);

        /// <summary>
        /// Gets or sets the number of the table row.
        /// </summary>
        public TypifiedNumber RowNumber
        {
            get
            {
                return rowNumber;
            }

            set
            {
                rowNumber = value;
            }
        }

        Table table2;

        /// <summary>
        /// Gets or sets the second table.
        /// </summary>
        public Table Table2
        {
            get
            {
                return table2;
            }

            set
            {
                // Assigning a table also rebinds the second input to that table's output; clearing
                // it drops the input but keeps the last stored name.
                table2 = value;

                // Output is 2nd input
                if (table2 != null)
                {
                    SecondInput = table2.Output;
                    TableName2 = table2.Name;
                }
                else
                {
                    SecondInput = null;
                }
            }
        }

        string tableName2 = string.Empty;

        /// <summary>
        /// Gets or sets the name of the second table. Used for deserializing.
        /// </summary>
        public string TableName2
        {
            get
            {
                // A linked table's current name takes precedence over the stored name, which only
                // matters before the table is resolved after loading.
                if (table2 != null)
                {
                    return table2.Name;
                }
                else
                {
                    return tableName2;
                }
            }

            set
            {
                tableName2 = value;
            }
        }

        /// <summary>
        /// Gets or sets the second table.
        /// </summary>
        public override Table SecondTable
        {
            get
            {
                return Table2;
            }
            set
            {
                Table2 = value;
            }
        }

        /// <summary>
        /// Gets or sets the name of the second table.
        /// </summary>
        public override string SecondTableName
        {
            get
            {
                return TableName2;
            }
            set
            {
                TableName2 = value;
            }
        }

        /// <summary>
        /// Gets the name of the second table property.
        /// </summary>
        /// <value>
        /// The name of the second table property.
        /// </value>
        public override string SecondTablePropertyName
        {
            get
            {
                return "Table with single value to append";
            }
        }

        /// <summary>
        /// Handles the second table rename.
        /// </summary>
        /// <param name="table">The table that was renamed.</param>
        /// <param name="newName">The new name of the table.</param>
        public override void HandleSecondTableRename(Table table, string newName)
        {
            // Only renames of the linked second table update the stored name; other tables are
            // ignored.
            if (table == SecondTable)
            {
                TableName2 = newName;
            }
        }

        /// <summary>
        /// Validates this actions properties.
        /// </summary>
        /// <param name="proj">Project instance. Contains all actions and parameters. Use to retrieve parameter values for validation.</param>
        /// <param name="res">The errors collection.</param>
        protected override void ValidatePropertiesOverride(Project proj, ErrorCollection res)
        {
            // Column existence is checked only for calculated inputs, since the column list of
            // other inputs is not known here.
            ValidationUtil.ValidateRequiredStringProperty(res, ColumnName2, "Column name 2", false);

            // Only validate calculated tables - "imported" tables would already have been validated at import time
            if (IsSecondInputCalculated)
            {
                ValidationUtil.ValidateColumnExistence(res, Table2.Output.Dataset, ColumnName2, Table2.Name);
            }

            // The row number is ignored when the last row is used, so it is neither validated nor
            // saved in that case.
            if (!UseLastRow)
            {
                // The 1 passed here is a lower bound on the row number; parameter-based values are
                // accepted as well.
                RowNumber.ValidateProperties(res, "Row number", true, proj.Parameters, 1, null, false);
            }
        }

        /// <summary>
        /// Gets the description of the concrete transformation.
        /// </summary>
        public override string Description
        {
            get
            {
                if (ArePropertiesValid)
                {
                    string description = "Append a new column containing the ";

                    if (UseLastRow)
                    {
                        description += "last value";
                    }
                    else if (RowNumber.Type == TypifiedNumberType.Number && RowNumber.IntNumberValue == 1)
                    {
                        description += "first value";
                    }
                    else
                    {
                        description += "value in row " + RowNumber.ToString();
                    }

                    description += " of " + ContractsUtil.ColumnName(ColumnName2) + " in table " + ContractsUtil.TableName(TableName2);
                    return description;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Collects the defined parameter names.
        /// </summary>
        public override void CollectParameterNames()
        {
            // Only the row number can refer to parameters; the column and table names are plain
            // strings.
            RowNumber.CollectParameterNames(RefParameterNames);
        }

        /// <summary>
        /// Collects column names from a transformation.
        /// </summary>
        public override void CollectColumnNames()
        {
            CollectColumnNames(ColumnName2);
        }

        /// <summary>
        /// Reads this transformation's properties from an XML element.
        /// </summary>
        /// <param name="data">The XML element.</param>
        public override void ReadOverride(XElement data)
        {
            ColumnName2 = XmlUtil.GetXAttributeValue(data, "ColumnName2");
            UseLastRow = XmlUtil.GetXAttributeBoolValue(data, "UseLastRow");
            // Because Save omits RowNumber when UseLastRow is true, reading it in that case would
            // find no element, so it is skipped and keeps its previous value.
            if (!UseLastRow)
            {
                RowNumber.Read(data.Element("RowNumber"));
            }
        }

        /// <summary>
        /// Returns this transformation as XML.
        /// </summary>
        /// <param name="name">The XML element name.</param>
        public override XElement Save(string name)
        {
            var el = base.Save(name);
            // An empty column name is not written; reading it back yields whatever the helper
            // returns for a missing attribute.
            XmlUtil.AddStringAttributeIfNotEmpty(el, "ColumnName2", ColumnName2);
            el.Add(new XAttribute("UseLastRow", UseLastRow));
            if (!UseLastRow)
            {
                el.Add(RowNumber.Save("RowNumber"));
            }

            return el;
        }

        /// <summary>
        /// Generates the description in the documentation.
        /// </summary>
        /// <param name="step">The step.</param>
        /// <param name="appendices">The collection of appendices. Use this to add long queries or code snippets to the documentation.</param>
        public override void GenerateDocumentation(Step step, Appendices appendices)
        {
            var description = "Peek the ";

            if (UseLastRow)
            {
                description += "last value";
            }
            else if (RowNumber.Type == TypifiedNumberType.Number && RowNumber.IntNumberValue == 1)
            {
                description += "first value";
            }
            else
            {
                description += "value in row " + RowNumber.ToString();
            }

            description += " of ";

            step.Description.AddText(description, null);
            step.Description.AddColumnName(ColumnName2);
            step.Description.AddText(" in table ", null);
            step.Description.AddTableName(TableName2, true);
            step.Description.AddText(" and append it to the table.", null);
        }
    }
}
