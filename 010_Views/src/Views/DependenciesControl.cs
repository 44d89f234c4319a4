#nullable enable

using System.Linq;
using System.Collections.Generic;

using Morph.CSContracts;
using Morph.Engine;
using Morph.DataConnectors;
using Morph.CSContracts.ModelDependencies;

namespace Views
{
    /// <summary>
    /// Dependency editor for the open module (the dependencies tab of the module overview): the calls,
    /// connectors, files/folders and programs of the whole module, as TableDependencies and
    /// GroupDependencies list them for one table or group.
    /// </summary>
    internal sealed class DependenciesControl : DependencyEditorBase
    {
        public DependenciesControl()
        {
            FillTypes(new DependencyType[]
            {
                DependencyType.Call,
                DependencyType.Connector,
                DependencyType.Path,
                DependencyType.Program
            });
        }

        /// <summary>
        /// Reloads the lists from the module as it is now (the module overview calls it when its
        /// dependencies tab is shown).
        /// </summary>
        public void UpdateDependencies() => LoadDependencies();

        protected override List<NamedItemList> LoadCallDependencies()
        {
            return new List<NamedItemList>()
            {
                new NamedItemList(ModelDependencies.GetCallsForModule(new Model(Morph.Global.Module), Morph.Global.Module))
            };
        }

        protected override List<NamedItemList> LoadConnectorDependencies()
        {
            var cons = ModelDependencies.GetConnectorsForModule(DataConnectorRepositoryManager.SafeGetDataConnectorCollection(), new Model(Morph.Global.Module), Morph.Global.Module);

            var sharedCons = new NamedItemList("Shared connectors", cons.Where(x => x.IsShared).ToList());
            var specificCons = new NamedItemList("Specific connectors", cons.Where(x => x.IsShared == false).ToList());

            return new List<NamedItemList>() { sharedCons, specificCons };
        }

        protected override List<NamedItemList> LoadPathDependencies()
        {
            return new List<NamedItemList>()
            {
                new NamedItemList(ModelDependencies.GetPathsForModule(new Model(Morph.Global.Module), Morph.Global.Module))
            };
        }

        protected override List<NamedItemList> LoadProgramDependencies()
        {
            return new List<NamedItemList>()
            {
                new NamedItemList(ModelDependencies.GetExternalProgramsForModule(new Model(Morph.Global.Module), Morph.Global.Module))
            };
        }

        protected override string GetDependencyKey()
        {
            return "Module dependencies";
        }
    }
}
