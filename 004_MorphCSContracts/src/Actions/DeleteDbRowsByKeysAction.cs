/*
 * Describes a workflow step that deletes rows from a database table by comparing key columns of
 * the step's single input with fields of that table. The connection, the table name and the key
 * pairs are separate properties. DeleteNotMatching reverses the match, and
 * DisableWhenNothingMatched is true both in a new instance and when its attribute is missing from
 * the XML. Reading, writing and cloning each handle all five of these properties, while
 * validation, parameter and column collection and documentation use only the parts they need.
 */
using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Emit.ActionEmitters;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using Morph.DataServices;


namespace Morph.CSContracts.Actions;

/// <summary>
/// Represents action "Delete database rows by keys"
/// </summary>
[DisplayName("Delete matching database rows")]
[HelpTopic("deletedbrowsbykeys")]
[MiniHelp("Delete rows in a database table where key fields match (or don't match) EasyMorph table.")]
[ActionCategory("Workflow", "External")]
[ActionCapability(ActionCapability.DeleteDatabaseRows)]
[SystemAttribute(SystemAttributeMode.Exclude, KnownSystem.AnyODBC, KnownSystem.ApacheHive, KnownSystem.AwsAthena, KnownSystem.BigQuery, KnownSystem.Denodo)]
[LogicOwner(CodeOwners.Andrew_Rybka)]
public class DeleteDbRowsByKeysAction : ActionBase, IActionWithDataConnector<DbDataConnectorBase>
{
    #region Constructors
    /// <summary>
    /// Constructs new instance
    /// </summary>
    public DeleteDbRowsByKeysAction() : base(1,1)
    { }
    #endregion

    #region Properties

    /// <summary>
    /// Gets or sets the Database connection definition
    /// </summary>
    public DataConnectorDefinition DataConnectorDefinition { get; set; } = new DataConnectorDefinition();

    /// <inheritdoc />
    public void SetDataConnectorReference(string name, bool isShared)
    {
        DataConnectorDefinition.SetReference(name, isShared);
    }

    /// <inheritdoc />
    public DependencyKind DependencyKind => DependencyKind.Command;

    /// <summary>
    /// Gets or sets the TypifiedText TableName for the Delete statement
    /// </summary>
    public TypifiedText TableName { get; set; } = new TypifiedText();

