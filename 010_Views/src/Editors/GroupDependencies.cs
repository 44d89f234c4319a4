/*
 * Builds the dependency lists shown for one group. The constructor registers five dependency
 * types, and each Collect override returns one or two DependencyGroup entries for its type, taken
 * from Morph.Engine.ModelDependencies queries on the group stored through SetGroup. SetGroup has
 * to be called before any collector runs: every collector reads GetGroup, and
 * CollectGroupDependencies reads the group's Module, so a null group fails there. Call, connector,
 * path and external-program lookups each build a new Model over Morph.Global.Module on every call.
 */
using System.Collections.Generic;
using System.Linq;
using Morph.CSContracts;
using Morph.CSContracts.ModelDependencies;

namespace Editors
{
    /// <summary>
    /// Provides dependency information about a group.
    /// </summary>
    internal sealed class GroupDependencies : TableDependenciesBase
    {
        private Morph.CSContracts.Group group;
        /// <summary>
        /// Initializes a new instance of the <see cref="GroupDependencies"/> class.
        /// </summary>
        public GroupDependencies()
        {
            this.SetDependencyTypes(new Morph.CSContracts.DependencyType[] { Morph.CSContracts.DependencyType.DependentOnCallPackages, Morph.CSContracts.DependencyType.DependentOnConnectors, Morph.CSContracts.DependencyType.DependentOnPaths, Morph.CSContracts.DependencyType.DependentOnExternalPrograms, Morph.CSContracts.DependencyType.DependentOnGroups });
        }
        /// <summary>
        /// Gets the Group for which dependency information is to be displayed.
        /// </summary>
        public Morph.CSContracts.Group GetGroup()
        {
            return this.group;
        }
        public void SetGroup(Morph.CSContracts.Group group)
        {
            this.group = group;
        }
        protected override System.Collections.Generic.List<DependencyGroup> CollectCallDependencies()
        {
            // A single unlabelled group holds every call dependency, so a group can be built with
            // or without a label.
            return new System.Collections.Generic.List<DependencyGroup> { new DependencyGroup(Morph.Engine.ModelDependencies.GetCallsForGroup(new Morph.Engine.Model(Morph.Global.Module), this.GetGroup())) };
        }
        protected override System.Collections.Generic.List<DependencyGroup> CollectConnectorDependencies()
        {
            // Connector lookups also need the connector collection from the repository manager,
            // which is passed in next to the model.
            Morph.CSContracts.ModelDependencies.ConnectorDependency[] dependencies = Morph.Engine.ModelDependencies.GetConnectorsForGroup(Morph.DataConnectors.DataConnectorRepositoryManager.SafeGetDataConnectorCollection(), new Morph.Engine.Model(Morph.Global.Module), this.GetGroup());
            // Connectors are split by IsShared into two labelled groups, shared first. An entry
            // goes into the first group only when IsShared equals true, and into the second only
            // when it equals false.
            DependencyGroup itemsDependentsSource = new DependencyGroup("Group_Dependency_ItemDependent_GroupShared", dependencies.Where(d => d.IsShared == true).ToList());
            DependencyGroup sectionDependentsSource = new DependencyGroup("Group_Dependency_ItemDependent_GroupNotShared", dependencies.Where(d => d.IsShared == false).ToList());
            return new System.Collections.Generic.List<DependencyGroup> { itemsDependentsSource, sectionDependentsSource };
        }
        protected override System.Collections.Generic.List<DependencyGroup> CollectPathDependencies()
        {
            return new System.Collections.Generic.List<DependencyGroup> { new DependencyGroup(Morph.Engine.ModelDependencies.GetPathsForGroup(new Morph.Engine.Model(Morph.Global.Module), this.GetGroup())) };
        }
        protected override System.Collections.Generic.List<DependencyGroup> CollectExternalProgramDependencies()
        {
            return new System.Collections.Generic.List<DependencyGroup> { new DependencyGroup(Morph.Engine.ModelDependencies.GetExternalProgramsForGroup(new Morph.Engine.Model(Morph.Global.Module), this.GetGroup())) };
        }
        protected override System.Collections.Generic.List<DependencyGroup> CollectGroupDependencies()
        {
            // The first list holds the groups this group depends on.
            DependencyGroup dependentOnSource = new DependencyGroup("Group_Dependency_GroupDependentOnLabel", Morph.Engine.ModelDependencies.GetDependentOnGroups(this.GetGroup()));
            // The second list holds the groups that depend on this one. It is searched within the
            // group's own Module, not the global module used by the other collectors.
            DependencyGroup groupsDependentsSource = new DependencyGroup("Group_Dependency_GroupDependent", Morph.Engine.ModelDependencies.GetDependentGroups(this.GetGroup().Module, this.GetGroup()));
            return new System.Collections.Generic.List<DependencyGroup> { dependentOnSource, groupsDependentsSource };
        }
        protected override string ReportName
        {
            get { return "Group_Dependency_ReportName"; }
        }
    }
}
