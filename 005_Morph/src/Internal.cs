/*
 * Walks a buffer of kind-tagged records, storing one tag byte per record in an attribute array,
 * then counts those tags. Scan reads each kind byte, stores Error or Warning at the next attribute
 * slot and skips the record: fixed-size kinds by a set byte count, string kinds by a header plus a
 * zero-terminated run. Tally reads tags back at an offset from the constructor index, and
 * SetBuffer swaps the array both use.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using Morph.CSContracts.Util;
using Morph.CSContracts.Localization;

internal sealed partial class RecordScanner
{
    private byte[] _attr;

    private int _lastAttrIndex;

    public int zeroCount;

    public int oneCount;

    public int twoCount;

    internal RecordScanner(int cacheSize, int idx)
    {
        _attr = new byte[cacheSize];
        _lastAttrIndex = idx;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal void Tally(int idx)
    {
        // A nonzero base index with idx 0 counts as a zero entry without reading the array; with
        // base 3, Tally(0) only bumps zeroCount.
        if (_lastAttrIndex != 0 && idx == 0)
        {
            zeroCount += 1;
            return;
        }

        // Tags other than Error and Warning are counted nowhere.
        switch (_attr[_lastAttrIndex + idx])
        {
            case (byte)ByteTag.Error:
                oneCount += 1;
                break;
            case (byte)ByteTag.Warning:
                twoCount += 1;
                break;
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void ValueLookAhead(ReadOnlySpan<byte> messages, int messagesCount, ref int i)
    {
        // Stops on the first zero byte or at the end; the final step moves past the terminator, so
        // i can end one past messagesCount.
        while (i < messagesCount && messages[i] != 0)
        {
            i += 1;
        }
        i += 1;
    }

    internal void Scan(ReadOnlySpan<byte> messages, CancellationToken cancellationToken)
    {
        int tMsgCount = messages.Length;
        int rIdx = 0;
        int attrIdx = 0;

        // A zero kind byte ends the scan, as does the end of the span.
        while (rIdx < tMsgCount && messages[rIdx] != 0)
        {
            cancellationToken.ThrowIfCancellationRequested();

            switch ((RecordKind)messages[rIdx])
            {
                case RecordKind.Double:
                    _attr[attrIdx] = (byte)ByteTag.Error;
                    // E.g. a Double at index 0 moves the cursor to 5, the next record's kind byte.
                    rIdx += 5;
                    break;

                case RecordKind.Variable:
                    _attr[attrIdx] = (byte)ByteTag.Error;
                    rIdx += 9;
                    break;

                case RecordKind.WideString:
                    _attr[attrIdx] = (byte)ByteTag.Warning;
                    rIdx += 1;
                    ValueLookAhead(messages, tMsgCount, ref rIdx);
                    break;

                case RecordKind.String:
                    _attr[attrIdx] = (byte)ByteTag.Error;
                    rIdx += 5;
                    ValueLookAhead(messages, tMsgCount, ref rIdx);
                    break;

                case RecordKind.Int64:
                    _attr[attrIdx] = (byte)ByteTag.Error;
                    rIdx += 9;
                    ValueLookAhead(messages, tMsgCount, ref rIdx);
                    break;

                default:
                    throw new Exception(Localizer.Localize("Invalid message type"));
            }
            attrIdx++;
        }
    }

    internal void SetBuffer(byte[] attr)
    {
        _attr = attr;
    }
}