    /// <summary>
    /// Gets or sets a value indicating whether to delete rows that don't match.
    /// </summary>
    public bool DeleteNotMatching { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to disable the connection when none of the rows match.
    /// </summary>
    public bool DisableWhenNothingMatched { get; set; } = true;

    /// <summary>
    /// Gets or sets collection of the key columns.
    /// </summary>
    public MatchingColumnCollection MatchingColumns { get; set; } = new MatchingColumnCollection();

    #endregion

    #region Validation

    protected override void ValidatePropertiesOverride(ErrorCollection res)
    {
        // Each part validates itself into the same collection, so all three can report errors in
        // one pass. The key pairs are checked against the first input only, with null for the
        // other side, because their Name2 values are database fields, as the documentation table
        // shows.
        DataConnectorDefinition.ValidateProperties(res, Module.Parameters, FR.DataConnectionDefinition_SrcDst);
        TableName.ValidateProperties(res, FR.Common_TableName, true, Module.Parameters);
        MatchingColumns.ValidateProperties(res, FirstInput, null, FR.Common_KeyColumns);
    }

    #endregion

    public override string Description
    {
        get
        {
            if ( ArePropertiesValid )
            {
                // Example: the description text, the quoted table name, the FR.Query_Where word
                // and the connector description. With DeleteNotMatching set, the not-matching
                // phrase follows. The keys phrase is always appended after a space.
                string s = $"{FR.DeleteDbRowsAction_Description}{StringUtil.InDoubleQuotes(TableName.Value)} {FR.Query_Where} {DataConnectorDefinition.Description} ";

                if ( DeleteNotMatching )
                {
                    s += FR.DeleteDbRowsByKeysAction_DeleteNotMatching;
                }
                s += " " + FR.DeleteDbRowsByKeysAction_Description;

                return s;
            }
            return null;
        }
    }

    /// <inheritdoc />
    public override bool CausesSideEffects => true;

    #region Inheritance

    /// <inheritdoc />
    public override void CollectColumnNames()
    {
        // Only Name1 of each pair is collected, because Name1 is the input column and Name2 is a
        // database field.
        CollectColumnNames(MatchingColumns.Select(n => n.Name1));
    }

    /// <inheritdoc />
    public override void CollectParameterNames()
    {
        // Only the connector definition and the table name are scanned for parameter references;
        // the key pairs are not.
        DataConnectorDefinition.CollectParameterNames(RefParameterNames);
        TableName.CollectParameterNames(RefParameterNames);
    }

    #endregion

    #region Xml Serialization

    /// <inheritdoc />
    public override void ReadOverride(XElement data)
    {
        DataConnectorDefinition.Read(data.Element(nameof(DataConnectorDefinition)));
        TableName.Read(data.Element("TableName"));
        // Missing attributes fall back to false for DeleteNotMatching and true for
        // DisableWhenNothingMatched, the same values a newly constructed instance has.
        DeleteNotMatching = data.GetXAttributeBoolValue(Constants.DELETE_NOT_MATCHING_NAME, false);
        MatchingColumns.Read(data.Element(Constants.MATCHING_COLUMNS));
        DisableWhenNothingMatched = data.GetXAttributeBoolValue(Constants.DELETE_DISABLE_WHEN_NOTHING_MATCHED_NAME, true);
    }

    /// <inheritdoc />
    public override XElement Save(string name)
    {
        XElement res = base.Save(name);
        // The element and attribute names used here match those ReadOverride looks up; TableName
        // is written under a literal name, not nameof.
        res.Add(DataConnectorDefinition.Save(nameof(DataConnectorDefinition)),
                TableName.Save("TableName"),
                Util.XmlUtil.CreateAttribute(Constants.DELETE_NOT_MATCHING_NAME, DeleteNotMatching),
                MatchingColumns.Save(Constants.MATCHING_COLUMNS),
                Util.XmlUtil.CreateAttribute(Constants.DELETE_DISABLE_WHEN_NOTHING_MATCHED_NAME, DisableWhenNothingMatched));
        return res;
    }

    #endregion

    /// <inheritdoc />
    public override ActionBase Clone()
    {
        DeleteDbRowsByKeysAction res = Clone<DeleteDbRowsByKeysAction>();
        // The definition, table name and key collection each get their own copy rather than the
        // original's reference; the two flags are plain value copies.
        res.DataConnectorDefinition = DataConnectorDefinition.Clone();
        res.TableName = TableName.Clone();
        res.DeleteNotMatching = DeleteNotMatching;
        res.DisableWhenNothingMatched = DisableWhenNothingMatched;
        res.MatchingColumns = MatchingColumns.Clone();
        return res;
    }

    public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
    {
        DataConnectorDefinition.GenerateDocumentation<DbDataConnectorBase>(
            step.Description, Project, sharedDataConnectors, Module.Parameters,
            FR.Common_Using + TableName.ToString() + " " + FR.Query_Where + " ", FR.DbDataConnectorBase_AdditionalParameters);

        // Each row pairs a database field (Name2) with the input column (Name1) it is compared
        // with; an empty MatchingColumns yields only the header row.
        Documentation.Table table = new Documentation.Table(2);
        table.AddRow(FR.Common_DatabaseTableField, FR.Common_EasyMorphField);
        foreach ( NamePair ns in MatchingColumns )
        {
            table.AddRow(ns.Name2.ColumnName(), ns.Name1.ColumnName());
        }
        step.Items.Add(table);
    }
}
