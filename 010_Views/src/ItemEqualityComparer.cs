using System;
using System.Collections.Generic;

/// <summary>
/// Represents a <see cref="IEqualityComparer{T}"/>
/// for two file version entries.
/// </summary>
internal sealed class ItemEqualityComparer : IEqualityComparer<FileVersionEntry> {

    #region Constructors (1)

    /// <summary>
    /// Initializes a new instance of the <see cref="ItemEqualityComparer"/> class.
    /// </summary>
    public ItemEqualityComparer() { }

    #endregion Constructors

    #region Methods (2)

    // Public Methods (2) 

    /// <summary>
    /// Determines whether the specified objects are equal.
    /// </summary>
    /// <param name="x">The first entry to compare.</param>
    /// <param name="y">The second entry to compare.</param>
    /// <returns>
    ///   <see langword="true"/> if both entries are set and equal; otherwise <see langword="false"/>.
    /// </returns>
    public bool Equals(FileVersionEntry? x, FileVersionEntry? y) {
        // Returns false when either entry is null, even when both are. Full path, file name, last
        // write time and sequence must all match.
        return x != null && y != null && x.GetFullPath() == y.GetFullPath() && x.GetFileName() == y.GetFileName() && x.GetLastWriteTime() == y.GetLastWriteTime() && x.GetSequence() == y.GetSequence();
    }

    /// <summary>
    /// Returns a hash code for the specified object.
    /// </summary>
    /// <param name="obj">The entry for which a hash code is to be returned.</param>
    /// <returns>A hash code for the specified object.</returns>
    public int GetHashCode(FileVersionEntry obj) {
        // Hashes the same four values that Equals compares, so equal entries always hash alike.
        // obj must not be null.
        return HashCode.Combine(obj.GetFullPath(), obj.GetFileName(), obj.GetLastWriteTime(), obj.GetSequence());
    }
    #endregion Methods

}
