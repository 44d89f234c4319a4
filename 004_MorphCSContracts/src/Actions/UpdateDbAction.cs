namespace Morph.CSContracts.Actions;

using System;
using System.Linq;
using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.DataServices.Expressions;

/// <summary>
/// This action updates a database table.
/// </summary>
[DisplayName("Update database table")]
[HelpTopic("updatedb")]
[MiniHelp("Updates a database table with data from TordaNix.")]
[ActionCategory("Workflow", "External")]
[ActionCapability(ActionCapability.UpdateDatabaseTable)]
[System(SystemAttributeMode.Exclude, KnownSystem.AnyODBC, KnownSystem.ApacheHive, KnownSystem.AwsAthena, KnownSystem.BigQuery, KnownSystem.Databricks, KnownSystem.Denodo, KnownSystem.GenericSql2003)]
[UnavailableInFreeVersion]
[LogicOwner(CodeOwners.BelriRo)]
public class UpdateDbAction : ActionBase, IActionWithDataConnector<DbDataConnectorBase>
{
    private DataConnectorDefinition dataConnectorDefinition = new DataConnectorDefinition();
    private TypifiedText tableName = new TypifiedText();
    private MatchingDbColumnCollection matchingColumns = new MatchingDbColumnCollection();
    private ColumnMappingCollection columnMappings = new ColumnMappingCollection();
    private int batchSize = 100;
    private UpdateDbColumnTypeMismatchOption columnTypeMismatchOption = UpdateDbColumnTypeMismatchOption.FailBatch;
    private UpdateDbEmptyValueHandlingOption emptyValueHandlingOption;
    private bool useCustomSql;
    private string customSql = String.Empty;

    /// <summary>
    /// Constructor.
    /// </summary>
    public UpdateDbAction()
        : base(1, 1)
    {
    }

    /// <summary>
    /// Gets or sets the connection to the target database.
    /// </summary>
    public DataConnectorDefinition DataConnectorDefinition
    {
        get { return dataConnectorDefinition; }
        set { dataConnectorDefinition = value; }
    }
    /// <inheritdoc/>
    public void SetDataConnectorReference(String name, Boolean isShared)
    {
        DataConnectorDefinition.SetReference(name, isShared);
    }

    /// <inheritdoc />
    public DependencyKind DependencyKind
    {
        // Outbound, because data flows from the workflow into the target database.
        get { return DependencyKind.Outbound; }
    }

    /// <summary>
    /// Gets or sets the name of the target database table.
    /// </summary>
    public TypifiedText TableName
    {
        get { return tableName; }
        set { tableName = value; }
    }

    /// <summary>
    /// Gets or sets the list of columns that are used to identify rows to be updated.
    /// </summary>
    public MatchingDbColumnCollection MatchingColumns
    {
        get { return matchingColumns; }
        set { matchingColumns = value; }
    }

    /// <summary>
    /// Gets or sets the list of rules that map input table columns to the target table columns to be updated.
    /// </summary>
    public ColumnMappingCollection ColumnMappings
    {
        get { return columnMappings; }
        set { columnMappings = value; }
    }

    /// <summary>
    /// Gets or sets the maximum number of rows per batch used by the action to send data to the target database table.
    /// </summary>
    public Int32 BatchSize
    {
        get { return batchSize; }
        set { batchSize = value; }
    }

    /// <summary>
    /// Gets or sets an enum value indicating how to handle differences between input table column types and respective target table column types.
    /// </summary>
    public UpdateDbColumnTypeMismatchOption ColumnTypeMismatchOption
    {
        get { return columnTypeMismatchOption; }
        set { columnTypeMismatchOption = value; }
    }

    /// <summary>
    /// Gets or sets an enum value indicating how to handle empty values in the input table columns.
    /// </summary>
    public UpdateDbEmptyValueHandlingOption EmptyValueHandlingOption
    {
        get { return emptyValueHandlingOption; }
        set { emptyValueHandlingOption = value; }
    }

    /// <summary>
    /// Gets a boolean value indicating whether custom SQL is entered to commit the database update, or a standard technique is used.
    /// </summary>
    public Boolean UseCustomSql
    {
        get { return useCustomSql; }
        set { useCustomSql = value; }
    }

