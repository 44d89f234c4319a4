using System;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.FSLogic.ActionsJournal
{
    /// <summary>
    /// What a run session runs for, in the journal's words: a source type label, its identity and,
    /// for a catalog item, the item type (the labels and identities of EventSourceTypeSectionSerializer).
    /// </summary>
    [Serializable]
    public sealed class SerializedRunSessionSourceSection
    {
        internal string sourceType;
        internal string sourceDetail;
        internal FSharpOption<string> itemType;

        public SerializedRunSessionSourceSection(string sourceType, string sourceDetail, FSharpOption<string> itemType)
        {
            this.sourceType = sourceType;
            this.sourceDetail = sourceDetail;
            this.itemType = itemType;
        }

        public string SourceType => sourceType;
        public string SourceDetail => sourceDetail;
        public FSharpOption<string> ItemType => itemType;
    }

    public static class RunSessionSourceTypeSectionSerializer
    {
        /// <summary>
        /// A project file run has no identity (empty); an API endpoint run is known by its URL path,
        /// as the journal filters match it.
        /// </summary>
        public static SerializedRunSessionSourceSection Serialize(RunSessionSourceType source) => (source switch
        {
            RunSessionSourceType.RegularTask regularTask => new SerializedRunSessionSourceSection("RegularTask", regularTask._id.ToString(), null),
            RunSessionSourceType.Catalog catalog => new SerializedRunSessionSourceSection("Catalog", catalog._id.ToString(), FSharpOption<string>.Some(catalog._itemType)),
            RunSessionSourceType.ProjectFile => new SerializedRunSessionSourceSection("ProjectFile", string.Empty, null),
            RunSessionSourceType.APIEndpoint apiEndpoint => new SerializedRunSessionSourceSection("APIEndpoint", apiEndpoint._endpointDefinition.UrlPath, null),
            RunSessionSourceType.SqlQuery sqlQuery => new SerializedRunSessionSourceSection("SqlQuery", sqlQuery._connectorName, null),
            RunSessionSourceType.WebTask webTask => new SerializedRunSessionSourceSection("WebTask", webTask._webTaskId._id.ToString(), null),
            _ => throw new Exception("Unknown run session source type")
        }).DataOrFailIfAnyPropertyIsNull();
    }
}
