/*
 * Supplies the dependency editor with the items related to one table, grouped into named lists for
 * five dependency kinds. The constructor registers these kinds with the base class. Each Load
 * override answers one kind and reads the Table property, so Table needs to be set before any of
 * them runs. Calls, connectors, paths and programs are looked up against a new Model built over
 * the global module, while table dependencies use the table alone or the table's own module.
 */
#nullable enable

using System.Linq;
using System.Collections.Generic;

using Morph.CSContracts;
using Morph.Engine;
using Morph.DataConnectors;
using Morph.CSContracts.ModelDependencies;

namespace Views
{
    internal sealed class TableDependencies : DependencyEditorBase
    {
        public TableDependencies()
        {
            // We are only dealing with tables here
            FillTypes(new DependencyType[]
            {
                        DependencyType.Call,
                        DependencyType.Connector,
                        DependencyType.Path,
                        DependencyType.Program,
                        DependencyType.Table
            });
        }

        /// <summary>
        /// Table whose dependencies are listed; each Load method reads it when it runs, and
        /// LoadTableDependencies dereferences it through Table.Module, so it cannot be null there.
        /// </summary>
        public Morph.CSContracts.Table Table
        {
            get;
            set;
        }

        protected override List<NamedItemList> LoadCallDependencies()
        {
            // The single-group loaders each wrap their lookup result in one NamedItemList created
            // without a title.
            return new List<NamedItemList>()
            {
                new NamedItemList(ModelDependencies.GetCallsForTable(new Morph.Engine.Model(Morph.Global.Module), Table))
            };
        }

        protected override List<NamedItemList> LoadConnectorDependencies()
        {
            // Connectors come from the repository's collection together with the model, then are
            // split by IsShared into two groups. Each connector lands in exactly one group, and
            // both groups are returned even when one is empty.
            var cons = ModelDependencies.GetConnectorsForTable(DataConnectorRepositoryManager.SafeGetDataConnectorCollection(), new Morph.Engine.Model(Morph.Global.Module), Table);

            var sharedCons = new NamedItemList("Shared connectors", cons.Where(x => x.IsShared).ToList());
            var specificCons = new NamedItemList("Specific connectors", cons.Where(x => x.IsShared == false).ToList());

            return new List<NamedItemList>() { sharedCons, specificCons };
        }

        protected override List<NamedItemList> LoadPathDependencies()
        {
            return new List<NamedItemList>()
            {
                new NamedItemList(ModelDependencies.GetPathsForTable(new Morph.Engine.Model(Morph.Global.Module), Table))
            };
        }

        protected override List<NamedItemList> LoadProgramDependencies()
        {
            return new List<NamedItemList>()
            {
                new NamedItemList(ModelDependencies.GetExternalProgramsForTable(new Morph.Engine.Model(Morph.Global.Module), Table))
            };
        }

        protected override List<NamedItemList> LoadTableDependencies()
        {
            // The first group lists tables this table depends on; the second lists tables in the
            // table's own module that depend on it.
            var depOn = new NamedItemList("Table has dependencies on", ModelDependencies.GetDependentOnTables(Table));
            var otherDeps = new NamedItemList("Tables are dependent on this table", ModelDependencies.GetDependentTables(Table.Module, Table));

            return new List<NamedItemList>() { depOn, otherDeps };
        }

        protected override string GetDependencyKey()
        {
            return "Table dependencies";
        }
    }
}
