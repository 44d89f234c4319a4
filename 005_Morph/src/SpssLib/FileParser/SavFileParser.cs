/*
 * Reads the data section of an SPSS .sav file. Parse makes sure the metadata is parsed, holds a
 * lock on the stream for the whole enumeration and yields raw records one by one. ReadRecordValues
 * turns one such record into a value per variable, using the variable records, encoding and very
 * long string table from the metadata. Strings are decoded from a first block plus the
 * continuation entries after it, and very long strings are joined from several such segments, with
 * one decoder and one builder reused across values.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using SpssLib;
using SpssLib.FileParser.Records;
using SpssLib.SpssDataset;
using SpssLib.FileParser.Types;

namespace SpssLib.FileParser
{
    /// <summary>
    /// This class encapsulates the logic that is required to open and process a SPSS
    /// SAV "system" file.
    /// </summary>
    public partial class SavFileParser : IDisposable
    {
        #region ReadData
        /// <summary>
        /// Parses the SPSS .sav file and returns an enumerable of its raw data records,
        /// each holding the bytes of the record's values.
        /// </summary>
        public IEnumerable<byte[][]> Parse()
        {
            if (!this.MetaDataParsed)
                this.ParseMetaData();

            var sav = this.Stream;
            var lockTaken = false;
            try
            {
                // The monitor is released only in the finally block, which for an iterator runs
                // when enumeration ends or the enumerator is disposed, so the lock stays held
                // between yields.
                System.Threading.Monitor.Enter(sav, ref lockTaken);

                // A known data offset lets a later enumeration rewind to the first data record; a
                // stream that cannot report its position or cannot seek makes this throw
                // NotSupportedException.
                if (this.dataPos != 0L)
                {
                    long pos;
                    try
                    {
                        pos = this.Stream.Position;
                    }
                    catch (NotSupportedException ex)
                    {
                        throw new NotSupportedException("Stream doesn't support seeking", ex);
                    }

                    if (pos != this.dataPos)
                    {
                        if (this.Stream.CanSeek)
                            this.Stream.Seek(this.dataPos, SeekOrigin.Begin);
                        else
                            throw new NotSupportedException("Stream doesn't support seeking");
                    }
                }
                else
                {
                    this.dataPos = -1L; // Don't know where Header section ends
                }

                byte[][] next;
                while ((next = this.ReadNextDataRecord()) is not null)
                    yield return next;
            }
            finally
            {
                if (lockTaken) System.Threading.Monitor.Exit(sav);
            }
        }
        #endregion

        /// <summary>
        /// Decodes the values of a raw data record, one per variable: numerals for numeric
        /// variables and text for string variables, very long strings being joined from their segments.
        /// </summary>
        /// <param name="record">The raw data record as returned by <see cref="Parse"/>.</param>
        public IEnumerable<object> ReadRecordValues(byte[][] record)
        {
            var encoding = this.MetaData.GetEncoding();
            var decoder = encoding.GetDecoder();
            var chars = new char[encoding.GetMaxCharCount(256)];
            var builder = new StringBuilder();
            var veryLongStringsDictionary = this.MetaData.VeryLongStringsDictionary;
            var variables = this.MetaData.VariableRecords;
            var variableCount = variables.Count;
            var index = 0;

            while (index < variableCount)
            {
                var bytes = ReadVariableValue(record, variables, out var variable, ref index);
                // Type 0 marks a numeric variable, a positive type a string of that many bytes,
                // and -1 a continuation entry of the preceding string.
                if (variable.Type == 0)
                {
                    yield return this.ParseNumericValue(bytes);
                    continue;
                }

                if (variable.Type > 0)
                {
                    // A name found in the very long strings table is read as several segments,
                    // each a string variable with its own continuations.
                    var segmentCount = 1;
                    if (veryLongStringsDictionary.ContainsKey(variable.Name))
                        segmentCount = VariableRecord.GetSegmentCount(veryLongStringsDictionary[variable.Name]);

                    while (true)
                    {
                        // charCount restarts for each segment while builder keeps the text of
                        // earlier segments.
                        var charCount = 0;
                        var width = variable.Type;
                        var length = bytes.Length;
                        var blockCount = 1;
                        chars = EnsureCharCapacity(chars, charCount + encoding.GetMaxCharCount(bytes.Length));
                        charCount += decoder.GetChars(bytes, 0, bytes.Length, chars, charCount, false);
                        // Continuations are taken until the collected bytes reach the declared
                        // width or a variable that is not a continuation comes next.
                        while (length < width && index < variableCount && variables[index].Type == -1)
                        {
                            bytes = ReadVariableValue(record, variables, out variable, ref index);
                            var byteCount = bytes.Length;
                            // Every 32nd block has its last byte left out of decoding, though its
                            // full length still counts toward the width: blockCount starts at 1
                            // for the first block, so blocks 32 and 64 are the ones trimmed.
                            if (++blockCount == 32)
                            {
                                byteCount--;
                                blockCount = 0;
                            }

                            chars = EnsureCharCapacity(chars, charCount + encoding.GetMaxCharCount(byteCount));
                            charCount += decoder.GetChars(bytes, 0, byteCount, chars, charCount, false);
                            length += bytes.Length;
                        }

                        // A string wider than 8 must end on a continuation; if none was read,
                        // variable is still the string itself and this throws.
                        if (width > 8 && variable.Type != -1)
                            throw new SpssFileFormatException("Missing string continuation in VariableRecord #" + index.ToString());

                        chars = EnsureCharCapacity(chars, charCount + encoding.GetMaxCharCount(0));
                        // Flushing with no input emits any characters the decoder still holds from
                        // a multibyte sequence cut at the segment's end.
                        charCount += decoder.GetChars(bytes, 0, 0, chars, charCount, true);
                        builder.Append(chars, 0, charCount);
                        // After the last segment the string is complete; otherwise the next
                        // variable is read as the start of the next segment.
                        if (--segmentCount <= 0)
                            break;

                        if (index >= variableCount)
                            throw new SpssFileFormatException("Missing string segment in VariableRecord #" + index.ToString());

                        bytes = ReadVariableValue(record, variables, out variable, ref index);
                    }

                    decoder.Reset();
                    var text = builder.ToString();
                    builder.Clear();
                    yield return text;
                    continue;
                }

                if (variable.Type == -1)
                    throw new SpssFileFormatException("Unexpected string continuation in VariableRecord #" + index.ToString());

                throw new SpssFileFormatException("Unexpected Type value in VariableRecord: " + variable.Type.ToString());
            }
        }

        /// <summary>
        /// Grows to at least the required size and at least double the current length, so 512 chars
        /// needing 600 become 1024, and needing 1500 become 1500.
        /// </summary>
        private static char[] EnsureCharCapacity(char[] chars, int required)
        {
            if (chars.Length < required)
                Array.Resize(ref chars, Math.Max(required, chars.Length * 2));
            return chars;
        }
    }
}
