using System;

namespace Morph.CSContracts.Locations
{
    /// <summary>
    /// A location inside a project file, which the user can be taken to. ProjectPath is the path of the project
    /// file (empty for a project not yet saved).
    /// </summary>
    public abstract class NavigableLocation : Location
    {
        protected NavigableLocation(string projectPath)
        {
            ProjectPath = projectPath ?? string.Empty;
        }

        public string ProjectPath { get; }

        /// <summary>
        /// True when the location lies in the given project, compared by project file path (case-insensitive, as
        /// file paths are on Windows).
        /// </summary>
        public bool IsInProject(Project proj)
        {
            return proj != null && string.Equals(ProjectPath, proj.FilePath ?? string.Empty, StringComparison.OrdinalIgnoreCase);
        }
    }
}
