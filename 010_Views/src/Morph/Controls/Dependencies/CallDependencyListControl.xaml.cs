/*
 * Lists a module's call dependencies and opens the one chosen. A dependency on a project opens
 * that project in a new application instance; any other call target is opened as a module in the
 * running workflow app. Both openers are static so other controls can use them, and they report
 * failures in a message box.
 */
using System;
using System.Windows;
using Morph.CSContracts;
using Morph.CSContracts.ModelDependencies;
using Morph.CSContracts.Util;

namespace Morph.Controls.Dependencies
{
    internal class CallDependencyListControl : DependencyListControlBase
    {
        public CallDependencyListControl()
        {
        }

        /// <summary>
        /// Non-call dependencies get an empty tooltip. The wording follows the same
        /// project-or-module split as Open.
        /// </summary>
        protected override string GetOpenToolTip(DependencyBase dependency)
        {
            var callDependency = dependency as CallDependency;
            if (callDependency != null)
                return callDependency.CallableUnitDefinition.Type == CallableUnitType.Project
                    ? string.Format("Opens {0}", callDependency.FullName)
                    : string.Format("Goes to {0}", callDependency.FullName);
            return string.Empty;
        }

        /// <summary>
        /// The dependency's full name serves as the project file name or as the module name,
        /// depending on the callable unit type.
        /// </summary>
        protected override void Open(DependencyBase dependency)
        {
            var callDependency = dependency as CallDependency;
            if (callDependency != null)
                if (callDependency.CallableUnitDefinition.Type == CallableUnitType.Project)
                    OpenProject(callDependency.FullName, Model.Project, this);
                else
                    OpenModule(callDependency.FullName, this);
        }

        protected override string NoItemsMessage
        {
            get { return $"{Model.Module.FullName}" + StringUtil.NewLine + "has no call dependencies"; }
        }

        /// <summary>
        /// A relative file name is resolved against the current project's file path before opening.
        /// Any exception, including one from resolving the path, is shown with the given owner.
        /// </summary>
        public static void OpenProject(string fileName, Project proj, DependencyObject messageBoxOwner)
        {
            try
            {
                if (FileSystemUtil.IsRelativePath(fileName))
                    fileName = ContractsUtil.GetFullPath(fileName, proj.FilePath);
                Global.OpenProjectInNewInstance(fileName, null);
            }
            catch (Exception exc)
            {
                MessageDisplay.ShowExceptionMessageBox("Project could not be opened: " + exc.Message, messageBoxOwner);
            }
        }

        /// <summary>
        /// The workflow app control is reached through Global, so no model state of this list is
        /// needed.
        /// </summary>
        public static void OpenModule(string moduleName, DependencyObject messageBoxOwner)
        {
            try
            {
                Global.WorkflowAppControl.OpenModule(moduleName, null);
            }
            catch (Exception exc)
            {
                MessageDisplay.ShowExceptionMessageBox("Module could not be opened: " + exc.Message, messageBoxOwner);
            }
        }
    }
}
