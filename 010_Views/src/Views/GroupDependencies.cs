/*
 * Supplies one group's dependency lists to the shared dependency editor. The constructor registers
 * five dependency types, SetTargetGroup stores the group, and each Load override asks
 * ModelDependencies for that group's items and wraps them in NamedItemList sections. Most lookups
 * run against a new Model built over Global.Module. Connector and group lookups return two labeled
 * sections each, and the others return one untitled section. The group must be set before any Load
 * method runs.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Morph;
using Morph.CSContracts;
using Morph.CSContracts.ModelDependencies;
using Morph.CSContracts.Util;
using Morph.DataConnectors;
using Morph.Engine;
using CoreGroup = Morph.CSContracts.Group;

namespace Views
{
    /// <summary>
    /// Dependency view for a <c>Group</c>.
    /// </summary>
    internal sealed class GroupDependencies : DependencyEditorBase
    {
        #region CONSTRUCTORS

        /// <summary>
        /// Standard constructor.
        /// </summary>
        public GroupDependencies()
        {
            // Each registered type has a matching Load override below.
            FillTypes(new[] { DependencyType.Call,
                              DependencyType.Connector,
                              DependencyType.Path,
                              DependencyType.Program,
                              DependencyType.Group });
        }

        #endregion

        #region PROPERTIES

        /// <summary>
        /// Group
        /// </summary>
        private CoreGroup _group;

        /// <summary>
        /// Return the group whose dependencies are shown.
        /// </summary>
        public CoreGroup GetTargetGroup()
        {
            // Returns null until SetTargetGroup has run.
            return _group;
        }

        /// <summary>
        /// Set the group whose dependencies are shown.
        /// </summary>
        public void SetTargetGroup(CoreGroup group)
        {
            // Only keeps the reference, so the lists are built later, when a Load method runs.
            _group = group;
        }

        #endregion

        #region PUBLIC METHODS

        /// <inheritdoc />
        protected override List<NamedItemList> LoadCallDependencies()
        {
            // Calls come back as a single section with no title.
            return new List<NamedItemList>
            {
                new NamedItemList(ModelDependencies.GetCallsForGroup(new Model(Global.Module), GetTargetGroup()))
            };
        }

        /// <inheritdoc />
        protected override List<NamedItemList> LoadConnectorDependencies()
        {
            // Connector lookup needs the connector collection as well as a Model over the current
            // module.
            var connectors = ModelDependencies.GetConnectorsForGroup(DataConnectorRepositoryManager.SafeGetDataConnectorCollection(), 
                                                                     new Model(Global.Module), 
                                                                     GetTargetGroup());

            // Splitting on IsShared puts each connector in exactly one section. For example, 3
            // shared and 2 unshared connectors give sections of 3 and 2.
            var uiShared      = new NamedItemList(LabelResources.Depends_On_Shared_Connector, connectors.Where(c => c.IsShared).ToList());
            var uiationNamed = new NamedItemList(LabelResources.Depends_On_Connector,        connectors.Where(c => !c.IsShared).ToList());

            // The shared section comes first in the returned order.
            return new List<NamedItemList>
            {
                uiShared,
                uiationNamed
            };
        }

        /// <inheritdoc />
        protected override List<NamedItemList> LoadPathDependencies()
        {
            // Paths come back as one untitled section.
            return new List<NamedItemList>
            {
                new NamedItemList(ModelDependencies.GetPathsForGroup(new Model(Global.Module), GetTargetGroup()))
            };
        }

        /// <inheritdoc />
        protected override List<NamedItemList> LoadProgramDependencies()
        {
            // External programs come back as one untitled section.
            return new List<NamedItemList>
            {
                new NamedItemList(ModelDependencies.GetExternalProgramsForGroup(new Model(Global.Module), GetTargetGroup()))
            };
        }

        /// <inheritdoc />
        protected override List<NamedItemList> LoadGroupDependencies()
        {
            // GetDependentOnGroups takes only the group, while the next call also needs the
            // group's Module.
            var uiProcessesDependentOn = new NamedItemList(LabelResources.Output_Dependent_Processes, ModelDependencies.GetDependentOnGroups(GetTargetGroup()));
            // Reading Module throws a NullReferenceException if SetTargetGroup was never called.
            var uiThisDependsOn        = new NamedItemList(LabelResources.Output_Used_By_Processes,   ModelDependencies.GetDependentGroups(GetTargetGroup().Module, GetTargetGroup()));
            
            // The section built with GetDependentOnGroups is listed before the one built with
            // GetDependentGroups.
            return new List<NamedItemList>
            {
                uiProcessesDependentOn,
                uiThisDependsOn,
            };
        }

        /// <summary>
        /// Return the label naming what this group depends on.
        /// </summary>
        protected override string GetDependencyKey()
        {
            return LabelResources.Output_This_Group_Depends_On;
        }


        #endregion
    }
}
