/*
 * Carries a project's path and an optional last-edited time, both stored as given. ProjectName
 * derives the name by dropping the folder and the extension, so data/Sales.csv gives Sales. A path
 * without an extension is returned as its file name.
 */
using System;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic;

namespace Morph.Server.FSLogic.Models
{
    /// <summary>
    /// Represents additional project information
    /// </summary>
    [Serializable]
    public sealed class ProjectDetails
    {
        internal string projectPath;
        internal FSharpOption<DateTime> projectLastEditedTimestamp;

        public ProjectDetails(string projectPath, FSharpOption<DateTime> projectLastEditedTimestamp)
        {
            this.projectPath = projectPath;
            this.projectLastEditedTimestamp = projectLastEditedTimestamp;
        }

        public string ProjectPath => projectPath;

        public FSharpOption<DateTime> ProjectLastEditedTimestamp => projectLastEditedTimestamp;

        /// <summary>
        /// The project's file name without its extension.
        /// </summary>
        public string ProjectName() => System.IO.Path.GetFileNameWithoutExtension(projectPath);
    }
}
