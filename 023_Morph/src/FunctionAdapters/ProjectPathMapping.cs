/*
 * Exposes two string conversions for web-task projects as shared F# function values. One
 * normalizes a project path through WebTasksProjectHelper.normalize, and the other builds
 * WebTaskProjectMetadata from a string through FromStringSafe. Each class creates its single
 * instance in its static constructor and keeps no state, so one object serves every caller.
 */
using System;
using System.Diagnostics;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models.WebTasks;

namespace FunctionAdapters
{
    static class ProjectPathMapping
    {
        [Serializable]
        internal sealed class ProjectPathNormalizer : FSharpFunc<string, string>
        {
            internal static readonly ProjectPathNormalizer NormalizeProjectPath;
            
            [DebuggerNonUserCode]
            internal ProjectPathNormalizer()
            {
            }

            public override string Invoke(string arg00)
            {
                // The argument is passed straight through, so any handling of null or empty input
                // is left to normalize.
                return WebTasksProjectHelper.normalize(arg00);
            }

            static ProjectPathNormalizer()
            {
                NormalizeProjectPath = new ProjectPathNormalizer();
            }
        }
        [Serializable]
        internal sealed class ProjectMetadataParser : FSharpFunc<string, WebTaskProjectMetadata>
        {
            internal static readonly ProjectMetadataParser ParseMetadata;
            
            [DebuggerNonUserCode]
            internal ProjectMetadataParser()
            {
            }

            public override WebTaskProjectMetadata Invoke(string arg00)
            {
                // The result of FromStringSafe is returned unchanged, with no checks added here.
                return WebTaskProjectMetadata.FromStringSafe(arg00);
            }

            static ProjectMetadataParser()
            {
                ParseMetadata = new ProjectMetadataParser();
            }
        }
    }
}
