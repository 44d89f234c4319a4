// The equality members two records of the project metadata builder (ColumnBuilding.2.cs,
// ColumnBuilding.3.cs) implement but do not hold, written as the other records here have them:
// field by field with F# equality, hashes as declared beside them.
using System;
using System.Collections;
using Microsoft.FSharp.Core;
using ProtoColumn = Morph.FSContracts.ProtoColumn;

internal static partial class ColumnBuilding
{
    internal sealed partial class ColumnRecord13
    {
        /// <summary>
        /// The first five cells here, the other eight through ProtoColumnSetEquals (Morph.Engine.2.cs).
        /// </summary>
        internal bool EqualsWith(ColumnRecord13 other, IEqualityComparer comparer) =>
            other != null
            && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<ProtoColumn>(comparer, firstCell, other.firstCell)
            && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<ProtoColumn>(comparer, secondCell, other.secondCell)
            && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<ProtoColumn>(comparer, thirdCell, other.thirdCell)
            && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<ProtoColumn>(comparer, fourthCell, other.fourthCell)
            && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<ProtoColumn>(comparer, fifthCell, other.fifthCell)
            && ProtoColumnSetEquals(this, other, comparer, null);

        public bool Equals(ColumnRecord13 other) => EqualsWith(other, LanguagePrimitives.GenericEqualityERComparer);

        public bool Equals(object obj, IEqualityComparer comparer) => obj is ColumnRecord13 other && EqualsWith(other, comparer);

        public sealed override bool Equals(object obj) => obj is ColumnRecord13 other && Equals(other);

        public int GetHashCode(IEqualityComparer comparer) => HashColumnRecord(comparer, this, null);

        public sealed override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);
    }

    internal sealed partial class ConnectorContext
    {
        internal bool StructuralEquals(ConnectorContext other, IEqualityComparer comparer) =>
            LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<CallSelector>>(comparer, Calls, other.Calls)
            && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<ColumnTriple>>(comparer, Connectors, other.Connectors)
            && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<ColumnTriple2>>(comparer, Paths, other.Paths)
            && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<ProgramSelector>>(comparer, ExternalPrograms, other.ExternalPrograms)
            && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<ColumnPair>>(comparer, DependentTables, other.DependentTables)
            && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<GroupColumnPair>>(comparer, DependentGroups, other.DependentGroups);

        public bool Equals(ConnectorContext other) => other != null && StructuralEquals(other, LanguagePrimitives.GenericEqualityERComparer);

        public sealed override bool Equals(object obj) => obj is ConnectorContext other && Equals(other);
    }
}
