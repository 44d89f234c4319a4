/*
 * Supplies the current module's dependencies to a dependency editor in four kinds: calls, data
 * connectors, paths and external programs. The constructor registers these kinds with FillTypes,
 * and the matching Load overrides produce the lists. Each override builds a new Model from
 * Global.Module and queries the engine's ModelDependencies for its kind. Connector dependencies
 * are split into a Settings group and an Instances group, while every other kind returns a single
 * group.
 */
#pragma warning disable 1591

namespace Views
{
    /// <summary>
    /// FileListSharePointFolder
    /// </summary>
    internal sealed class FileListSharePointFolder : global::DependencyEditorBase
    {
        public FileListSharePointFolder()
        {
            // Registers the four dependency types this editor offers. Each type has a matching
            // Load override below.
            this.FillTypes(new global::Morph.CSContracts.DependencyType[] {
                    global::Morph.CSContracts.DependencyType.Calls,
                    global::Morph.CSContracts.DependencyType.DataConnectors,
                    global::Morph.CSContracts.DependencyType.Paths,
                    global::Morph.CSContracts.DependencyType.Programs
                });
        }

        #region Methods
        
        /// <summary>
        /// Process model dependencies that are modules.
        /// </summary>
        /// <returns>The module model dependencies for this module.</returns>
        protected override global::System.Collections.Generic.List<global::NamedItemList> LoadCallDependencies() {
            return new global::System.Collections.Generic.List<global::NamedItemList>() {
                    // Calls form one group; the NamedItemList is built from the engine result
                    // without a group name.
                    new global::NamedItemList(global::Morph.Engine.ModelDependencies.GetCallsForModule(new global::Morph.Engine.Model(global::Morph.Global.Module), global::Morph.Global.Module))
                };
        }
        
        /// <summary>
        /// Process data connector dependencies.
        /// </summary>
        /// <returns>The data connector dependencies for this module.</returns>
        protected override global::System.Collections.Generic.List<global::NamedItemList> LoadConnectorDependencies() {
            // Gets the connector collection from the repository manager and resolves this module's
            // connector dependencies against it.
            global::Morph.CSContracts.ModelDependencies.ConnectorDependency[] connectorDependencies = global::Morph.Engine.ModelDependencies.GetConnectorsForModule(global::Morph.DataConnectors.DataConnectorRepositoryManager.SafeGetDataConnectorCollection(), new global::Morph.Engine.Model(global::Morph.Global.Module), global::Morph.Global.Module);
            // Shared dependencies go under Settings and the rest go under Instances. The two
            // filters cover each dependency exactly once, and both groups are returned even when
            // empty.
            global::NamedItemList settings = new global::NamedItemList("Settings", global::System.Linq.Enumerable.ToList(global::System.Linq.Enumerable.Where(connectorDependencies, c => c.IsShared)));
            global::NamedItemList instances = new global::NamedItemList("Instances", global::System.Linq.Enumerable.ToList(global::System.Linq.Enumerable.Where(connectorDependencies, c => !c.IsShared)));
            return new global::System.Collections.Generic.List<global::NamedItemList>() {
                    settings,
                    instances
                };
        }
        
        /// <summary>
        /// Process path model dependencies.
        /// </summary>
        /// <returns>The path model dependencies for this module.</returns>
        protected override global::System.Collections.Generic.List<global::NamedItemList> LoadPathDependencies() {
            return new global::System.Collections.Generic.List<global::NamedItemList>() {
                    // Paths form one group, built like the call dependencies.
                    new global::NamedItemList(global::Morph.Engine.ModelDependencies.GetPathsForModule(new global::Morph.Engine.Model(global::Morph.Global.Module), global::Morph.Global.Module))
                };
        }
        
        /// <summary>
        /// Process external program dependencies.
        /// </summary>
        /// <returns>The external program dependencies for this module.</returns>
        protected override global::System.Collections.Generic.List<global::NamedItemList> LoadProgramDependencies() {
            return new global::System.Collections.Generic.List<global::NamedItemList>() {
                    // External programs form one group, built the same way.
                    new global::NamedItemList(global::Morph.Engine.ModelDependencies.GetExternalProgramsForModule(new global::Morph.Engine.Model(global::Morph.Global.Module), global::Morph.Global.Module))
                };
        }

        /// <summary>
        /// Returns the key of these dependencies.
        /// </summary>
        protected override string GetDependencyKey() {
            // The key is read from the resource strings by numeric id.
            return global::ResourceStrings.ResolveString(548429160);
        }
        #endregion
    }
}
#pragma warning restore 1591
