/*
 * Supplies hand-written ordering, equality and hashing for Snapshot, Handle, Element,
 * Datum.RecordDatum, Frame and DataValue. Each comparer walks fields in a fixed priority and
 * returns the first non-zero result. Integer fields go through CompareInt32, so their results stay
 * in -1..1, and strings are compared ordinally. Hashes are folded with CombineHash; for Frame and
 * DataValue the fold starts from the union case number. The union comparers and equality methods
 * switch on the left value's Tag and cast the right value to the same case, so callers must pair
 * values of one case unless the method checks Kind first.
 */
using System;
using System.Collections;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

[AutoOpen]
internal static partial class ComparisonHelpers
{
    /// <summary>
    /// Added on every CombineHash step, so folding even a zero value into a zero hash yields a
    /// non-zero result.
    /// </summary>
    private const int HashSeed = -1640531527;

    /// <summary>
    /// Yields only -1, 0 or 1 from two boolean tests rather than subtracting, so extreme inputs
    /// such as int.MinValue against int.MaxValue can't overflow into the wrong sign; e.g. 5 vs 3
    /// gives 1 - 0 = 1.
    /// </summary>
    private static int CompareInt32(int left, int right)
    {
        return (left > right ? 1 : 0) - (left < right ? 1 : 0);
    }

    /// <summary>
    /// Mixes the running hash by adding its left shift by 6 and its arithmetic right shift by 2,
    /// then the new value and HashSeed. The result depends on the order in which values are folded,
    /// so swapping two calls changes the hash. Starting from hash 0, one step gives HashSeed +
    /// value.
    /// </summary>
    private static int CombineHash(int hash, int value)
    {
        return HashSeed + (value + ((hash << 6) + (hash >> 2)));
    }

    /// <summary>
    /// Spreads a 16-bit value across both halves of an int: the low half holds its bits unsigned
    /// and the high half holds them shifted up. For 1 this gives 0x00010001 (65537); for -1 the
    /// sign-extended shift fills every bit, giving -1.
    /// </summary>
    private static int HashInt16(short value)
    {
        return (ushort)value | value << 16;
    }

    /// <summary>
    /// Orders snapshots by Revision, then by Scope, Category, Group and Label compared ordinally,
    /// and stops at the first difference. string.CompareOrdinal can return any negative or positive
    /// number rather than -1/1, and it sorts a null string before any non-null one, so callers
    /// should test only the sign.
    /// </summary>
    internal static int CompareKey(Snapshot left, Snapshot right, Unit unit)
    {
        int result = CompareInt32(left.Revision, right.Revision);
        if (result != 0)
        {
            return result;
        }
        result = string.CompareOrdinal(left.Scope, right.Scope);
        if (result != 0)
        {
            return result;
        }
        result = string.CompareOrdinal(left.Category, right.Category);
        if (result != 0)
        {
            return result;
        }
        result = string.CompareOrdinal(left.Group, right.Group);
        if (result != 0)
        {
            return result;
        }
        return string.CompareOrdinal(left.Label, right.Label);
    }

    /// <summary>
    /// Orders by StartDate, EndDate, Major and Minor before falling back to the CompareKey fields.
    /// DateTime.Compare looks only at ticks, so two dates with the same ticks but different Kind
    /// count as equal. Name takes no part, so two snapshots that differ only in Name compare as 0.
    /// </summary>
    internal static int CompareWithDates(Snapshot left, Snapshot right, Unit unit)
    {
        int result = DateTime.Compare(left.StartDate, right.StartDate);
        if (result != 0)
        {
            return result;
        }
        result = DateTime.Compare(left.EndDate, right.EndDate);
        if (result != 0)
        {
            return result;
        }
        result = CompareInt32(left.Major, right.Major);
        if (result != 0)
        {
            return result;
        }
        result = CompareInt32(left.Minor, right.Minor);
        if (result != 0)
        {
            return result;
        }
        return CompareKey(left, right, null);
    }

    /// <summary>
    /// Uses the same field order as CompareKey: Revision first, then the four strings ordinally.
    /// </summary>
    internal static int CompareKeyOrdinal(Snapshot left, Snapshot right, Unit unit)
    {
        int result = CompareInt32(left.Revision, right.Revision);
        if (result != 0)
        {
            return result;
        }
        result = string.CompareOrdinal(left.Scope, right.Scope);
        if (result != 0)
        {
            return result;
        }
        result = string.CompareOrdinal(left.Category, right.Category);
        if (result != 0)
        {
            return result;
        }
        result = string.CompareOrdinal(left.Group, right.Group);
        if (result != 0)
        {
            return result;
        }
        return string.CompareOrdinal(left.Label, right.Label);
    }

