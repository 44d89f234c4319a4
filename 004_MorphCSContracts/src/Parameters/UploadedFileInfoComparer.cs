/*
 * Compares uploaded file descriptions by handing equality and hashing to UploadedFileInfo itself,
 * for both the generic and non-generic interfaces.
 */
namespace Morph.CSContracts.Parameters
{
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>
    /// Equality comparer of uploaded file descriptions.
    /// </summary>
    internal sealed class UploadedFileInfoComparer : IEqualityComparer<UploadedFileInfo>, IEqualityComparer
    {
        public bool Equals(UploadedFileInfo x, UploadedFileInfo y)
        {
            // Either side being null gives false before Equals is called on x.
            if (x == null || y == null)
            {
                return false;
            }

            return x.Equals(y);
        }

        public bool Equals(object x, object y)
        {
            // Arguments that are not UploadedFileInfo become null through the as casts, so they
            // compare unequal.
            return this.Equals(x as UploadedFileInfo, y as UploadedFileInfo);
        }

        public int GetHashCode(UploadedFileInfo obj)
        {
            return this.GetHashCode((object)obj);
        }

        public int GetHashCode(object obj)
        {
            return obj.GetHashCode();
        }
    }
}
