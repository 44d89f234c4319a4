/*
 * Lists a module's group dependencies. Opening one selects its group in the module diagram rather
 * than opening another document.
 */
using Morph.CSContracts.ModelDependencies;
using Morph.CSContracts.Util;

namespace Morph.Controls.Dependencies
{
    internal class GroupDependencyListControl : DependencyListControlBase
    {
        public GroupDependencyListControl()
        {
        }

        /// <summary>
        /// Non-group dependencies get an empty tooltip.
        /// </summary>
        protected override string GetOpenToolTip(DependencyBase dependency)
        {
            var groupDependency = dependency as GroupDependency;
            if (groupDependency != null)
                return string.Format("Goes to {0}", groupDependency.Group.Name.InDoubleQuotes());
            return string.Empty;
        }

        protected override void Open(DependencyBase dependency)
        {
            var groupDependency = dependency as GroupDependency;
            if (groupDependency != null)
                Model.ModuleDiagram.SelectedGroup = groupDependency.Group;
        }

        /// <summary>
        /// Shown when the list is empty, with the module's full name on its own line.
        /// </summary>
        protected override string NoItemsMessage
        {
            get { return $"{Model.Module.FullName}" + StringUtil.NewLine + "has no group dependencies"; }
        }
    }
}
