namespace Morph.CSContracts.Parameters
{
    using System;
    using System.IO;

    /// <summary>
    /// Description of one file chosen for upload: where it stands, whether it exists, its
    /// extension and length. Two descriptions are equal when they name the same full path.
    /// </summary>
    public sealed class UploadedFileInfo : IEquatable<UploadedFileInfo>
    {
        public string FullName { get; set; } = string.Empty;

        public bool Exists { get; set; }

        public string Extension { get; set; } = string.Empty;

        public long Length { get; set; }

        /// <summary>
        /// The file name without its folder, as shown to the user.
        /// </summary>
        public string DisplayName => Path.GetFileName(this.FullName ?? string.Empty);

        public static UploadedFileInfo FromFileInfo(FileInfo fileInfo)
        {
            ArgumentNullException.ThrowIfNull(fileInfo);
            return new UploadedFileInfo
            {
                FullName = fileInfo.FullName,
                Exists = fileInfo.Exists,
                Extension = fileInfo.Extension,
                Length = fileInfo.Exists ? fileInfo.Length : 0L
            };
        }

        /// <summary>
        /// A copy that looks at the disk again, so a file removed since it was chosen comes back
        /// with Exists false.
        /// </summary>
        public UploadedFileInfo Clone()
        {
            return new UploadedFileInfo
            {
                FullName = this.FullName,
                Exists = !string.IsNullOrEmpty(this.FullName) && File.Exists(this.FullName),
                Extension = this.Extension,
                Length = this.Length
            };
        }

        public bool Equals(UploadedFileInfo other)
        {
            return other is not null && string.Equals(this.FullName, other.FullName, StringComparison.OrdinalIgnoreCase);
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as UploadedFileInfo);
        }

        public override int GetHashCode()
        {
            return StringComparer.OrdinalIgnoreCase.GetHashCode(this.FullName ?? string.Empty);
        }

        public override string ToString()
        {
            return this.FullName;
        }
    }
}
