using System;
using System.Collections;
using System.Diagnostics;
using Microsoft.FSharp.Core;

namespace Morph.FSContracts.Catalog;

/// <summary>
/// A catalog asset named for an operation: by its id (tag 0), by its path (tag 1), or the catalog
/// root directory (tag 2). An F# union: equal when the case and its item are equal; ordered by tag,
/// then by the id or by the path (ordinally).
/// </summary>
[Serializable]
[DebuggerDisplay("{ToString(),nq}")]
[CompilationMapping(SourceConstructFlags.SumType)]
public abstract class MaterializedAssetDesignator : IEquatable<MaterializedAssetDesignator>, IStructuralEquatable, IComparable<MaterializedAssetDesignator>, IComparable, IStructuralComparable
{
    public static class Tags
    {
        public const int Id = 0;
        public const int Path = 1;
        public const int CatalogRootDirectory = 2;
    }

    internal MaterializedAssetDesignator()
    {
    }

    public abstract int Tag { get; }

    public bool IsId => Tag == Tags.Id;

    public bool IsPath => Tag == Tags.Path;

    public bool IsCatalogRootDirectory => Tag == Tags.CatalogRootDirectory;

    [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
    public static MaterializedAssetDesignator NewId(Guid itemId) => new Id(itemId);

    [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
    public static MaterializedAssetDesignator NewPath(string itemPath) => new Path(itemPath);

    [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
    public static MaterializedAssetDesignator CatalogRootDirectory { get; } = new _CatalogRootDirectory();

    [Serializable]
    public sealed class Id : MaterializedAssetDesignator
    {
        internal Id(Guid itemId)
        {
            this.itemId = itemId;
        }

        public override int Tag => Tags.Id;

        [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
        public Guid itemId { get; }
    }

    [Serializable]
    public sealed class Path : MaterializedAssetDesignator
    {
        internal Path(string itemPath)
        {
            this.itemPath = itemPath;
        }

        public override int Tag => Tags.Path;

        [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
        public string itemPath { get; }
    }

    [Serializable]
    internal sealed class _CatalogRootDirectory : MaterializedAssetDesignator
    {
        public override int Tag => Tags.CatalogRootDirectory;
    }

    public override string ToString() => this switch
    {
        Id id => "Id " + id.itemId,
        Path path => "Path \"" + path.itemPath + "\"",
        _ => "CatalogRootDirectory",
    };

    public bool Equals(MaterializedAssetDesignator obj)
    {
        if (obj is null || obj.Tag != Tag)
        {
            return false;
        }
        return this switch
        {
            Id id => id.itemId == ((Id)obj).itemId,
            Path path => string.Equals(path.itemPath, ((Path)obj).itemPath),
            _ => true,
        };
    }

    public override bool Equals(object obj) => Equals(obj as MaterializedAssetDesignator);

    public bool Equals(object obj, IEqualityComparer comp) => Equals(obj as MaterializedAssetDesignator);

    public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

    public int GetHashCode(IEqualityComparer comp) => this switch
    {
        Id id => -1640531527 + (id.itemId.GetHashCode() + ((Tags.Id << 6) + (Tags.Id >> 2))),
        Path path => -1640531527 + ((path.itemPath?.GetHashCode() ?? 0) + ((Tags.Path << 6) + (Tags.Path >> 2))),
        _ => Tag,
    };

    public int CompareTo(MaterializedAssetDesignator obj)
    {
        if (obj is null)
        {
            return 1;
        }
        if (Tag != obj.Tag)
        {
            return Tag < obj.Tag ? -1 : 1;
        }
        return this switch
        {
            Id id => id.itemId.CompareTo(((Id)obj).itemId),
            Path path => string.CompareOrdinal(path.itemPath, ((Path)obj).itemPath),
            _ => 0,
        };
    }

    public int CompareTo(object obj) => CompareTo((MaterializedAssetDesignator)obj);

    public int CompareTo(object obj, IComparer comp) => CompareTo((MaterializedAssetDesignator)obj);
}
