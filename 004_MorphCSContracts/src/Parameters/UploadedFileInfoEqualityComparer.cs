using System;
using System.Collections.Generic;

namespace Morph.CSContracts.Parameters
{
    /// <summary>
    /// Compares uploaded files by everything they record (path, without regard to case, extension, size and whether
    /// the file exists), where UploadedFileInfo.Equals compares the path only.
    /// </summary>
    public sealed class UploadedFileInfoEqualityComparer : IEqualityComparer<UploadedFileInfo>
    {
        public bool Equals(UploadedFileInfo x, UploadedFileInfo y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            return x is not null && y is not null
                && string.Equals(x.FullName, y.FullName, StringComparison.OrdinalIgnoreCase)
                && string.Equals(x.Extension, y.Extension, StringComparison.OrdinalIgnoreCase)
                && x.Length == y.Length
                && x.Exists == y.Exists;
        }

        public int GetHashCode(UploadedFileInfo obj)
        {
            return obj is null ? 0 : HashCode.Combine(StringComparer.OrdinalIgnoreCase.GetHashCode(obj.FullName ?? string.Empty), obj.Length);
        }
    }
}