    /// <summary>
    /// Uses the same date and version order as CompareWithDates but ends with CompareKeyOrdinal
    /// instead of CompareKey.
    /// </summary>
    internal static int CompareWithDatesOrdinal(Snapshot left, Snapshot right, Unit unit)
    {
        int result = DateTime.Compare(left.StartDate, right.StartDate);
        if (result != 0)
        {
            return result;
        }
        result = DateTime.Compare(left.EndDate, right.EndDate);
        if (result != 0)
        {
            return result;
        }
        result = CompareInt32(left.Major, right.Major);
        if (result != 0)
        {
            return result;
        }
        result = CompareInt32(left.Minor, right.Minor);
        if (result != 0)
        {
            return result;
        }
        return CompareKeyOrdinal(left, right, null);
    }

    /// <summary>
    /// True exactly when CompareWithDates would return 0, because it checks the same nine fields
    /// with tick-based date equality and ordinal string equality. Like that comparer, it ignores
    /// Name.
    /// </summary>
    internal static bool KeyEquals(Snapshot left, Snapshot right, Unit unit)
    {
        return DateTime.Equals(left.StartDate, right.StartDate)
            && DateTime.Equals(left.EndDate, right.EndDate)
            && left.Major == right.Major
            && left.Minor == right.Minor
            && left.Revision == right.Revision
            && string.Equals(left.Scope, right.Scope)
            && string.Equals(left.Category, right.Category)
            && string.Equals(left.Group, right.Group)
            && string.Equals(left.Label, right.Label);
    }

    /// <summary>
    /// Works like KeyEquals but also requires an equal Name, which is checked first; two null Names
    /// count as equal under string.Equals.
    /// </summary>
    internal static bool FullEquals(Snapshot left, Snapshot right, Unit unit)
    {
        return string.Equals(left.Name, right.Name)
            && DateTime.Equals(left.StartDate, right.StartDate)
            && DateTime.Equals(left.EndDate, right.EndDate)
            && left.Major == right.Major
            && left.Minor == right.Minor
            && left.Revision == right.Revision
            && string.Equals(left.Scope, right.Scope)
            && string.Equals(left.Category, right.Category)
            && string.Equals(left.Group, right.Group)
            && string.Equals(left.Label, right.Label);
    }

    /// <summary>
    /// Lexicographic order over First, Second, Third and Fourth; e.g. (1,2,9,9) sorts before
    /// (1,3,0,0) because Second decides.
    /// </summary>
    internal static int ComparePosition(Handle left, Handle right, Unit unit)
    {
        int result = CompareInt32(left.First, right.First);
        if (result != 0)
        {
            return result;
        }
        result = CompareInt32(left.Second, right.Second);
        if (result != 0)
        {
            return result;
        }
        result = CompareInt32(left.Third, right.Third);
        if (result != 0)
        {
            return result;
        }
        return CompareInt32(left.Fourth, right.Fourth);
    }

    /// <summary>
    /// Uses the same four-field order as ComparePosition.
    /// </summary>
    internal static int ComparePositionPlain(Handle left, Handle right, Unit unit)
    {
        int result = CompareInt32(left.First, right.First);
        if (result != 0)
        {
            return result;
        }
        result = CompareInt32(left.Second, right.Second);
        if (result != 0)
        {
            return result;
        }
        result = CompareInt32(left.Third, right.Third);
        if (result != 0)
        {
            return result;
        }
        return CompareInt32(left.Fourth, right.Fourth);
    }

    /// <summary>
    /// Orders by Value3 through Value6 only; Value1 and Value2 don't affect the result.
    /// </summary>
    internal static int CompareFingerprint(Element left, Element right, Unit unit)
    {
        int result = CompareInt32(left.Value3, right.Value3);
        if (result != 0)
        {
            return result;
        }
        result = CompareInt32(left.Value4, right.Value4);
        if (result != 0)
        {
            return result;
        }
        result = CompareInt32(left.Value5, right.Value5);
        if (result != 0)
        {
            return result;
        }
        return CompareInt32(left.Value6, right.Value6);
    }

