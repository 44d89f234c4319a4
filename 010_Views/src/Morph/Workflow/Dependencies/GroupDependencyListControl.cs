/*
 * Provides the dependency list for action groups: the tooltip names the group in double quotes,
 * and opening an entry selects that group in the work area's module diagram. Entries that are not
 * GroupDependency get an empty tooltip and are ignored when opened.
 */
using Morph.CSContracts.ModelDependencies;
using Morph.CSContracts.Util;

namespace Morph.Workflow.Dependencies
{
    internal class GroupDependencyListControl : ContentHostControl
    {
        public GroupDependencyListControl()
        {
        }

        protected override string GetOpenToolTip(ModelDependency dependency)
        {
            if (dependency is GroupDependency groupDependency)
            {
                return GetLocalizedFormat("Open action group {0}", groupDependency.Group.Name.InDoubleQuotes());
            }

            return string.Empty;
        }

        protected override void Open(ModelDependency dependency)
        {
            if (dependency is GroupDependency groupDependency)
            {
                // Opening only changes the diagram's selected group and shows no separate window.
                GetWorkArea().ModuleDiagram.SelectedGroup = groupDependency.Group;
            }
        }

        protected override string NoItemsMessage => GetLocalizedFormat("'{0}' is not placed in an ActionGroup.", GetStatusText());
    }
}
