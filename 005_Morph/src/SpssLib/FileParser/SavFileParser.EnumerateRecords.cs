using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using SpssLib.FileParser.Records;

namespace SpssLib.FileParser
{
    /// <summary>
    /// Provides methods for parsing and iterating data records in SPSS data files, as well as for accessing file's metadata.
    /// </summary>
    public partial class SavFileParser : IDisposable
    {
        /// <summary>
        /// Enumerates all data records of the file in their raw form.
        /// </summary>
        /// <returns>IEnumerable for iterating data records of SPSS data file.</returns>
        public IEnumerable<byte[][]> EnumerateDataRecords()
        {
            // Metadata have to be parsed first - otherwise there is no valid data
            if (!MetaDataParsed)
                ParseMetaData();

            // Will use ReadNextRecord which not only returns value, but also moves cursor -> lock stream
            var stream = Stream;
            // Records whether the lock was actually taken, so finally exits only a monitor that
            // was entered.
            var value = false;
            try
            {
                // The lock is held across every yield until enumeration ends or the enumerator is
                // disposed. Other threads locking the stream wait until then.
                Monitor.Enter(stream, ref value);
                // If we have enumerated anything, we need to move the stream back to the first data record
                if (this.dataRecordPosition != 0)
                {
                    long position;
                    try
                    {
                        // Non-seekable streams may throw here, and the exception is rewrapped with
                        // its cause.
                        position = Stream.Position;
                    }
                    catch (NotSupportedException e)
                    {
                        throw new NotSupportedException("Passed stream is not in supported format!", e);
                    }

                    // Seeks only when the stream has moved, so a non-seekable stream still works
                    // if it already sits at the first record.
                    if (position != this.dataRecordPosition)
                    {
                        // must be able to seek if enumerated data shall be moved
                        if (!Stream.CanSeek)
                        {
                            throw new NotSupportedException("Cannot seek in provided stream!");
                        }

                        // Seek position of first data record
                        Stream.Seek(this.dataRecordPosition, SeekOrigin.Begin);
                    }
                }
                else
                {
                    // mark it as invalid position for future enumerations
                    dataRecordPosition = -1;
                }

                // The actual enumeration
                var record = ReadNextDataRecord();
                // Enumeration ends when ReadNextDataRecord returns null.
                while (record != null)
                {
                    yield return record;
                    record = ReadNextDataRecord();
                }
            }
            finally
            {
                if (value)
                    Monitor.Exit(stream);
            }
        }

        /// <summary>
        /// Enumerates the values of a data record and returns them as objects.
        /// </summary>
        /// <param name="record">raw data record</param>
        /// <returns>IEnumerable for iterating the values of the data record.</returns>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        public IEnumerable<object> EnumerateRecords(byte[][] record)
        {
            // Prepare decoder for strings
            var encoding = MetaData.GetCharacterEncoding();
            // One decoder serves every string value and is reset after each one. A multi-byte
            // character split across segments still decodes whole, but state never carries into
            // the next value.
            var decoder = encoding.GetDecoder();
            // Sized for 256 bytes at first and grown on demand by EnsureCharCapacity.
            var chars = new char[encoding.GetMaxCharCount(256)];
            var sb = new System.Text.StringBuilder();

            var veryLongStringsDictionary = MetaData.VeryLongStringsDictionary;
            var variables = MetaData.VariableRecords;
            var nVariables = variables.Count;
            // ReadVariableBytes advances i, possibly past several variable records, so the loop
            // never increments it itself.
            var i = 0;

            while (i < nVariables)// <-- actual sequential enumeration
            {
                var bytes = ReadVariableBytes(record, variables, out var variable, ref i);
                // Numeric variable
                if (variable.Type == 0)
                {
                    yield return ParseNumericValue(bytes);
                }
                // String
                else if (variable.Type > 0)
                {
                    int nVars = 1;
                    // A very long string is stored as several segments; nVars is their count, and
                    // all segments are joined into one value.
                    if (veryLongStringsDictionary.ContainsKey(variable.Name))
                        nVars = VariableRecord.GetSegmentCount(veryLongStringsDictionary[variable.Name]);

                    while (true)
                    {
                        // Reset per segment, because each segment's characters are appended to sb
                        // before the buffer is reused.
                        var value_charpos = 0;
                        // For a string variable, Type holds its width in bytes.
                        var bytesLength = variable.Type;

                        // First part of the string
                        var length = bytes.Length;

                        var elements_in_row = 1;

                        chars = EnsureCharCapacity(chars, value_charpos + encoding.GetMaxCharCount(bytes.Length));
                        value_charpos += decoder.GetChars(bytes, 0, bytes.Length, chars, value_charpos);

                        // Read while there are remaining parts of the string are data - see padding
                        while ((length < bytesLength) &&
                                (i < nVariables && variables[i].Type == -1))
                        {
                            // Continuation records have type -1 and are read until the bytes reach
                            // the declared width.
                            bytes = ReadVariableBytes(record, variables, out variable, ref i);

                            // Padding - each row should be 32 values
                            var bytesLength2 = bytes.Length;
                            // The first chunk counts as 1, so the 32nd chunk decodes one byte
                            // fewer. The counter then restarts at 0, and length still adds the
                            // full chunk.
                            if ((++elements_in_row) == 32)
                            {
                                bytesLength2--;
                                elements_in_row = 0;
                            }

                            chars = EnsureCharCapacity(chars, value_charpos + encoding.GetMaxCharCount(bytesLength2));
                            value_charpos += decoder.GetChars(bytes, 0, bytesLength2, chars, value_charpos);
                            length += bytes.Length;
                        }

                        // Error regarding structure of string
                        if (bytesLength > 8 && variable.Type != -1)
                        {
                            // A width over 8 must end on a -1 continuation; reaching any other
                            // type here is a malformed file.
                            throw new SpssFileFormatException("Malformed SPSS file. " +
                                "Expected continuation of long string but found other type instead of -1, elem #" + i.ToString());
                        }

                        // Load rest of string
                        chars = EnsureCharCapacity(chars, value_charpos + encoding.GetMaxCharCount(0));
                        // Flushing emits any bytes the decoder still holds from an incomplete
                        // character.
                        value_charpos += decoder.GetChars(bytes, 0, 0, chars, value_charpos, true);
                        sb.Append(chars, 0, value_charpos);

                        // Continue while there are additional blocks
                        if (--nVars <= 0)
                            break;

                        // The next segment of a very long string starts at the following variable
                        // record.
                        bytes = ReadVariableBytes(record, variables, out variable, ref i);
                    }
                    decoder.Reset();

                    // Yield result
                    var str = sb.ToString();
                    sb.Clear();
                    yield return str;
                }
                // Continuation segment without a preceding string
                else if (variable.Type == -1)
                {
                    // A -1 record at the start of a value is a continuation with no string before
                    // it.
                    throw new SpssFileFormatException("Malformed SPSS file. Encountered unexpected " +
                        "-1 type variable, elem #" + i.ToString());
                }
                // Error
                else
                {
                    throw new SpssFileFormatException("Malformed SPSS file. Encountered unknown variable " +
                        "type " + variable.Type.ToString());
                }
            }
        }
    }
}
