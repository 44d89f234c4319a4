/*
 * Supplies a parsed record for the EBCDIC header type whose write, fill and metadata registration
 * all fail with the same NotSupportedException, plus a small generic pair of two read-only values
 * that compares by value.
 */
using SpssLib.FileParser;
using SpssLib.FileParser.Records;
using System.IO;
using System.Runtime.CompilerServices;
internal sealed class EbcdicHeaderUnsupportedRecord : ParsedRecord
{
    public EbcdicHeaderUnsupportedRecord()
    {
    }
    /// <summary>
    /// Builds a fresh exception on each call, so each throw site raises its own instance with one
    /// shared message.
    /// </summary>
    public System.NotSupportedException CreateNotSupportedException()
    {
        return new System.NotSupportedException("EBCDIC encoding is not supported");
    }
    public RecordType RecordType => RecordType.EbcdicHeaderRecord;
    public void WriteRecord(BinaryWriter writer)
    {
        throw CreateNotSupportedException();
    }
    public void FillRecord(DualBinaryReader reader)
    {
        throw CreateNotSupportedException();
    }
    public void RegisterMetadata(MetaData meta)
    {
        throw CreateNotSupportedException();
    }
}
internal sealed class Pair3<T0, T1>
{
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly T0 m0;
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly T1 m1;
    [System.Diagnostics.DebuggerHidden]
    public Pair3(T0 item1, T1 item2)
    {
        m0 = item1;
        m1 = item2;
    }
    public T0 GetFirst() => m0;
    public T1 GetSecond() => m1;
    [System.Diagnostics.DebuggerHidden]
    public override bool Equals(object obj)
    {
        // The as cast yields null for any other type, including pairs with different type
        // arguments, so those never compare equal; each item is then compared with its type's
        // default comparer, which accepts null items.
        Pair3<T0, T1> c = obj as Pair3<T0, T1>;
        return object.ReferenceEquals(this, c)
            || c != null
            && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(m0, c.m0)
            && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(m1, c.m1);
    }
    [System.Diagnostics.DebuggerHidden]
    public override int GetHashCode()
    {
        // Mixes the first item's hash into a fixed seed, multiplies, and adds the second item's
        // hash, so swapping the two items usually changes the result.
        return (2124238304 + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(m0)) * -1521134295
            + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(m1);
    }
    [System.Diagnostics.DebuggerHidden]
    public override string ToString()
    {
        return string.Format(null, "ValueTuple ({0}, {1})", m0?.ToString(), m1?.ToString());
    }
}
