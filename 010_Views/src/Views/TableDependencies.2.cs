/*
 * A dependency page for one table that declares five dependency kinds and supplies each kind's
 * groups by querying the engine for the Table property. Every query except the table queries wraps
 * the global module in a new Model. Table must be set before any group is requested.
 */
namespace Views;

using System.Collections.Generic;
using System.Linq;

internal sealed class TableDependencies : DependencyPageBase
{
    private Morph.CSContracts.Table table;

    public TableDependencies()
    {
        SetDependencyTypes([Morph.CSContracts.DependencyType.Calls, Morph.CSContracts.DependencyType.Connectors, Morph.CSContracts.DependencyType.Paths, Morph.CSContracts.DependencyType.ExternalPrograms, Morph.CSContracts.DependencyType.Tables]);
    }

    public Morph.CSContracts.Table Table { get => table; set => table = value; }

    /// <summary>
    /// Call, path and external program results each form one group with no title.
    /// </summary>
    protected override List<DependencyGroup> GetCallDependencies() => [new DependencyGroup(Morph.Engine.ModelDependencies.GetCallsForTable(new Morph.Engine.Model(Morph.Global.Module), Table))];
    protected override List<DependencyGroup> GetConnectorDependencies()
    {
        Morph.CSContracts.ModelDependencies.ConnectorDependency[] connectors = Morph.Engine.ModelDependencies.GetConnectorsForTable(
            Morph.DataConnectors.DataConnectorRepositoryManager.SafeGetDataConnectorCollection(),
            new Morph.Engine.Model(Morph.Global.Module), Table);

        // Connectors are split into two titled groups by IsShared, so each connector appears in
        // exactly one of them.
        return new List<DependencyGroup>
        {
            new(LocalizedText.Get(-1439109663), connectors.Where(b => b.IsShared).ToList()),
            new(LocalizedText.Get(-1439109644), connectors.Where(b => !b.IsShared).ToList())
        };
    }
    protected override List<DependencyGroup> GetPathDependencies() => [new DependencyGroup(Morph.Engine.ModelDependencies.GetPathsForTable(new Morph.Engine.Model(Morph.Global.Module), Table))];
    protected override List<DependencyGroup> GetExternalProgramDependencies() => [new DependencyGroup(Morph.Engine.ModelDependencies.GetExternalProgramsForTable(new Morph.Engine.Model(Morph.Global.Module), Table))];
    /// <summary>
    /// GetDependentOnTables takes only the table, while GetDependentTables is scoped to the table's
    /// own module. Reading Table.Module means Table has to be set here.
    /// </summary>
    protected override List<DependencyGroup> GetTableDependencyGroups() => new List<DependencyGroup>
    {
        new(LocalizedText.Get(-1439109691), Morph.Engine.ModelDependencies.GetDependentOnTables(Table)),
        new(LocalizedText.Get(-1439109311), Morph.Engine.ModelDependencies.GetDependentTables(Table.Module, Table))
    };
    protected override string GetDisplayName() => LocalizedText.Get(-1439109213);
}
