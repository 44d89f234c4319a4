/*
 * Collects the dependencies of the current global module for a report, one list of groups per
 * kind: calls, connectors, paths and external programs. Each override builds a new Model from
 * Morph.Global.Module and asks ModelDependencies for one kind of dependency, then wraps the result
 * in DependencyGroup objects. No state is kept between calls, so every call reflects the module as
 * it is at that moment. The constructor hands the four dependency types to the base class.
 */
namespace Editors
{
    internal sealed class DependencyReportProvider : DependencyReportBase
    {
        public DependencyReportProvider()
            : base()
        {
            // The array holds the same four kinds that the group methods below produce, one method
            // per kind.
            this.kyh(new Morph.CSContracts.DependencyType[] {
                Morph.CSContracts.DependencyType.Calls, 
                Morph.CSContracts.DependencyType.Connectors, 
                Morph.CSContracts.DependencyType.Paths, 
                Morph.CSContracts.DependencyType.ExternalPrograms
            });
        }

        /// <summary>
        /// Returns a single unnamed group holding every call found for the module.
        /// </summary>
        protected override System.Collections.Generic.List<DependencyGroup> __n054afde662248eef5ab984a2() {
            return new System.Collections.Generic.List<DependencyGroup>()
            { 
                new DependencyGroup((System.Collections.IList)Morph.Engine.ModelDependencies.GetCallsForModule(new Morph.Engine.Model(Morph.Global.Module), Morph.Global.Module))
            };
        }

        protected override System.Collections.Generic.List<DependencyGroup> __n86937de339f02acad47ff28f() {
            // Connectors are fetched once and the array is then filtered twice on IsShared, so
            // each connector lands in exactly one group. For example, three connectors flagged
            // true, false, true give two in the first group and one in the second.
            Morph.CSContracts.ModelDependencies.ConnectorDependency[] connectors = Morph.Engine.ModelDependencies.GetConnectorsForModule(Morph.DataConnectors.DataConnectorRepositoryManager.SafeGetDataConnectorCollection(), new Morph.Engine.Model(Morph.Global.Module), Morph.Global.Module);
            DependencyGroup sharedGroup = new DependencyGroup(LocalizedStrings.mal(977435285), (System.Collections.IList)System.Linq.Enumerable.ToList<Morph.CSContracts.ModelDependencies.ConnectorDependency>(System.Linq.Enumerable.Where<Morph.CSContracts.ModelDependencies.ConnectorDependency>((System.Collections.Generic.IEnumerable<Morph.CSContracts.ModelDependencies.ConnectorDependency>)connectors, (System.Func<Morph.CSContracts.ModelDependencies.ConnectorDependency, bool>)delegate (Morph.CSContracts.ModelDependencies.ConnectorDependency d) {
                    return d.IsShared;
                })));
            DependencyGroup notSharedGroup = new DependencyGroup(LocalizedStrings.mal(977435264), (System.Collections.IList)System.Linq.Enumerable.ToList<Morph.CSContracts.ModelDependencies.ConnectorDependency>(System.Linq.Enumerable.Where<Morph.CSContracts.ModelDependencies.ConnectorDependency>((System.Collections.Generic.IEnumerable<Morph.CSContracts.ModelDependencies.ConnectorDependency>)connectors, (System.Func<Morph.CSContracts.ModelDependencies.ConnectorDependency, bool>)delegate (Morph.CSContracts.ModelDependencies.ConnectorDependency d) {
                    return !d.IsShared;
                })));
            // The shared group comes first, and both groups are returned even when one of them is
            // empty.
            return new System.Collections.Generic.List<DependencyGroup>() { sharedGroup, notSharedGroup };
        }

        /// <summary>
        /// Uses the same single-group pattern as the calls method, here for paths.
        /// </summary>
        protected override System.Collections.Generic.List<DependencyGroup> GetPathGroups() {
            return new System.Collections.Generic.List<DependencyGroup>()
            { 
                new DependencyGroup((System.Collections.IList)Morph.Engine.ModelDependencies.GetPathsForModule(new Morph.Engine.Model(Morph.Global.Module), Morph.Global.Module))
            };
        }

        /// <summary>
        /// Uses the same single-group pattern, here for external programs.
        /// </summary>
        protected override System.Collections.Generic.List<DependencyGroup> GetExternalProgramGroups() {
            return new System.Collections.Generic.List<DependencyGroup>()
            { 
                new DependencyGroup((System.Collections.IList)Morph.Engine.ModelDependencies.GetExternalProgramsForModule(new Morph.Engine.Model(Morph.Global.Module), Morph.Global.Module))
            };
        }

        /// <summary>
        /// Overrides a string member of the base class and returns text from the localized string
        /// table.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        protected override string __n6f08064c830add5374e657c9() {
            return LocalizedStrings.mal(977435119);
        }
    }
}
