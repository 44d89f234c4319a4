/*
 * Decodes a vocabulary of typed symbols and passes each one to a struct visitor. Each symbol is a
 * type byte followed by a payload: 4 bytes for an int, 8 bytes for a double, a zero-terminated
 * UTF-8 string for text, or a number followed by a string for dual values. ScanQvdVocab walks a
 * span that is already in memory. ReadLargeVocabFromStream pulls the same layout from a FileStream
 * through a refilling buffer held by BufferHelper. Both stop at a zero type byte or when the data
 * runs out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;

namespace Morph.DataServices.Aux.Utils
{
    public static class QvdLowLevelHelper
    {
        /// <summary>
        /// Upper bound on the size that Utf8StringBuilder.Grow may request for its buffer.
        /// </summary>
        internal const int MaxArrayLength = 0x7FEFFFFF;

        /// <summary>
        /// Pulls a packed index out of bytes starting at firstBytePtr. It reads a 32-bit
        /// little-endian word, shifts it right by the bit offset, and keeps only the masked bits.
        /// For example, an offset of 3 with mask 0x1F yields bits 3 to 7.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static unsafe int ReadIndexStartingFromByte(ref QvdVectorDefinition def, byte* firstBytePtr)
        {
            // A zero bit width means the index is always 0, and no memory is read.
            if (def.BitWidth == 0) return 0;

            // This is an unaligned 4-byte read, so four bytes must be readable from firstBytePtr
            // even when the index is narrower.
            var value = *(uint*)firstBytePtr;
            value >>= def.BitOffsetInByte;
            value &= def.Mask;
            return (int)value;
        }

        /// <summary>
        /// Decodes the zero-terminated UTF-8 string at cursor and moves cursor past its terminator.
        /// The scan never reads at or beyond end. If the string runs to end without a terminator,
        /// cursor ends up one past end, which stops the caller's loop.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static unsafe string GetStr(ref byte* cursor, byte* end)
        {
            var strLen = 0;
            while (cursor + strLen < end && cursor[strLen] != 0) strLen++;

            if (strLen > 0 && cursor <= end)
            {
                // Fast decode
                var s = Encoding.UTF8.GetString(cursor, strLen);

                cursor += strLen + 1; // skip whole string + terminating zero
                return s;
            }

            // An empty string still takes up its terminator byte, so cursor moves forward by one.
            cursor += 1; // skip space till this zero terminator
            return string.Empty;
        }

        /// <summary>
        /// Moves past a zero-terminated string in the same way as GetStr but without decoding it,
        /// and returns the position after the terminator.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static unsafe byte* SkipString(byte* cursor, byte* end)
        {
            while (cursor < end && *cursor != 0) cursor++;
            cursor++;  // extra ++, because we process terminating zero here, otherwise it will be processed as empty string

            return cursor;
        }
        
        /// <summary>
        /// Walks the vocabulary symbol by symbol. The visitor is passed by ref and is constrained
        /// to a struct, so its callbacks update the caller's own instance.
        /// </summary>
        public static unsafe void ScanQvdVocab<T>(ref T visitor, ReadOnlySpan<byte> bytes, CancellationToken token) where T : struct, IQvdVocabVisitor
        {
            // Stays false until a dual symbol has been reported in full. After that, the visitor's
            // ShouldSkipDualText decides whether later dual symbols are reduced to their number
            // alone.
            var dualMode = false;
            var nbytes = bytes.Length;

            fixed (byte* ptr = &bytes.GetPinnableReference()) // must be body, because ReadOnlySpan can be located in the stack
            {
                var cursor = ptr;
                var end = ptr + nbytes;

                while (cursor < end)
                {
                    // Cancellation is checked once per symbol, so a long scan can be stopped
                    // between symbols.
                    token.ThrowIfCancellationRequested();
                    var type = (QvdType)(*cursor++);

                    switch (type)
                    {
                        case QvdType.NullTerm:
                            return; // 00 - meta end terminator — not a symbol
                        case QvdType.Int:
                        {
                            // Fixed-size payloads are bounds-checked before they are read. A
                            // truncated value ends the scan with OnOutOfBounds instead of reading
                            // past the span.
                            if (end - cursor < 4)
                            {
                                visitor.OnOutOfBounds();
                                return;
                            }

                            var i = *(int*)cursor;
                            visitor.OnInt(i);

                            cursor += 4;
                            break;
                        }
                        case QvdType.Double:
                        {
                            if (end - cursor < 8)
                            {
                                visitor.OnOutOfBounds();
                                return;
                            }

                            var d = *(double*)cursor;
                            visitor.OnDouble(d);

                            cursor += 8;
                            break;
                        }
                        case QvdType.Text:
                        {
                            var s = GetStr(ref cursor, end);
                            visitor.OnText(s);
                            break;
                        }
                        case QvdType.DualInt:
                        {
                            if (end - cursor < 4)
                            {
                                visitor.OnOutOfBounds();
                                return;
                            }

                            var i = *(int*)cursor;
                            cursor += 4;

                            // Once dualMode is set it is never read again from the visitor, and
                            // every later dual symbol only reports its number while its text is
                            // skipped undecoded.
                            if (dualMode)
                            {
                                visitor.OnInt(i); // dual copy mode, optimization
                                cursor = SkipString(cursor, end);
                            }
                            else
                            {
                                var s = GetStr(ref cursor, end);
                                visitor.OnDualInt(i, s);
                                // The visitor's answer is sampled right after the first dual
                                // callback.
                                dualMode = visitor.ShouldSkipDualText;
                            }
                            break;
                        }
                        case QvdType.DualDouble:
                        {
                            if (end - cursor < 8)
                            {
                                visitor.OnOutOfBounds();
                                return;
                            }

                            var d = *(double*)cursor;
                            cursor += 8;

                            if (dualMode)
                            {
                                visitor.OnDouble(d); // dual copy mode, optimization
                                cursor = SkipString(cursor, end);
                            }
                            else
                            {
                                var s = GetStr(ref cursor, end);
                                visitor.OnDualDouble(d, s);
                                dualMode = visitor.ShouldSkipDualText;
                            }
                            break;
                        }
                        // An unknown type byte has no known payload length, so the next byte is
                        // read as a new type byte.
                        default:
                            visitor.OnUnknown();
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Growable byte buffer that gathers a string's UTF-8 bytes one at a time, so it can be
        /// decoded in a single call. It starts at 1024 bytes.
        /// </summary>
        private class Utf8StringBuilder
        {

            private byte[] _buffer = new byte[1024];
            private int _usedLength = 0;

            public void Clear() => _usedLength = 0;

            /// <summary>
            /// Decodes the gathered bytes and resets the length, so the same array can be reused
            /// for the next string.
            /// </summary>
            public string ToStringAndClear()
            {

                var result = Encoding.UTF8.GetString(_buffer, 0, _usedLength);

                Clear();

                return result;
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void Add(byte b)
            {
                if (_usedLength >= _buffer.Length) Grow();

                _buffer[_usedLength] = b;
                _usedLength += 1;
            }

            private void Grow()
            {
                // Doubles capacity, capped at MaxArrayLength, and copies the old contents to the
                // front of the new array.
                var newBuffer = new byte[Math.Min(_buffer.Length * 2, MaxArrayLength)];

                var oldSpan = new Span<byte>(_buffer);
                var oldSpanPart = oldSpan.Slice(0, _buffer.Length);
                var newSpan = new Span<byte>(newBuffer, 0, _buffer.Length);

                oldSpanPart.CopyTo(newSpan);

                _buffer = newBuffer;
            }
        }

        /// <summary>
        /// Reading state for a buffered pass over the vocabulary in a stream. BaseBufferPtr must
        /// point to the pinned start of Buffer. Cursor moves through the buffer, and FillBufferImpl
        /// slides unread bytes to the front and tops the buffer up from the stream.
        /// </summary>
        private ref struct BufferHelper
        {
            internal FileStream Stream;
            internal byte[] Buffer;
            internal unsafe byte* BaseBufferPtr;
            internal unsafe byte* Cursor;
            
            /// <summary>
            /// Both end pointers are computed from BaseBufferPtr: one from the buffer's capacity,
            /// the other from the count of the last read.
            /// </summary>
            internal unsafe byte* EndBufferPtr => BaseBufferPtr + BufferLen;
            internal unsafe byte* EndDataPtr => BaseBufferPtr + UsedBufferSize;
            
            internal int BufferLen;
            internal int UsedBufferSize;

            internal unsafe int BufferOffset => (int)(Cursor - BaseBufferPtr);
            /// <summary>
            /// Bytes from Cursor to the end of the buffer's capacity. Refill decisions are based on
            /// this value.
            /// </summary>
            internal unsafe int FreeSpace => (int)(EndBufferPtr - Cursor);

            /// <summary>
            /// TotalBytesFetched counts bytes pulled from the stream, and TotalBytesRead counts
            /// bytes consumed through Cursor. BytesLeft limits each stream read so it never goes
            /// past the vocabulary length.
            /// </summary>
            internal long TotalBytesFetched;
            internal long TotalBytesRead;
            internal long TotalVocabLen;
            internal long BytesLeft => TotalVocabLen - TotalBytesFetched;

            private Utf8StringBuilder _utf8builder;

            /// <summary>
            /// Scanning is over once the consumed bytes reach the vocabulary length, even if the
            /// stream holds more data.
            /// </summary>
            internal bool Ended => TotalBytesRead >= TotalVocabLen;

            // ReSharper disable once MemberCanBePrivate.Global
            internal unsafe BufferHelper(FileStream fs, byte[] buffer, byte* basePtr, long vocabLength)
            {
                Stream = fs;
                Buffer = buffer;
                BaseBufferPtr = basePtr;
                Cursor = basePtr;
                BufferLen = buffer.Length;
                TotalVocabLen = vocabLength;
                TotalBytesRead = 0;
                TotalBytesFetched = 0;
                UsedBufferSize = 0;

                _utf8builder = new Utf8StringBuilder();

                // The first fill has no leftovers to keep, so reading starts at offset 0.
                FillBufferImpl(false);
            }

            /// <summary>
            /// Each fixed-size read first ensures the whole value is in the buffer. A value that
            /// straddles the buffer edge is therefore moved to the front before it is dereferenced.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            internal unsafe double ReadDouble()
            {
                ReadFullValueToBufferIfNeeded(8);
                var d = *(double*)Cursor;
                Cursor += 8;
                TotalBytesRead += 8;
                return d;
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            internal unsafe int ReadInt()
            {
                ReadFullValueToBufferIfNeeded(4);
                var i = *(int*)Cursor;
                Cursor += 4;
                TotalBytesRead += 4;
                return i;
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            internal unsafe byte ReadByte()
            {
                ReadFullValueToBufferIfNeeded(1);
                var b = *Cursor;
                Cursor += 1;
                TotalBytesRead += 1;
                return b;
            }

            /// <summary>
            /// Consumes bytes up to and including a zero, or until the vocabulary length is
            /// reached, without building a string.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            internal unsafe void SkipString()
            {
                byte b = 0;

                do
                {
                    ReadFullValueToBufferIfNeeded(1);  // it's an unlikely branch, predictor may predict it incorretly with very small return cost

                    b = *Cursor;
                    Cursor += 1;
                    TotalBytesRead += 1;
                }
                while (b != 0 && !Ended);
            }

            /// <summary>
            /// Gathers bytes into the shared builder until a zero terminator or the end of the
            /// vocabulary. The terminator is consumed but not added.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            internal unsafe string ReadString()
            {
                _utf8builder.Clear();
                byte b = 0;

                do
                {
                    ReadFullValueToBufferIfNeeded(1);  // it's an unlikely branch, predictor may predict it incorretly with very small return cost

                    b = *Cursor;
                    Cursor += 1;
                    TotalBytesRead += 1;

                    if (b == 0) break;

                    _utf8builder.Add(b);

                }
                while (!Ended);

                return _utf8builder.ToStringAndClear();
            }

            /// <summary>
            /// For example, with a 1,048,576-byte buffer and Cursor at offset 1,048,574, ReadInt
            /// needs 4 bytes but only 2 are free. That triggers a refill that keeps those 2 bytes.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            internal void ReadFullValueToBufferIfNeeded(int numBytes)
            {
                // fills buffer only if we don't have enough to read a value,
                // works under assumption that type of the value is determined by reading only one byte from the buffer
                if (FreeSpace >= numBytes) return;

                FillBufferImpl(true);
            }
            
            /// <summary>
            /// Kept out of line so that the frequent no-refill path in the read methods stays
            /// small.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal unsafe void FillBufferImpl(bool copyLeftoverBytesToStart)
            {
                // there are still contents in the buffer, but not enough, copy to the beginning of the buffer

                var numLeftovers = FreeSpace;
                // The leftover copy uses Span.CopyTo, which handles source and destination ranges
                // that overlap inside the same array.
                if (copyLeftoverBytesToStart && numLeftovers > 0)
                {
                    var src = new Span<byte>(Buffer, BufferOffset, numLeftovers);
                    var dst = new Span<byte>(Buffer, 0, numLeftovers);
                    src.CopyTo(dst);
                }
                else numLeftovers = 0; // if leftover copying is not executed, leftovers = 0

                // Reads enough to fill the space after the leftovers, but no more than the bytes
                // still owed by the vocabulary.
                var numBytesToRead = (int)Math.Min(BufferLen - numLeftovers, BytesLeft);
                var dstCopyOffset = numLeftovers; // if we copied leftovers, start filling buffer after leftovers, from zero otherwise

                // read data only in such a way so we don't go beyond the end of the vocab
                var numRead = Stream.Read(Buffer, dstCopyOffset, numBytesToRead);

                // After the move, the leftover bytes begin at offset 0, so the cursor is reset to
                // the buffer start to point at the first unread byte.
                Cursor = BaseBufferPtr; // offset the cursor to the beginning of the buffer, leftover bytes are copied to the buffered bytes live,
                                        // but the cursor is still pointing to the next nudread byte
                UsedBufferSize = numRead;

                // A read that returns fewer bytes than requested is treated as a truncated stream
                // and ends the scan with EndOfStreamException.
                if (numRead < numBytesToRead)
                    throw new EndOfStreamException("Stream is shorter than expected");

                TotalBytesFetched += numRead;

                if (TotalBytesRead > TotalVocabLen) throw new Exception("Invalid read past end of vocabulary data.");
            }
        }

        /// <summary>Reads a vocabulary table of any length from the stream through a fixed 1 MB buffer.</summary>
        public static unsafe void ReadLargeVocabFromStream<T>(ref T visitor, FileStream stream, long vocabLengthInBytes, int vocabSymbolCount, CancellationToken token) where T : struct, IQvdVocabVisitor
        {
            var dualMode = false;

            // The buffer is allocated once per call and stays pinned by the fixed block, so
            // BufferHelper can hold raw pointers into it.
            var buffer = new byte[1024 * 1024]; // 1 MB
            fixed (byte* ptr = buffer)
            {
                var outerPosition = stream.Position;

                // Reading starts at the stream's current position, and the constructor already
                // fills the buffer.
                var helper = new BufferHelper(stream, buffer, ptr, vocabLengthInBytes);

                var symbolCount = 0;

                while (!helper.Ended)
                {
                    token.ThrowIfCancellationRequested();

                    var type = (QvdType)helper.ReadByte();
                    // Every type byte other than the terminator is counted, including unknown
                    // ones, for comparison with vocabSymbolCount after the loop.
                    if (type != QvdType.NullTerm) symbolCount++;
                    
                    switch (type)
                    {
                        // A zero type byte ends the vocabulary early, before its byte length is
                        // used up.
                        case QvdType.NullTerm:
                            goto EndScanning;
                        case QvdType.Int:
                            visitor.OnInt(helper.ReadInt());
                            break;
                        case QvdType.Double:
                            visitor.OnDouble(helper.ReadDouble());
                            break;
                        case QvdType.Text:
                            visitor.OnText(helper.ReadString());
                            break;
                        case QvdType.DualInt:
                        {
                            var i = helper.ReadInt();
                            if(dualMode)
                            {
                                visitor.OnInt(i); // dual copy mode, optimization
                                helper.SkipString();
                                continue;
                            }
                            var s = helper.ReadString();
                            visitor.OnDualInt(i, s);
                            break;
                        }
                        case QvdType.DualDouble:
                        {
                            var d = helper.ReadDouble();
                            if (dualMode)
                            {
                                visitor.OnDouble(d); // dual copy mode, optimization
                                helper.SkipString();
                                continue;
                            }
                            var s = helper.ReadString();
                            visitor.OnDualDouble(d, s);
                            break;
                        }
                        // As in ScanQvdVocab, an unknown type byte consumes no payload.
                        default:
                            visitor.OnUnknown();
                            break;
                    }
                }
            EndScanning:
                var innerPosition = stream.Position;

                // A count mismatch is reported through OnOutOfBounds after scanning, whether the
                // loop ended at a terminator or at the byte length.
                if(symbolCount != vocabSymbolCount) visitor.OnOutOfBounds();
            }
        }
    }
}
