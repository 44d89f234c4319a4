/*
 * Defines an empty base type whose nested subclasses are the five attachment kinds, so one list of
 * the base type can hold any mix of them. Task and catalog references carry an id and parameter
 * settings, file and folder references carry a path, and web links carry a URL.
 */
using System;
using System.Collections.Generic;
using Morph.CSContracts.Boards.Issues;

namespace Morph.DataDrivers.ExtendedMorphSdk.Model
{
    public class SetIssueAttachmentRequest
    {
        public class SetServerTaskReference : SetIssueAttachmentRequest
        {
            public Guid Id { get; set; }
            public bool UseNonDefaultParameters { get; set; }
            public bool PromptForParameters { get; set; }
            public List<IssueAttachmentParameterValue> ParameterValues { get; set; } = new List<IssueAttachmentParameterValue>();
        }

        public class SetCatalogAssetReference : SetIssueAttachmentRequest
        {
            /// <summary>
            /// Unlike the task reference, the id here is nullable and sits beside a Path.
            /// </summary>
            public Guid? Id { get; set; }
            public string Path { get; set; }
            public bool UseNonDefaultParameters { get; set; }
            public bool PromptForParameters { get; set; }
            public List<IssueAttachmentParameterValue> ParameterValues { get; set; } = new List<IssueAttachmentParameterValue>();
        }

        public class SetFileReference : SetIssueAttachmentRequest
        {
            public string Path { get; set; }
        }

        public class SetFolderReference : SetIssueAttachmentRequest
        {
            public string Path { get; set; }
        }

        public class SetWebLinkReference : SetIssueAttachmentRequest
        {
            public string Url { get; set; }
        }
    }
}
