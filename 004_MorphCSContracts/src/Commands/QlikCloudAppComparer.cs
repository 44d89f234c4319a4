/*
 * Compares QlikCloudApp instances by handing equality and hashing to the app's own Equals and
 * GetHashCode.
 */
namespace Morph.CSContracts.Commands
{
    using System;
    using System.Collections.Generic;

    public class QlikCloudAppComparer : IEqualityComparer<QlikCloudApp>
    {
        /// <inheritdoc />
        public bool Equals(QlikCloudApp x, QlikCloudApp y)
        {
            // Any null argument gives false, even when both arguments are null.
            return x != null && y != null && x.Equals(y);
        }

        /// <inheritdoc />
        public int GetHashCode(QlikCloudApp obj)
        {
            return obj.GetHashCode();
        }
    }
}