    /// <summary>
    /// Gets or sets custom SQL to commit the database update.
    /// </summary>
    public String CustomSql
    {
        get { return customSql; }
        set { customSql = value; }
    }

    /// <summary>
    /// Gets a string containing a description of what the action does (to substitute the property values into the expressions in the string).
    /// </summary>
    /// <returns>String containing the action description.</returns>
    public override String Description
    {
        get
        {
            if (ArePropertiesValid)
            {
                // This indexes the first matching column. It is only reached when
                // ArePropertiesValid is true. For matching columns A, B and C this reads
                // "...defined by A and 2 other column".
                String description = "Update data in the table " + TableName.Value.InDoubleQuotes() + " by unique rows defined by " + MatchingColumns[0].ColumnNameOrValue.ToString();

                if (MatchingColumns.Count > 1)
                {
                    // The count leaves out the first column, which is already named.
                    description += $" and {MatchingColumns.Count - 1} other column";
                }

                return description;
            }
            return null;
        }
    }

    /// <summary>
    /// Gets a boolean value indicating whether the action performs any activity outside of the TordaNix environment.
    /// </summary>
    public override Boolean CausesSideEffects
    {
        // Always true, since this action writes to an external database.
        get { return true; }
    }

    /// <inheritdoc />
    public override void CollectParameterNames()
    {
        DataConnectorDefinition.CollectParameterNames(RefParameterNames);
        TableName.CollectParameterNames(RefParameterNames);
        MatchingColumns.CollectParameterNames(RefParameterNames);

        // Parameters in the custom SQL count as references only while custom SQL is in use.
        if (UseCustomSql)
        {
            CollectParameterNames(FormulaModule.CollectParamNames(CustomSql));
        }
    }

    /// <inheritdoc />
    public override void CollectColumnNames()
    {
        MatchingColumns.CollectColumnNames(RefColumnNames);

        foreach (NamePair nameMapping in ColumnMappings)
        {
            RefColumnNames.Add(nameMapping.Name1);
        }
    }

    /// <inheritdoc />
    protected override void ValidatePropertiesOverride(ErrorCollection res)
    {
        DataConnectorDefinition.ValidateProperties(res, Module.Parameters, CommonCaptions.Connection);
        TableName.ValidateProperties(res, CommonCaptions.TableName, true, Module.Parameters);
        MatchingColumns.ValidateProperties(res, Module.Parameters, FirstInput);
        ColumnMappings.ValidateProperties(res, FirstInput);

        // An input-to-table pair that is in both MatchingColumns and ColumnMappings is reported.
        // The loop stops at the first overlap, so several overlaps give one error.
        foreach (NamePair nameMapping in MatchingColumns.ColumnMappings)
        {
            if (ColumnMappings.Contains(nameMapping, new NamePairComparer()))
            {
                res.Add($"The table column {nameMapping.Name2.InQuotes()} is both matching and updatable in {ContractsUtil.ColumnName(nameMapping.Name1)}");
                break;
            }
        }

        // CustomSql is only required when UseCustomSql is set. The text is kept but not validated
        // while it is off.
        if (UseCustomSql)
        {
            ValidationUtil.ValidateRequiredStringProperty(res, CustomSql, CommonCaptions.CustomSqlStatement);
        }
    }

    /// <inheritdoc />
    public override void ReadOverride(XElement data)
    {
        // Element and attribute names here must match those written by Save, or saved settings are
        // lost on load.
        DataConnectorDefinition.Read(data.Element("Connection"));
        TableName.Read(data.Element("TableName"));
        MatchingColumns.Read(data.Element("MatchingColumns"));
        ColumnMappings.Read(data.Element("ColumnMappings"));

        // The current value is passed as the fallback, so a fresh instance keeps 100 when the
        // attribute is absent.
        BatchSize = XmlUtil.GetXAttributeIntValue(data, "BatchSize", BatchSize);

        // Only batch sizes of 1, 10, 100 and 1000 are accepted. Any other stored value makes
        // loading fail. A new size offered elsewhere must also be added here, or files saved with
        // it can no longer be read.
        if (!HelperUtil.IsOneOf(BatchSize, 1, 10, 100, 1000))
        {
            throw new Exception("Data is damaged: invalid value of column name attribute 'BatchSize'");
        }

        // Missing attributes fall back to FailBatch and WriteNulls.
        ColumnTypeMismatchOption = XmlUtil.GetXAttributeEnumValue(data, "ColumnTypeMismatchOption", UpdateDbColumnTypeMismatchOption.FailBatch);
        EmptyValueHandlingOption = XmlUtil.GetXAttributeEnumValue(data, "EmptyValueHandlingOption", UpdateDbEmptyValueHandlingOption.WriteNulls);
        UseCustomSql = XmlUtil.GetXAttributeBoolValue(data, "UseCustomSql", false);
        CustomSql = XmlUtil.GetXAttributeValue(data, "CustomSql", returnEmptyStringIfNotFound: false);
    }

