/*CSharpCodeSplitter*/
using System.Collections.Concurrent;
using System.Collections.Generic;
using Google.Apis.Drive.v3;
using Google.Apis.Drive.v3.Data;
using File = Google.Apis.Drive.v3.Data.File; // the build's implicit System.IO using would make File ambiguous
using Google.Apis.Upload;
using Morph.CSContracts;

namespace Morph.DataDrivers.GoogleApi.Drive {
    /// <summary>
    /// Treats two Drive files as equal when their Id values match, regardless of any other field.
    /// </summary>
    public class GoogleDriveFileEqualitryComparer : EqualityComparer<Google.Apis.Drive.v3.Data.File> {
        public static GoogleDriveFileEqualitryComparer Default = new GoogleDriveFileEqualitryComparer();
        /// <summary>
        /// Two nulls count as equal, and null never equals a non-null file. Two files that both
        /// have a null Id compare equal.
        /// </summary>
        public override bool Equals(Google.Apis.Drive.v3.Data.File f1, Google.Apis.Drive.v3.Data.File f2) {
            if (f1 == null && f2 == null)
                return true;
            else if (f1 == null || f2 == null)
                return false;
            else
                return (f1.Id == f2.Id) ? true : false;
        }

        public override int GetHashCode(Google.Apis.Drive.v3.Data.File f) {
            // Returns 0 for a null file or a null Id, which keeps it consistent with Equals, where
            // such files match each other.
            return f == null || f.Id == null ? 0 : f.Id.GetHashCode();
        }
    }
}
