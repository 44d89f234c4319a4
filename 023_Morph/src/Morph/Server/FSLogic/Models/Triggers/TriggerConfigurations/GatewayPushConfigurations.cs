using System;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Models.Triggers.TriggerConfigurations
{
    /// <summary>
    /// A trigger that fires on the Dropbox changes the gateway pushes for a folder.
    /// </summary>
    [Serializable]
    public sealed class DropboxGatewayPushConfiguration : GatewayPushConfiguration
    {
        public DropboxGatewayPushConfiguration(CompositeTriggerSourceId id, TriggerSwitch @switch, FSharpOption<string> notes,
            DropboxGatewayPushFilter filter, DocumentVersion documentVersion, GatewayReference gatewayReference, FSharpOption<string> watchFolder)
        {
            this.id = id;
            this.Switch = @switch;
            this.notes = notes;
            this.Filter = filter;
            this.documentVersion = documentVersion;
            this.gatewayReference = gatewayReference;
            this.WatchFolder = watchFolder;
        }

        public TriggerSwitch Switch { get; }

        public DropboxGatewayPushFilter Filter { get; }

        public FSharpOption<string> WatchFolder { get; }

        public string Description => "Dropbox" + (this.WatchFolder == null ? "" : ": " + this.WatchFolder.Value);

        public override GatewayPushType GatewayPushType => GatewayPushType.DropboxPush;
    }

    /// <summary>
    /// A trigger that fires on the changes the gateway pushes for a folder of a SharePoint document library.
    /// </summary>
    [Serializable]
    public sealed class SharePointGatewayPushConfiguration : GatewayPushConfiguration
    {
        public SharePointGatewayPushConfiguration(CompositeTriggerSourceId id, TriggerSwitch @switch, FSharpOption<string> notes,
            SharePointGatewayPushFilter filter, DocumentVersion documentVersion, GatewayReference gatewayReference,
            FSharpOption<string> siteUrl, FSharpOption<string> partitionId, FSharpOption<string> partitionName, FSharpOption<string> watchFolder)
        {
            this.id = id;
            this.Switch = @switch;
            this.notes = notes;
            this.Filter = filter;
            this.documentVersion = documentVersion;
            this.gatewayReference = gatewayReference;
            this.SiteUrl = siteUrl;
            this.PartitionId = partitionId;
            this.PartitionName = partitionName;
            this.WatchFolder = watchFolder;
        }

        public TriggerSwitch Switch { get; }

        public SharePointGatewayPushFilter Filter { get; }

        public FSharpOption<string> SiteUrl { get; }

        /// <summary>
        /// The document library (list) id and name.
        /// </summary>
        public FSharpOption<string> PartitionId { get; }

        public FSharpOption<string> PartitionName { get; }

        public FSharpOption<string> WatchFolder { get; }

        public string Description => "SharePoint" + (this.PartitionName == null ? "" : ": " + this.PartitionName.Value)
                                     + (this.WatchFolder == null ? "" : "/" + this.WatchFolder.Value);

        public override GatewayPushType GatewayPushType => GatewayPushType.SharePointPush;
    }

    /// <summary>
    /// A trigger that fires on the changes the gateway pushes for a SharePoint list.
    /// </summary>
    [Serializable]
    public sealed class SharePointListGatewayPushConfiguration : GatewayPushConfiguration
    {
        public SharePointListGatewayPushConfiguration(CompositeTriggerSourceId id, TriggerSwitch @switch, FSharpOption<string> notes,
            SharePointListGatewayPushFilter filter, DocumentVersion documentVersion, GatewayReference gatewayReference,
            FSharpOption<string> siteUrl, FSharpOption<string> partitionId, FSharpOption<string> partitionName)
        {
            this.id = id;
            this.Switch = @switch;
            this.notes = notes;
            this.Filter = filter;
            this.documentVersion = documentVersion;
            this.gatewayReference = gatewayReference;
            this.SiteUrl = siteUrl;
            this.PartitionId = partitionId;
            this.PartitionName = partitionName;
        }

        public TriggerSwitch Switch { get; }

        public SharePointListGatewayPushFilter Filter { get; }

        public FSharpOption<string> SiteUrl { get; }

        public FSharpOption<string> PartitionId { get; }

        public FSharpOption<string> PartitionName { get; }

        public string Description => "SharePoint list" + (this.PartitionName == null ? "" : ": " + this.PartitionName.Value);

        public override GatewayPushType GatewayPushType => GatewayPushType.SharePointListPush;
    }

    /// <summary>
    /// Whether subfolders count and the file extensions the trigger fires for.
    /// </summary>
    [Serializable]
    public sealed class DropboxGatewayPushFilter : GatewayPushFilterBase
    {
        public DropboxGatewayPushFilter(bool includeSubfolders, FilterStringArrayValue fileExtensions)
        {
            this.IncludeSubfolders = includeSubfolders;
            this.FileExtensions = fileExtensions;
        }

        public bool IncludeSubfolders { get; }

        public FilterStringArrayValue FileExtensions { get; }

        public override string FilterType => "DropboxGatewayPushFilter";

        public override bool IsTheSameAs(GatewayPushFilterBase another) =>
            another is DropboxGatewayPushFilter other && other.IncludeSubfolders == this.IncludeSubfolders && Equals(other.FileExtensions, this.FileExtensions);
    }

    [Serializable]
    public sealed class SharePointGatewayPushFilter : GatewayPushFilterBase
    {
        public SharePointGatewayPushFilter(bool includeSubfolders, FilterStringArrayValue fileExtensions)
        {
            this.IncludeSubfolders = includeSubfolders;
            this.FileExtensions = fileExtensions;
        }

        public bool IncludeSubfolders { get; }

        public FilterStringArrayValue FileExtensions { get; }

        public override string FilterType => "SharePointGatewayPushFilter";

        public override bool IsTheSameAs(GatewayPushFilterBase another) =>
            another is SharePointGatewayPushFilter other && other.IncludeSubfolders == this.IncludeSubfolders && Equals(other.FileExtensions, this.FileExtensions);
    }

    /// <summary>
    /// A SharePoint list trigger has nothing to filter.
    /// </summary>
    [Serializable]
    public sealed class SharePointListGatewayPushFilter : GatewayPushFilterBase
    {
        public override string FilterType => "SharePointListGatewayPushFilter";

        public override bool IsTheSameAs(GatewayPushFilterBase another) => another is SharePointListGatewayPushFilter;
    }
}
