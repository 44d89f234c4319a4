using System;

/// <summary>
/// Where the attachments of one fetched message were saved: nowhere (EmptyResult), as files in the
/// shared target folder (FileListResult) or in a subfolder of their own (DirectoryResult: the
/// subfolder and the files in it). AttachmentFetchFlows builds it; DatasetBuilder turns it into
/// rows and DeleteSavedResults removes what it names.
/// </summary>
[Serializable]
internal abstract class AttachmentResult : IEquatable<AttachmentResult>
{
    internal static class Tags
    {
        public const int EmptyResult = 0;
        public const int FileListResult = 1;
        public const int DirectoryResult = 2;
    }

    internal AttachmentResult()
    {
    }

    public abstract int Tag { get; }

    internal static AttachmentResult Empty { get; } = new EmptyResult();

    internal static AttachmentResult Create(string[] files) => new FileListResult(files);

    internal static AttachmentResult Create(Tuple<string, string[]> folder) => new DirectoryResult(folder);

    [Serializable]
    internal sealed class EmptyResult : AttachmentResult
    {
        public override int Tag => Tags.EmptyResult;
    }

    [Serializable]
    internal sealed class FileListResult : AttachmentResult
    {
        internal FileListResult(string[] files)
        {
            Files = files;
        }

        public override int Tag => Tags.FileListResult;

        public string[] Files { get; }
    }

    [Serializable]
    internal sealed class DirectoryResult : AttachmentResult
    {
        internal DirectoryResult(Tuple<string, string[]> folder)
        {
            Folder = folder;
        }

        public override int Tag => Tags.DirectoryResult;

        /// <summary>The subfolder and the files saved in it.</summary>
        public Tuple<string, string[]> Folder { get; }
    }

    public bool Equals(AttachmentResult other)
    {
        if (other is null || Tag != other.Tag)
            return false;
        return this switch
        {
            FileListResult f => Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(f.Files, ((FileListResult)other).Files),
            DirectoryResult d => Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(d.Folder, ((DirectoryResult)other).Folder),
            _ => true
        };
    }

    public override bool Equals(object obj) => obj is AttachmentResult other && Equals(other);

    public override int GetHashCode() => this switch
    {
        FileListResult f => Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashIntrinsic(f.Files) ^ Tag,
        DirectoryResult d => Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashIntrinsic(d.Folder) ^ Tag,
        _ => Tag
    };
}