    /// <summary>
    /// Uses the same fields and order as CompareFingerprint.
    /// </summary>
    internal static int CompareFingerprintPlain(Element left, Element right, Unit unit)
    {
        int result = CompareInt32(left.Value3, right.Value3);
        if (result != 0)
        {
            return result;
        }
        result = CompareInt32(left.Value4, right.Value4);
        if (result != 0)
        {
            return result;
        }
        result = CompareInt32(left.Value5, right.Value5);
        if (result != 0)
        {
            return result;
        }
        return CompareInt32(left.Value6, right.Value6);
    }

    /// <summary>
    /// Folds all six fields from Value6 down to Value1, each widened by HashInt16, so Value1 enters
    /// last and is only added, never shifted. The first step gives HashSeed + HashInt16(Value6).
    /// </summary>
    internal static int FingerprintHash(Element element, Unit unit)
    {
        int hash = 0;
        hash = CombineHash(hash, HashInt16(element.Value6));
        hash = CombineHash(hash, HashInt16(element.Value5));
        hash = CombineHash(hash, HashInt16(element.Value4));
        hash = CombineHash(hash, HashInt16(element.Value3));
        hash = CombineHash(hash, HashInt16(element.Value2));
        hash = CombineHash(hash, HashInt16(element.Value1));
        return hash;
    }

    /// <summary>
    /// Lexicographic order over Value1 to Value4 of the record case.
    /// </summary>
    internal static int CompareRegion(Datum.RecordDatum left, Datum.RecordDatum right, Unit unit)
    {
        int result = CompareInt32(left.Value1, right.Value1);
        if (result != 0)
        {
            return result;
        }
        result = CompareInt32(left.Value2, right.Value2);
        if (result != 0)
        {
            return result;
        }
        result = CompareInt32(left.Value3, right.Value3);
        if (result != 0)
        {
            return result;
        }
        return CompareInt32(left.Value4, right.Value4);
    }

    internal static int CompareRegionPlain(Datum.RecordDatum left, Datum.RecordDatum right, Unit unit)
    {
        int result = CompareInt32(left.Value1, right.Value1);
        if (result != 0)
        {
            return result;
        }
        result = CompareInt32(left.Value2, right.Value2);
        if (result != 0)
        {
            return result;
        }
        result = CompareInt32(left.Value3, right.Value3);
        if (result != 0)
        {
            return result;
        }
        return CompareInt32(left.Value4, right.Value4);
    }

    /// <summary>
    /// Delegates to CompareTreeWith, using F#'s generic comparer for nested list items and byte
    /// arrays.
    /// </summary>
    internal static int CompareTree(Frame left, Frame right, Unit unit)
    {
        return CompareTreeWith(LanguagePrimitives.GenericComparer, left, right, null);
    }

    /// <summary>
    /// Switches on left's Tag and casts right to the same case, so right must be that case too or
    /// the cast throws InvalidCastException. Lists compare through FSharpList's structural
    /// CompareTo with the given comparer. Byte frames compare Code before Payload, and list-byte
    /// frames compare Items, then Count, then Data. Any other tag compares as 0.
    /// </summary>
    internal static int CompareTreeWith(IComparer comparer, Frame left, Frame right, Unit unit)
    {
        switch (left.Tag)
        {
            case 0:
            {
                FSharpList<Datum> leftItems = ((Frame.ListFrame)left).Items;
                FSharpList<Datum> rightItems = ((Frame.ListFrame)right).Items;
                return leftItems.CompareTo(rightItems, comparer);
            }
            case 1:
            {
                Frame.BytesFrame leftBytes = (Frame.BytesFrame)left;
                Frame.BytesFrame rightBytes = (Frame.BytesFrame)right;
                int result = CompareInt32(leftBytes.Code, rightBytes.Code);
                if (result != 0)
                {
                    return result;
                }
                return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<byte[]>(comparer, leftBytes.Payload, rightBytes.Payload);
            }
            case 2:
            {
                Frame.ListBytesFrame leftList = (Frame.ListBytesFrame)left;
                Frame.ListBytesFrame rightList = (Frame.ListBytesFrame)right;
                int result = leftList.Items.CompareTo(rightList.Items, comparer);
                if (result != 0)
                {
                    return result;
                }
                result = CompareInt32(leftList.Count, rightList.Count);
                if (result != 0)
                {
                    return result;
                }
                return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<byte[]>(comparer, leftList.Data, rightList.Data);
            }
            default:
                return 0;
        }
    }

