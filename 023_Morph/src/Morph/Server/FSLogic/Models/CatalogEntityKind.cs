using System;
using System.Collections.Generic;

namespace Morph.Server.FSLogic.Models
{
    /// <summary>
    /// The kind of a data catalog item as authorization sees it: a directory (a folder), a
    /// computed asset (a file a workflow produces) or a static asset. Cases have no payload; equality
    /// and ordering follow the case, as the F# union gives them.
    /// </summary>
    [Serializable]
    public sealed class CatalogEntityKind : IEquatable<CatalogEntityKind>, IComparable<CatalogEntityKind>, IComparable
    {
        public static class Tags
        {
            public const int Directory = 0;
            public const int ComputedAsset = 1;
            public const int StaticAsset = 2;
        }

        private static readonly CatalogEntityKind _unique_Directory = new CatalogEntityKind(Tags.Directory);
        private static readonly CatalogEntityKind _unique_ComputedAsset = new CatalogEntityKind(Tags.ComputedAsset);
        private static readonly CatalogEntityKind _unique_StaticAsset = new CatalogEntityKind(Tags.StaticAsset);

        private CatalogEntityKind(int tag)
        {
            Tag = tag;
        }

        public int Tag { get; }

        public static CatalogEntityKind Directory => _unique_Directory;
        public static CatalogEntityKind ComputedAsset => _unique_ComputedAsset;
        public static CatalogEntityKind StaticAsset => _unique_StaticAsset;

        public bool IsDirectory => Tag == Tags.Directory;
        public bool IsComputedAsset => Tag == Tags.ComputedAsset;
        public bool IsStaticAsset => Tag == Tags.StaticAsset;

        /// <summary>A folder of the catalog.</summary>
        public bool IsFolder => IsDirectory;

        /// <summary>A file computed by a workflow.</summary>
        public bool IsFile => IsComputedAsset;

        /// <summary>Every kind, in case order.</summary>
        public static IReadOnlyList<CatalogEntityKind> All { get; } = new[] { _unique_Directory, _unique_ComputedAsset, _unique_StaticAsset };

        public bool Equals(CatalogEntityKind other) => other != null && other.Tag == Tag;

        public override bool Equals(object obj) => obj is CatalogEntityKind other && Equals(other);

        public override int GetHashCode() => Tag;

        public int CompareTo(CatalogEntityKind other) => other == null ? 1 : Tag.CompareTo(other.Tag);

        public int CompareTo(object obj) => CompareTo(obj as CatalogEntityKind);

        public override string ToString()
            => Tag == Tags.Directory ? "Directory" : Tag == Tags.ComputedAsset ? "ComputedAsset" : "StaticAsset";
    }
}
