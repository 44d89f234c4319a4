using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Actions;

/// <summary>
/// Wait until another table is calculated.
/// </summary>
[DisplayName("Synchronize")]
[HelpTopic("synchronize")]
[MiniHelp("Wait until another table is calculated.")]
[ActionCategory("Workflow", new[] { "Internal" })]
[ActionCapability(ActionCapability.Wait)]
[ActionCapability(ActionCapability.ManageWorkflow)]
public class SynchronizeAction : ActionBase
{
    // A bound table is the source of truth for the name. _tableName holds the name only while no
    // table is bound.
    Table? _otherTable;
    string _tableName = string.Empty;

    /// <summary>
    /// Initializes a new instance of the <see cref="SynchronizeAction"/> class.
    /// </summary>
    public SynchronizeAction()
        : base(
            2,
            1
        ) { }

    /// <summary>
    /// Gets or sets the other table.
    /// </summary>
    /// <value>The other table.</value>
    public Table? OtherTable
    {
        get => _otherTable;
        set
        {
            // Binding a table also connects its output as the second input and copies its name.
            // Clearing disconnects the input but keeps the last name in _tableName.
            _otherTable = value;

            if (_otherTable != null)
            {
                SecondInput = _otherTable.Output;
                TableName = _otherTable.Name;
            }
            else
            {
                SecondInput = null;
            }
        }
    }

    /// <summary>
    /// Gets or sets the name of the table.
    /// </summary>
    /// <value>The name of the table.</value>
    public string TableName
    {
        // When bound, this returns the table's current name, so a rename is reflected without
        // updating _tableName.
        get => _otherTable != null ? _otherTable.Name : _tableName;
        set => _tableName = value;
    }

    /// <summary>
    /// Gets or sets the second table.
    /// </summary>
    /// <value>The second table.</value>
    public override Table? SecondTable
    {
        get => OtherTable;
        set => OtherTable = value;
    }

    /// <summary>
    /// Gets or sets the name of the second table.
    /// </summary>
    /// <value>The name of the second table.</value>
    public override string SecondTableName
    {
        get => TableName;
        set => TableName = value;
    }

    public override string SecondTablePropertyName => ActionContracts.SynchronizeTableName;

    public override string SecondTablePropertyDisplayName =>
        ActionContracts.SynchronizeTableNameDisplayName;

    public override void HandleSecondTableRename(Table table, string newName)
    {
        // The tables are compared by reference. Only the stored name is updated; the binding stays
        // as it is.
        if (table == SecondTable)
        {
            TableName = newName;
        }
    }

    public override void InitializeProperties(Table table)
    {
        base.InitializeProperties(table);
        // The action counts as edited exactly when a second table is bound.
        IsEdited = SecondTable != null;
    }

    /// <summary>
    /// Gets the description of the current instance of the action.
    /// </summary>
    /// <value>The description.</value>
    public override string? Description
    {
        get
        {
            if (ArePropertiesValid)
            {
                return $"Wait until table {Util.ContractsUtil.TableName(TableName)}";
            }
            else
            {
                return null;
            }
        }
    }

    /// <summary>
    /// Creates a deep copy of the action.
    /// </summary>
    /// <returns>ActionBase.</returns>
    public override ActionBase Clone()
    {
        // No fields of this class are copied here.
        return base.Clone<SynchronizeAction>();
    }

    /// <summary>
    /// Generates the documentation.
    /// </summary>
    /// <param name="step">The step.</param>
    /// <param name="appendices">The appendices.</param>
    /// <param name="sharedDataConnectors">The shared data connectors.</param>
    public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
    {
        step.Description.AddText("Wait for table ");
        // The table name comes from TableName, so it is the bound table's live name when one is
        // bound.
        step.Description.AddTableName(TableName, true);
        step.Description.AddText(" until its load is finished.");
    }
}