    /// <inheritdoc />
    public override XElement Save(String name)
    {
        XElement data = base.Save(name);
        // Names must match those read by ReadOverride.
        data.Add(DataConnectorDefinition.Save("Connection"),
                 TableName.Save("TableName"),
                 MatchingColumns.Save("MatchingColumns"),
                 ColumnMappings.Save("ColumnMappings"),
                 XmlUtil.CreateAttribute("BatchSize", BatchSize),
                 XmlUtil.CreateAttribute("ColumnTypeMismatchOption", ColumnTypeMismatchOption),
                 XmlUtil.CreateAttribute("EmptyValueHandlingOption", EmptyValueHandlingOption),
                 XmlUtil.CreateAttribute("UseCustomSql", UseCustomSql),
                 XmlUtil.CreateAttribute("CustomSql", CustomSql));
        return data;
    }

    /// <inheritdoc />
    public override ActionBase Clone()
    {
        // The collection-like settings are cloned so that the copy does not share them with this
        // action. Value settings are copied directly.
        UpdateDbAction action = Clone<UpdateDbAction>();

        action.DataConnectorDefinition = DataConnectorDefinition.Clone();
        action.TableName = TableName.Clone();
        action.MatchingColumns = MatchingColumns.Clone();
        action.ColumnMappings = ColumnMappings.Clone();
        action.BatchSize = BatchSize;
        action.ColumnTypeMismatchOption = ColumnTypeMismatchOption;
        action.EmptyValueHandlingOption = EmptyValueHandlingOption;
        action.UseCustomSql = UseCustomSql;
        action.CustomSql = CustomSql;

        return action;
    }

    /// <inheritdoc />
    public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
    {
        DataConnectorDefinition.GenerateDocumentation<DbDataConnectorBase>(step.Description, Project, sharedDataConnectors, Module.Parameters, "Each row in the input table will update a matching row in table " + TableName.ToString() + ", using ", "columns listed below:");
        MatchingColumns.GenerateDocumentation(step);

        step.AddParagraph("The following columns are updated:");

        Documentation.Table table = new Documentation.Table(2);
        table.AddRow("Input column name", "Database column name");

        foreach (NamePair nameMapping in ColumnMappings)
        {
            table.AddRow(ContractsUtil.ColumnName(nameMapping.Name1), ContractsUtil.ColumnName(nameMapping.Name2));
        }

        step.Items.Add(table);

        String text = $"The table is updated in up to {BatchSize} rows per batch. ";
        // Every option other than FailBatch is described as forced conversion.
        text = text + "If there are type mismatches in the input and database table then " + (ColumnTypeMismatchOption == UpdateDbColumnTypeMismatchOption.FailBatch ? "a batch fails. " : "values are forcibly converted to type expected by the database table. ");

        // Every option other than UpdateNonEmpty is described as writing nulls.
        if (EmptyValueHandlingOption == UpdateDbEmptyValueHandlingOption.UpdateNonEmpty)
        {
            text += "Empty cells are not written to the database table to update, replaced by existing value or null if it is a new row.";
        }
        else
        {
            text += "Empty cells are written as nulls (empty values) to the database table. ";
        }
        step.AddParagraph(text);

        if (UseCustomSql)
        {
            step.AddParagraph("To commit the data, the following SQL statement is used:");

            CustomSql.AddDocumentationTextBlockPreformatted(step, appendices, Table.Group.Project.DocumentationAppendixThreshold);
        }
    }
}
