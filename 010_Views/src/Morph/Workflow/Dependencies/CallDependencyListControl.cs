using System;
using System.Windows;
using Morph.CSContracts;
using Morph.CSContracts.ModelDependencies;
using Morph.CSContracts.Util;

namespace Morph.Workflow.Dependencies
{
    /// <summary>
    /// Call dependency list control
    /// </summary>
    internal class CallDependencyListControl : ContentHostControl
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public CallDependencyListControl()
        {
        }

        #region protected methods

        protected override string GetOpenToolTip(ModelDependency dependency)
        {
            var cd = dependency as CallDependency;

            if (cd != null)
            {
                // The text depends only on the callable unit's type. Anything other than a
                // CallDependency gets an empty tooltip.
                return (cd.CallableUnitDefinition.Type != CallableUnitType.Workflow)
                    ? GetLocalizedFormat("Open {0} workflow", cd.FullName)
                    : GetLocalizedFormat("Open {0} project", cd.FullName);
            }

            // Should not get here
            return string.Empty;
        }

        /// <summary>
        /// Open the project if the callable unit is a workflow,
        /// otherwise open the module.
        /// </summary>
        protected override void Open(ModelDependency dependency)
        {
            var cd = dependency as CallDependency;

            if (cd != null)
            {
                // A workflow callee opens as a project in a new application instance. Any other
                // callable unit opens as a module in this instance.
                if (cd.CallableUnitDefinition.Type == CallableUnitType.Workflow)
                {
                    OpenProject(cd.FullName, GetWorkArea().Project, this);
                }
                else
                {
                    OpenModule(cd.FullName, this);
                }
            }
        }

        protected override string NoItemsMessage => GetLocalizedFormat("No calls to {0}", GetStatusText());

        #endregion

        /// <summary>
        /// Open the project with filename provided into a new GUI instance
        /// </summary>
        /// <param name="fileName">the project's full path location</param>
        /// <param name="proj">The current project.</param>
        /// <param name="messageBoxOwner">The owner of the error message box.</param>
        public static void OpenProject(string fileName, Project proj, DependencyObject messageBoxOwner)
        {
            // Errors are reported in a message box owned by messageBoxOwner and are not rethrown
            // to the caller.
            try
            {
                // If relative path then set full path by combining calling process with relative path
                if (FileSystemUtil.IsRelativePath(fileName))
                {
                    // A relative path is resolved against the current project's file path, so the
                    // callee is found next to the calling project.
                    fileName = fileName.GetFullPath(proj.FilePath);
                }

                Global.OpenProjectInNewInstance(fileName, null);
            }
            catch (Exception ex)
            {
                MessageDialogs.ShowError("Error opening call dependee.\r\n" + ex.Message, messageBoxOwner);
            }
        }

        /// <summary>
        /// Open the module with the name provided.
        /// </summary>
        /// <param name="moduleName">the module's name</param>
        /// <param name="messageBoxOwner">The owner of the error message box.</param>
        public static void OpenModule(string moduleName, DependencyObject messageBoxOwner)
        {
            // Any exception from opening the module is shown to the user instead of propagating.
            try
            {
                // now open the module
                Global.WorkflowAppControl.OpenModule(moduleName, null);
            }
            catch (Exception ex)
            {
                MessageDialogs.ShowError("Error opening module.\r\n" + ex.Message, messageBoxOwner);
            }
        }
    }
}
