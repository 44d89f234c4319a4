using System;
using System.Collections;
using Microsoft.FSharp.Core;

namespace Morph.FSContracts.Catalog;

/// <summary>
/// What to look a catalog asset up by: its id, its path, or both, and the strategy that says
/// which of them counts (and which is tried first). An F# record: equal when every field is equal.
/// </summary>
[Serializable]
[CompilationMapping(SourceConstructFlags.RecordType)]
public sealed class AssetResolveQuery : IEquatable<AssetResolveQuery>, IStructuralEquatable
{
    public AssetResolveQuery(FSharpOption<Guid> assetId, string assetPath, AssetResolveStrategy strategy)
    {
        AssetId = assetId;
        AssetPath = assetPath;
        Strategy = strategy;
    }

    [CompilationMapping(SourceConstructFlags.Field, 0)]
    public FSharpOption<Guid> AssetId { get; }

    [CompilationMapping(SourceConstructFlags.Field, 1)]
    public string AssetPath { get; }

    [CompilationMapping(SourceConstructFlags.Field, 2)]
    public AssetResolveStrategy Strategy { get; }

    public bool Equals(AssetResolveQuery obj) =>
        obj is not null
        && Equals(AssetId, obj.AssetId)
        && string.Equals(AssetPath, obj.AssetPath)
        && Equals(Strategy, obj.Strategy);

    public override bool Equals(object obj) => Equals(obj as AssetResolveQuery);

    public bool Equals(object obj, IEqualityComparer comp) => Equals(obj as AssetResolveQuery);

    public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

    public int GetHashCode(IEqualityComparer comp)
    {
        int num = 0;
        num = -1640531527 + ((Strategy?.GetHashCode() ?? 0) + ((num << 6) + (num >> 2)));
        num = -1640531527 + ((AssetPath?.GetHashCode() ?? 0) + ((num << 6) + (num >> 2)));
        return -1640531527 + ((AssetId?.GetHashCode() ?? 0) + ((num << 6) + (num >> 2)));
    }
}
