/*
 * Provides the dependency list for file and folder paths and opens the resolved location in the
 * shell. A non-empty AbsolutePath is used as it is. Otherwise the first part definition's
 * ConfigPath is used, and it is opened only if it is relative, in which case it is resolved
 * against the project's file path. Folders are started through the shell, and files go through
 * ExploreFile. Every failure is shown as an error message over the given owner.
 */
using System;
using Morph.CSContracts;
using Morph.CSContracts.ModelDependencies;
using Morph.CSContracts.Util;
using System.Diagnostics;
using System.Windows;

namespace Morph.Workflow.Dependencies
{
    internal class PathDependencyListControl : ContentHostControl
    {
        public PathDependencyListControl()
        {
        }

        protected override string GetOpenToolTip(ModelDependency dependency)
        {
            if (dependency is PathDependency pathDependency)
            {
                // The tooltip uses the same precedence as Open: with an empty AbsolutePath and a
                // ConfigPath of "data\in.csv", the tooltip shows "data\in.csv", not the resolved
                // full path.
                var path = string.IsNullOrEmpty(pathDependency.PathInfo.AbsolutePath) ? pathDependency.PathInfo.FirstPartDefinition.ConfigPath : pathDependency.PathInfo.AbsolutePath;
                if (!pathDependency.PathInfo.IsFolder)
                {
                    return GetLocalizedFormat("Show file {0}", path.InDoubleQuotes());
                }
                else
                {
                    return GetLocalizedFormat("Open folder {0}", path.InDoubleQuotes());
                }
            }

            return string.Empty;
        }

        protected override void Open(ModelDependency dependency)
        {
            if (dependency is PathDependency pathDependency)
            {
                Open(pathDependency, GetWorkArea().Project, this);
            }
        }

        protected override string NoItemsMessage => GetLocalizedFormat("'{0}' is not using a Path definition or a TextFile/Excel/CSV-Data Source.", GetStatusText());

        public static void Open(PathDependency pathDependency, Project proj, DependencyObject messageBoxOwner)
        {
            // An absolute path needs no resolving and is passed straight on.
            if (false == string.IsNullOrEmpty(pathDependency.PathInfo.AbsolutePath))
            {
                OpenPath(pathDependency.PathInfo.AbsolutePath, pathDependency.PathInfo.IsFolder, messageBoxOwner);
            }
            else
            {
                // If AbsolutePath is empty, a ConfigPath that is empty or not relative leads to no
                // action and no message.
                if (false == string.IsNullOrEmpty(pathDependency.PathInfo.FirstPartDefinition.ConfigPath) &&
                    pathDependency.PathInfo.FirstPartDefinition.ConfigPath.IsRelativePath())
                {
                    try
                    {
                        // A relative ConfigPath is combined with proj.FilePath, so the project
                        // must have a file path; exceptions from this step are shown as errors.
                        var fullPath = ContractsUtil.GetFullPath(pathDependency.PathInfo.FirstPartDefinition.ConfigPath, proj.FilePath);
                        OpenPath(fullPath, pathDependency.PathInfo.IsFolder, messageBoxOwner);
                    }
                    catch (Exception error)
                    {
                        MessageDialogs.ShowError(error.Message, messageBoxOwner);
                    }
                }
            }
        }

        private static void OpenPath(string path, bool isFolder, DependencyObject messageBoxOwner)
        {
            try
            {
                if (isFolder)
                {
                    // UseShellExecute lets the operating system open the folder with its default
                    // handler instead of treating the path as an executable.
                    Process.Start(new ProcessStartInfo { FileName = path, UseShellExecute = true });
                }
                else
                {
                    path.ExploreFile();
                }
            }
            catch (Exception error)
            {
                // Any exception from either branch, including the folder case, is reported with
                // the "File not found." prefix in front of its own message.
                MessageDialogs.ShowError("File not found. " + error.Message, messageBoxOwner);
            }
        }
    }
}