    /// <summary>
    /// Seeds the hash with the case number 0, 1 or 2, so frames with matching content in different
    /// cases tend to hash apart; the fields are then folded in a fixed order.
    /// </summary>
    internal static int TreeHash(IEqualityComparer comparer, Frame frame, Unit unit)
    {
        switch (frame.Tag)
        {
            case 0:
            {
                Frame.ListFrame list = (Frame.ListFrame)frame;
                int hash = 0;
                hash = CombineHash(hash, list.Items.GetHashCode(comparer));
                return hash;
            }
            case 1:
            {
                Frame.BytesFrame bytes = (Frame.BytesFrame)frame;
                int hash = 1;
                hash = CombineHash(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<byte[]>(comparer, bytes.Payload));
                // Payload is folded before Code; swapping these two lines would change every
                // byte-frame hash.
                hash = CombineHash(hash, bytes.Code);
                return hash;
            }
            case 2:
            {
                Frame.ListBytesFrame listBytes = (Frame.ListBytesFrame)frame;
                int hash = 2;
                hash = CombineHash(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<byte[]>(comparer, listBytes.Data));
                hash = CombineHash(hash, listBytes.Count);
                hash = CombineHash(hash, listBytes.Items.GetHashCode(comparer));
                return hash;
            }
            // Any other tag hashes to its Kind value alone.
            default:
                return frame.Kind;
        }
    }

    /// <summary>
    /// Rejects frames of different Kind before any cast; the casts then treat right as the same
    /// case as left. Nested lists and byte arrays compare through the supplied IEqualityComparer,
    /// and tags beyond 2 count as equal once Kind matches.
    /// </summary>
    internal static bool TreeEquals(Frame left, Frame right, IEqualityComparer comparer, Unit unit)
    {
        if (left.Kind != right.Kind)
        {
            return false;
        }
        switch (left.Tag)
        {
            case 0:
            {
                FSharpList<Datum> leftItems = ((Frame.ListFrame)left).Items;
                FSharpList<Datum> rightItems = ((Frame.ListFrame)right).Items;
                return leftItems.Equals(rightItems, comparer);
            }
            case 1:
            {
                Frame.BytesFrame leftBytes = (Frame.BytesFrame)left;
                Frame.BytesFrame rightBytes = (Frame.BytesFrame)right;
                return leftBytes.Code == rightBytes.Code
                    && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<byte[]>(comparer, leftBytes.Payload, rightBytes.Payload);
            }
            case 2:
            {
                Frame.ListBytesFrame leftList = (Frame.ListBytesFrame)left;
                Frame.ListBytesFrame rightList = (Frame.ListBytesFrame)right;
                return leftList.Items.Equals(rightList.Items, comparer)
                    && leftList.Count == rightList.Count
                    && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<byte[]>(comparer, leftList.Data, rightList.Data);
            }
            default:
                return true;
        }
    }

    /// <summary>
    /// Acts as one step in a chain. A positive previous result is returned unchanged, while zero or
    /// a negative value falls through to compare Position, then Key and Name ordinally, then Count.
    /// E.g. previous 2 returns 2 without reading either index, and previous 0 with Positions 4 and
    /// 7 returns -1.
    /// </summary>
    internal static int CompareIndex(Index left, Index right, int previous, Unit unit)
    {
        if (previous > 0)
        {
            return previous;
        }
        int result = CompareInt32(left.Position, right.Position);
        if (result != 0)
        {
            return result;
        }
        result = string.CompareOrdinal(left.Key, right.Key);
        if (result != 0)
        {
            return result;
        }
        result = string.CompareOrdinal(left.Name, right.Name);
        if (result != 0)
        {
            return result;
        }
        return CompareInt32(left.Count, right.Count);
    }

    /// <summary>
    /// The three direct tests cover every pair of ordinary numbers, so the comparer is reached only
    /// when at least one side is NaN, where &lt;, &gt; and == are all false. The NaN ordering is
    /// whatever that comparer decides.
    /// </summary>
    private static int CompareDouble(IComparer comparer, double left, double right)
    {
        if (left < right)
        {
            return -1;
        }
        if (left > right)
        {
            return 1;
        }
        if (left == right)
        {
            return 0;
        }
        return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<double>(comparer, left, right);
    }

