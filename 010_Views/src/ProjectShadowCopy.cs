using System;
using System.Xml.Linq;
using Morph.CSContracts;

/// <summary>
/// The shadow copies the auto-save writes of the open project (AutoSaveManager saves one and LogHelpers logs its path
/// first): a saved project's copy lies beside its file and is named after it (where AutoSaveManager.ResolveRestorePath
/// looks for it when the project is opened), an unsaved project's lies in the shadow folder, named after the process
/// id, the sequence by which copies of other running instances are told apart (FileVersionEntry); the path itself is
/// AutoSaveManager.BuildShadowCopyPath's.
/// </summary>
internal static class ProjectShadowCopy
{
    extension(Project project)
    {
        public string GetShadowCopyPath(string folder)
            => string.IsNullOrEmpty(project.FileName)
                ? AutoSaveManager.BuildShadowCopyPath(folder, "_" + Environment.ProcessId)
                : AutoSaveManager.BuildShadowCopyPath(project.FolderPath, project.FileName);

        /// <summary>
        /// Writes the project's file into the copy path, leaving its own path and changed flag as they are.
        /// </summary>
        public void SaveShadowCopy(string folder)
        {
            string path = project.GetShadowCopyPath(folder);
            new XDocument(project.Save(Project.RootElementName)).Save(path);
            project.LastShadowCopyPath = path;
        }
    }
}
