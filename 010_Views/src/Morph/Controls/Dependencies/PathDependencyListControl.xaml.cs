/*
 * Lists a module's path dependencies and opens the chosen file or folder through the shell. The
 * absolute path is preferred; otherwise the configured path is resolved against the project file.
 * Errors go to a message box.
 */
using System;
using System.Diagnostics;
using System.Windows;
using Morph.CSContracts;
using Morph.CSContracts.ModelDependencies;
using Morph.CSContracts.Util;

namespace Morph.Controls.Dependencies
{
    internal class PathDependencyListControl : DependencyListControlBase
    {
        public PathDependencyListControl()
        {
        }

        /// <summary>
        /// The tooltip shows the absolute path when it is known. Otherwise it shows the configured
        /// path as written, which may be relative.
        /// </summary>
        protected override string GetOpenToolTip(DependencyBase dependency)
        {
            var pathDependency = dependency as PathDependency;
            if (pathDependency != null)
            {
                var path = string.IsNullOrEmpty(pathDependency.PathInfo.AbsolutePath)
                    ? pathDependency.PathInfo.FirstPartDefinition.ConfigPath
                    : pathDependency.PathInfo.AbsolutePath;
                return pathDependency.PathInfo.IsFolder
                    ? string.Format("Opens {0} in Windows Explorer", path.InDoubleQuotes())
                    : string.Format("Opens {0} in Windows", path.InDoubleQuotes());
            }
            return string.Empty;
        }

        protected override void Open(DependencyBase dependency)
        {
            var pathDependency = dependency as PathDependency;
            if (pathDependency != null)
                Open(pathDependency, Model.Project, this);
        }

        protected override string NoItemsMessage
        {
            get { return $"{Model.Module.FullName}" + StringUtil.NewLine + "has no path dependencies"; }
        }

        /// <summary>
        /// A non-empty absolute path is opened as is. Otherwise a relative configured path is made
        /// absolute against proj.FilePath and then opened. A configured path that is empty or not
        /// relative leads to no action.
        /// </summary>
        public static void Open(PathDependency pathDependency, Project proj, DependencyObject messageBoxOwner)
        {
            if (!string.IsNullOrEmpty(pathDependency.PathInfo.AbsolutePath))
                OpenPath(pathDependency.PathInfo.AbsolutePath, pathDependency.PathInfo.IsFolder, messageBoxOwner);
            else if (!string.IsNullOrEmpty(pathDependency.PathInfo.FirstPartDefinition.ConfigPath))
            {
                if (FileSystemUtil.IsRelativePath(pathDependency.PathInfo.FirstPartDefinition.ConfigPath))
                {
                    try
                    {
                        var fullPath = ContractsUtil.GetFullPath(pathDependency.PathInfo.FirstPartDefinition.ConfigPath,
                            proj.FilePath);
                        OpenPath(fullPath, pathDependency.PathInfo.IsFolder, messageBoxOwner);
                    }
                    catch (Exception exc)
                    {
                        MessageDisplay.ShowExceptionMessageBox(exc.Message, messageBoxOwner);
                    }
                }
            }
        }

        /// <summary>
        /// Folders go to Process.Start, which hands the path to the shell; files go to
        /// FileSystemUtil.ExploreFile. Failures are caught here, so the catch in Open only sees
        /// errors from resolving the path.
        /// </summary>
        private static void OpenPath(string path, bool isFolder, DependencyObject messageBoxOwner)
        {
            try
            {
                if (isFolder)
                    Process.Start(path);
                else
                    FileSystemUtil.ExploreFile(path);
            }
            catch (Exception exc)
            {
                MessageDisplay.ShowExceptionMessageBox("Path could not be opened: " + exc.Message, messageBoxOwner);
            }
        }
    }
}
