/*
 * Describes a workflow step that deletes rows from a database table, with the table, the row
 * condition and the connection all carried by one Query object. Validation rejects custom SQL
 * queries and queries without a condition. The Description text is built only after those checks
 * pass. Query is written and read as a single child element and gets its own instance in a clone.
 * It also supplies the connection definition exposed through IActionWithDataConnector, so changing
 * the connection reference changes the query's own definition.
 */
using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Emit.ActionEmitters;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Queries;
using Morph.CSContracts.Util;
using Morph.DataServices;


namespace Morph.CSContracts.Actions;

/// <summary>
/// Represents action "Delete database rows"
/// </summary>
[DisplayName("Delete database rows")]
[HelpTopic("deletedbrows")]
[MiniHelp("Delete rows from a database table using a query condition.")]
[ActionCategory("Workflow", "External")]
[ActionCapability(ActionCapability.DeleteDatabaseRows)]
[SystemAttribute(SystemAttributeMode.Exclude,
                 KnownSystem.AwsAthena, KnownSystem.ApacheHive, KnownSystem.Denodo)]
[LogicOwner(CodeOwners.Andrew_Rybka)]
public class DeleteDbRowsAction : ActionBase, IActionWithDataConnector<DbDataConnectorBase>
{
    #region Contructors
    /// <summary>
    /// Constructs new instance
    /// </summary>
    public DeleteDbRowsAction() : base(1, 1)
    { }
    #endregion

    #region Properties

    /// <summary>
    /// Gets or sets the Query used to delete rows
    /// </summary>
    public Query Query { get; set; } = new Query();
    #endregion

    #region Individual
    /// <inheritdoc />
    public DependencyKind DependencyKind => DependencyKind.Command;
    #endregion

    #region Validation
    protected override void ValidatePropertiesOverride(ErrorCollection res)
    {
        // Custom SQL is checked first and returns at once, so a custom query never also gets the
        // missing-condition error; each call adds at most one error.
        if (Query.QueryType == SqlQueryType.CustomSql)
        {
            res.AddError(new InvalidPropertyValueError(nameof(Query), FR.DeleteDbRowsAction_CustomSqlNotSupported));
            return;
        }
        // A query without a defined condition is reported as invalid, so this action does not pass
        // validation with an unconditioned delete.
        if (!Query.IsConditionDefined)
        {
            res.AddError(new InvalidPropertyValueError(nameof(Query), FR.Query_ConditionIsRequired));
        }
    }
    #endregion

    /// <inheritdoc />
    public override string Description
    {
        get
        {
            if (ArePropertiesValid)
            {
                // Example: the description text, then the query's table name, the FR.Query_Where
                // word and the connector description, ending with a period; null is returned while
                // properties are invalid.
                return $"{FR.DeleteDbRowsAction_Description}{Query.Model.TableName.ToString()} {FR.Query_Where} {Query.DataConnectorDefinition.Description}.";
            }
            return null;
        }
    }

    /// <inheritdoc />
    public override bool CausesSideEffects => true;

    #region Inheritance

    /// <inheritdoc />
    public override void CollectParameterNames()
    {
        Query.CollectParameterNames(RefParameterNames);
    }

    #endregion

    /// <inheritdoc />
    public DataConnectorDefinition DataConnectorDefinition => Query.DataConnectorDefinition;

    /// <inheritdoc />
    public void SetDataConnectorReference(string name, bool isShared)
    {
        // DataConnectorDefinition is read from Query, so the reference is set on the query's own
        // definition rather than on a separate object.
        DataConnectorDefinition.SetReference(name, isShared);
    }

    #region Xml Serialization

    /// <inheritdoc />
    public override void ReadOverride(XElement data)
    {
        Query.Read(data.Element(nameof(Query)));
    }

    /// <inheritdoc />
    public override XElement Save(string name)
    {
        XElement res = base.Save(name);
        // The query is stored as a child element named Query, the same name ReadOverride looks up.
        res.Add(Query.Save(nameof(Query)));
        return res;
    }

    #endregion

    /// <inheritdoc />
    public override ActionBase Clone()
    {
        DeleteDbRowsAction res = Clone<DeleteDbRowsAction>();
        // The copy is given its own instance from Query.Clone instead of the original's Query
        // reference.
        res.Query = Query.Clone();
        return res;
    }

    public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
    {
        // Documentation goes through the query's connector definition, with a lead-in made of the
        // table name and the FR.Query_Where word.
        Query.DataConnectorDefinition.GenerateDocumentation<DbDataConnectorBase>(
            step.Description, Project, sharedDataConnectors, Module.Parameters,
            $"{FR.Common_Using} {Query.Model.TableName.ToString()} {FR.Query_Where} ", FR.DeleteDbRowsAction_GeneratedDocumentationStepTitle);
    }
}
