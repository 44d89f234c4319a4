using System;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Models.WebTasks
{
    /// <summary>
    /// What a web task keeps of its project file: when it was last edited and its signature.
    /// The string form that FromStringSafe reads (ProjectPathMapping) is not written here: no
    /// caller shows it.
    /// </summary>
    [Serializable]
    public sealed class WebTaskProjectMetadata
    {
        public WebTaskProjectMetadata(DateTime modDate, string signature)
        {
            this.ModDate = modDate;
            this.Signature = signature;
        }

        public DateTime ModDate { get; }

        public string Signature { get; }
    }

    /// <summary>
    /// The project a web task runs: its path, when one is set, and its metadata.
    /// </summary>
    [Serializable]
    public sealed class WebTaskProject
    {
        public WebTaskProject(FSharpOption<string> projectPath, FSharpOption<WebTaskProjectMetadata> projectMetadata)
        {
            this.ProjectPath = projectPath;
            this.ProjectMetadata = projectMetadata;
        }

        public FSharpOption<string> ProjectPath { get; }

        public FSharpOption<WebTaskProjectMetadata> ProjectMetadata { get; }
    }
}
