using System;

namespace Morph.Server.FSLogic.Models.Triggers
{
    /// <summary>
    /// The file event a file listener fires on (an F# union of cases without fields).
    /// </summary>
    [Serializable]
    public sealed class FileEventsNotifySource : IEquatable<FileEventsNotifySource>
    {
        public static class Tags
        {
            public const int FileAppears = 0;
            public const int FileChanges = 1;
            public const int FileDeleted = 2;
        }

        private FileEventsNotifySource(int tag)
        {
            this.Tag = tag;
        }

        public int Tag { get; }

        public static FileEventsNotifySource FileAppears { get; } = new FileEventsNotifySource(Tags.FileAppears);

        public static FileEventsNotifySource FileChanges { get; } = new FileEventsNotifySource(Tags.FileChanges);

        public static FileEventsNotifySource FileDeleted { get; } = new FileEventsNotifySource(Tags.FileDeleted);

        public bool IsFileAppears => this.Tag == Tags.FileAppears;

        public bool IsFileChanges => this.Tag == Tags.FileChanges;

        public bool IsFileDeleted => this.Tag == Tags.FileDeleted;

        public bool Equals(FileEventsNotifySource other) => other is not null && other.Tag == this.Tag;

        public override bool Equals(object obj) => this.Equals(obj as FileEventsNotifySource);

        public override int GetHashCode() => this.Tag;

        public override string ToString() => this.Tag switch { Tags.FileAppears => "FileAppears", Tags.FileChanges => "FileChanges", _ => "FileDeleted" };
    }
}