    /// <summary>
    /// Shared by CompareDatum and CompareDatumWith; it casts right to left's case. The comparer is
    /// used only for the double case, the three date cases each compare their Date by ticks, text
    /// compares ordinally, and other tags yield 0.
    /// </summary>
    private static int CompareDatumCases(IComparer comparer, DataValue left, DataValue right)
    {
        switch (left.Tag)
        {
            case 0:
                return CompareDouble(comparer, ((DataValue.DoubleDatum)left).Value, ((DataValue.DoubleDatum)right).Value);
            case 1:
                return DateTime.Compare(((DataValue.DateCase)left).Date, ((DataValue.DateCase)right).Date);
            case 2:
                return DateTime.Compare(((DataValue.DateSpanValue)left).Date, ((DataValue.DateSpanValue)right).Date);
            case 3:
                return DateTime.Compare(((DataValue.DateStampValue)left).Date, ((DataValue.DateStampValue)right).Date);
            case 4:
                return string.CompareOrdinal(((DataValue.TextCase)left).Text, ((DataValue.TextCase)right).Text);
            default:
                return 0;
        }
    }

    /// <summary>
    /// Goes straight to the per-case comparison with F#'s generic comparer and no Kind check, so
    /// both values must already be the same case.
    /// </summary>
    internal static int CompareDatum(DataValue left, DataValue right, Unit unit)
    {
        return CompareDatumCases(LanguagePrimitives.GenericComparer, left, right);
    }

    /// <summary>
    /// Values of different Kind order by the difference of their Kind numbers; e.g. Kind 1 against
    /// Kind 4 gives -3. Only equal Kinds reach the per-case comparison.
    /// </summary>
    internal static int CompareDatumWith(IComparer comparer, DataValue left, DataValue right, Unit unit)
    {
        int leftKind = left.Kind;
        int rightKind = right.Kind;
        if (leftKind != rightKind)
        {
            return leftKind - rightKind;
        }
        return CompareDatumCases(comparer, left, right);
    }

    /// <summary>
    /// Folds the case number 0 to 4 with the case's field hash, so e.g. a DoubleDatum hashes to
    /// HashSeed plus its double hash. Text uses string.GetHashCode directly rather than the
    /// comparer, and a null text maps to 0. String hashes are not guaranteed stable across
    /// processes, so these values shouldn't be persisted.
    /// </summary>
    internal static int DatumHash(IEqualityComparer comparer, DataValue value, Unit unit)
    {
        switch (value.Tag)
        {
            case 0:
                return CombineHash(0, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<double>(comparer, ((DataValue.DoubleDatum)value).Value));
            case 1:
                return CombineHash(1, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<DateTime>(comparer, ((DataValue.DateCase)value).Date));
            case 2:
                return CombineHash(2, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<DateTime>(comparer, ((DataValue.DateSpanValue)value).Date));
            case 3:
                return CombineHash(3, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<DateTime>(comparer, ((DataValue.DateStampValue)value).Date));
            case 4:
            {
                string text = ((DataValue.TextCase)value).Text;
                return CombineHash(4, text == null ? 0 : text.GetHashCode());
            }
            default:
                return value.Kind;
        }
    }

    /// <summary>
    /// A null right gives false, but left is read without a check and must be non-null. After the
    /// Kind check, the cases are compared field by field.
    /// </summary>
    internal static bool DatumEquals(DataValue left, DataValue right, Unit unit)
    {
        if (right == null)
        {
            return false;
        }
        if (left.Kind != right.Kind)
        {
            return false;
        }
        switch (left.Tag)
        {
            case 0:
            {
                double leftValue = ((DataValue.DoubleDatum)left).Value;
                double rightValue = ((DataValue.DoubleDatum)right).Value;
                // Two NaNs count as equal here even though == alone says false, so NaN against NaN
                // returns true; 0.0 and -0.0 are already equal through ==.
                if (leftValue == rightValue)
                {
                    return true;
                }
                if (double.IsNaN(leftValue))
                {
                    return double.IsNaN(rightValue);
                }
                return false;
            }
            case 1:
                return DateTime.Equals(((DataValue.DateCase)left).Date, ((DataValue.DateCase)right).Date);
            case 2:
                return DateTime.Equals(((DataValue.DateSpanValue)left).Date, ((DataValue.DateSpanValue)right).Date);
            case 3:
                return DateTime.Equals(((DataValue.DateStampValue)left).Date, ((DataValue.DateStampValue)right).Date);
            case 4:
                // Ordinal equality, under which two null texts are equal.
                return string.Equals(((DataValue.TextCase)left).Text, ((DataValue.TextCase)right).Text);
            // Other tags are equal once their Kind matches.
            default:
                return true;
        }
    }
}
