/*
 * Supplies TableDependenciesBase with the dependency groups of one Table: calls, data connectors,
 * paths, external programs and related tables. SetTable must run before any group is requested,
 * since every override reads the table through GetTable. The call, connector, path and
 * external-program overrides each build a fresh Morph.Engine.Model over Morph.Global.Module. They
 * then ask Morph.Engine.ModelDependencies for the table's entries and wrap the results in
 * DependencyGroup lists.
 */
using Morph.CSContracts;
using static Morph.CSContracts.Constants;
using Morph.CSContracts.ModelDependencies;
using Morph.DataConnectors;
using Morph.DataConnectors.Extentions;
using System.Collections.Generic;
using System.Linq;

namespace Editors
{
    internal sealed class TableDependencies : TableDependenciesBase
    {
        /// <summary>
        /// Stays null until SetTable is called.
        /// </summary>
        private Table _table;
        //---------------------------------------------------------------------------------------------
        public TableDependencies()
        {
            // Registers five dependency types with the base class through
            // SetDependencyTypeSupport.
            this.SetDependencyTypeSupport(DependencyType.Call,
                                          DependencyType.Measure,
                                          DependencyType.ExternalProgram,
                                          DependencyType.Path,
                                          DependencyType.DataConnector);
        }
        //---------------------------------------------------------------------------------------------
        public Table GetTable()
        {
            return this._table;
        }
        //---------------------------------------------------------------------------------------------
        public void SetTable(Table table)
        {
            this._table = table;
        }
        //---------------------------------------------------------------------------------------------
        protected override List<DependencyGroup> GetCallsCalType()
        {
            // One group holding every call that ModelDependencies finds for the table.
            return new List<DependencyGroup>()
            {
                 new DependencyGroup(Morph.Engine.ModelDependencies.GetCallsForTable(new Morph.Engine.Model(Morph.Global.Module), this.GetTable()))
            };
        }
        //---------------------------------------------------------------------------------------------
        protected override List<DependencyGroup> GetConnectorsCallType()
        {
            // Connectors are drawn from the collection that
            // DataConnectorRepositoryManager.SafeGetDataConnectorCollection returns, filtered to
            // the table by GetConnectorsForTable.
            var connectors = Morph.Engine.ModelDependencies.GetConnectorsForTable(DataConnectorRepositoryManager.SafeGetDataConnectorCollection(), new Morph.Engine.Model(Morph.Global.Module), this.GetTable());
            // Splits the connectors by IsShared into two groups, shared first. Each connector
            // lands in exactly one of them, so the two counts add up to the total.
            DependencyGroup shared = new DependencyGroup(CoreConstants.shared, connectors.Where((d) => d.IsShared).ToList());
            DependencyGroup unshared = new DependencyGroup(CoreConstants.unshared, connectors.Where((d) => !d.IsShared).ToList());
            return new List<DependencyGroup>()
            {
                 shared,
                 unshared
            };
        }
        //---------------------------------------------------------------------------------------------
        protected override List<DependencyGroup> GetPathDependencies()
        {
            // One group holding every path found for the table.
            return new List<DependencyGroup>()
            {
                 new DependencyGroup(Morph.Engine.ModelDependencies.GetPathsForTable(new Morph.Engine.Model(Morph.Global.Module), this.GetTable()))
            };
        }
        //---------------------------------------------------------------------------------------------
        protected override List<DependencyGroup> GetExternalProgramDependencies()
        {
            // One group holding every external program found for the table.
            return new List<DependencyGroup>()
            {
                 new DependencyGroup(Morph.Engine.ModelDependencies.GetExternalProgramsForTable(new Morph.Engine.Model(Morph.Global.Module), this.GetTable()))
            };
        }
        //---------------------------------------------------------------------------------------------
        protected override List<DependencyGroup> GetDependentsCallType()
        {
            // Tables this one depends on come first. Dependent tables are looked up within the
            // table's own Module, not in a Model built over Morph.Global.Module.
            DependencyGroup dependentOn = new DependencyGroup(CoreConstants.dependentontables, Morph.Engine.ModelDependencies.GetDependentOnTables(this.GetTable()));
            DependencyGroup dependent = new DependencyGroup(CoreConstants.dependenttables, Morph.Engine.ModelDependencies.GetDependentTables(this.GetTable().Module, this.GetTable()));
            return new List<DependencyGroup>()
            {
                 dependentOn,
                 dependent
            };
        }
        //---------------------------------------------------------------------------------------------
        protected override string AllowClientProgressRestoreExtension
        {
            get
            {
                // Returns the table-specific key defined on TableExtentions.
                return TableExtentions.AllowClientProgressRestoreExtension;
            }
        }
        //---------------------------------------------------------------------------------------------
    }
}
