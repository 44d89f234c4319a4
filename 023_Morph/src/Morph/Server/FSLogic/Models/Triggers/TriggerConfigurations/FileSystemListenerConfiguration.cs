using System;
using Microsoft.FSharp.Core;
using Morph.Scheduler;

namespace Morph.Server.FSLogic.Models.Triggers.TriggerConfigurations
{
    /// <summary>
    /// A trigger that fires when a file event (appears, changes, deleted) happens in a folder, for the files its filter
    /// lets through, after a delay.
    /// </summary>
    [Serializable]
    public sealed class FileSystemListenerConfiguration : ListenerConfiguration
    {
        public FileSystemListenerConfiguration(CompositeTriggerSourceId id, TriggerSwitch @switch, FSharpOption<string> notes,
            TaskTimeSpan delayBeforeFiring, FileSystemListenerFilter filter, DocumentVersion documentVersion,
            FileEventsNotifySource fileEvent, string watchFolder)
        {
            this.id = id;
            this.Switch = @switch;
            this.notes = notes;
            this.delayBeforeFiring = delayBeforeFiring;
            this.Filter = filter;
            this.documentVersion = documentVersion;
            this.FileEvent = fileEvent;
            this.WatchFolder = watchFolder;
        }

        public TriggerSwitch Switch { get; }

        public TaskTimeSpan DelayBeforeFiring => this.delayBeforeFiring;

        public FileSystemListenerFilter Filter { get; }

        public FileEventsNotifySource FileEvent { get; }

        public string WatchFolder { get; }

        public string Description => $"{this.FileEvent} in {this.WatchFolder}";

        public override ListenerType ListenerType => ListenerType.FileEventsListener;

        /// <summary>
        /// No executor of this listener tells which of its settings it reads only once, so a changed configuration
        /// always gets a new executor.
        /// </summary>
        public override bool CanReuseListenerExecutor(ListenerConfiguration updatedConfiguration) => false;
    }

    /// <summary>
    /// The files a file listener fires for: name contains, extensions and size bounds (in KB), each applied when checked.
    /// </summary>
    [Serializable]
    public sealed class FileSystemListenerFilter : ListenerFilterBase
    {
        public FileSystemListenerFilter(FilterOptionalStringValue fileNameContains, FilterStringArrayValue fileExtensions,
            FilterOptionalUInt64Value fileSizeGreaterThanKb, FilterOptionalUInt64Value fileSizeLessThanKb)
        {
            this.FileNameContains = fileNameContains;
            this.FileExtensions = fileExtensions;
            this.FileSizeGreaterThanKb = fileSizeGreaterThanKb;
            this.FileSizeLessThanKb = fileSizeLessThanKb;
        }

        public FilterOptionalStringValue FileNameContains { get; }

        public FilterStringArrayValue FileExtensions { get; }

        public FilterOptionalUInt64Value FileSizeGreaterThanKb { get; }

        public FilterOptionalUInt64Value FileSizeLessThanKb { get; }

        public override string FilterType => "FileSystemListenerFilter";

        public override bool IsTheSameAs(ListenerFilterBase another) =>
            another is FileSystemListenerFilter other
            && Equals(other.FileNameContains, this.FileNameContains) && Equals(other.FileExtensions, this.FileExtensions)
            && Equals(other.FileSizeGreaterThanKb, this.FileSizeGreaterThanKb) && Equals(other.FileSizeLessThanKb, this.FileSizeLessThanKb);
    }
}
