/*
 * Turns raw data records of a SAV file into one value per variable.
 * ProviderSideDataRecordsEnumeration parses the metadata when needed, locks the stream for the
 * whole enumeration, moves to the data part and yields raw records. DataRecordsEnumeration then
 * walks the variable records in step with a record's value slots through a shared index that
 * GetNextValue advances. It yields parsed numbers for type 0 and, for positive types, text joined
 * from the variable's continuation slots (type -1) and, for very long strings, from several
 * segments. DecodeChars passes every slot through one decoder, so a multi-byte character split
 * across slots still decodes correctly.
 */
namespace SpssLib.FileParser
{
    using SpssLib.DataReader;
    using SpssLib.FileParser.Records;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;

    /// <summary>
    /// A parser for the native SAV file format.
    /// </summary>
    /// <remarks>
    /// See the original specification of the SPSS file format:
    /// https://www.gnu.org/software/pspp/manual/html_node/System-File-Format.html
    /// </remarks>
    public partial class SavFileParser : IDisposable
    {
        /// <summary>
        /// Enumeration of the values of a record, one value per variable.
        /// Numeric variables yield their parsed value, string variables yield
        /// the decoded text joined from all their segments.
        /// </summary>
        private IEnumerable<object> DataRecordsEnumeration(byte[][] record)
        {
            // A single decoder is kept across the slots of a string so incomplete byte sequences
            // carry over; it is reset after each string.
            var decoder = MetaData.GetEncoding().GetDecoder();
            // Starts sized for 256 bytes; DecodeChars enlarges it when a string needs more.
            var chars = new char[MetaData.GetEncoding().GetMaxCharCount(256)];
            var builder = new StringBuilder();
            var veryLongStrings = MetaData.VeryLongStringsDictionary;
            var variables = MetaData.VariableRecords;
            int variableCount = variables.Count;
            // Advanced by GetNextValue, which consumes one variable record per value slot; the
            // loop ends once every variable record is used.
            int index = 0;

            while (index < variableCount)
            {
                VariableRecord variable;
                byte[] value = GetNextValue(record, variables, out variable, ref index);

                if (variable.Type == 0)
                {
                    yield return ParseNumber(value);
                }
                else if (variable.Type > 0)
                {
                    // A very long string spans several string variables; the dictionary width
                    // gives how many segments to join, and by default there is one.
                    int segments = 1;
                    if (veryLongStrings.ContainsKey(variable.Name))
                    {
                        segments = VariableRecord.GetLongStringSegmentCount(veryLongStrings[variable.Name]);
                    }

                    while (true)
                    {
                        int charCount = 0;
                        // Each segment's width comes from the string variable that begins it.
                        int width = variable.Type;
                        int bytesRead = value.Length;
                        // Counts the slots read in this segment. When the count reaches 32, the
                        // last byte of that slot is left out of the decoded text and the count
                        // restarts at zero.
                        int blocks = 1;
                        charCount += DecodeChars(decoder, value, value.Length, ref chars, charCount, false);

                        // Continuation slots are consumed while fewer bytes than the width have
                        // been read and the next variable is of type -1.
                        while (bytesRead < width && index < variableCount && variables[index].Type == -1)
                        {
                            value = GetNextValue(record, variables, out variable, ref index);
                            int length = value.Length;
                            if ((blocks = blocks + 1) == 32)
                            {
                                length--;
                                blocks = 0;
                            }

                            charCount += DecodeChars(decoder, value, length, ref chars, charCount, false);
                            // The full slot length is counted even when one byte was left out of
                            // decoding.
                            bytesRead += value.Length;
                        }

                        // A width above 8 needs at least one continuation slot; if the last
                        // variable consumed is not of type -1, the record layout is rejected and
                        // the exception message includes the index.
                        if (width > 8 && variable.Type != -1)
                        {
                            throw new SpssFileFormatException(StringResolver.kz(-962621999) + index);
                        }

                        // Flushing with zero bytes emits any characters still held in the decoder
                        // before the segment's text is appended.
                        charCount += DecodeChars(decoder, value, 0, ref chars, charCount, true);
                        builder.Append(chars, 0, charCount);

                        if ((segments = segments - 1) <= 0)
                        {
                            break;
                        }

                        // The next segment begins with the slot of the next string variable.
                        value = GetNextValue(record, variables, out variable, ref index);
                    }

                    decoder.Reset();
                    string text = builder.ToString();
                    builder.Clear();
                    yield return text;
                }
                else if (variable.Type == -1)
                {
                    // A continuation slot that does not follow a string variable is a format
                    // error.
                    throw new SpssFileFormatException(StringResolver.kz(-962622372) + index);
                }
                else
                {
                    throw new SpssFileFormatException(StringResolver.kz(-962621654) + variable.Type);
                }
            }
        }

        /// <summary>
        /// Decodes the given bytes into the character buffer at the given position,
        /// enlarging the buffer when it cannot hold the decoded characters.
        /// </summary>
        private static int DecodeChars(Decoder decoder, byte[] bytes, int count, ref char[] chars, int charIndex, bool flush)
        {
            // The size is computed before decoding because GetChars fails on a buffer that is too
            // small; for example, with 256 slots and 300 needed, the buffer grows to 512.
            int required = charIndex + decoder.GetCharCount(bytes, 0, count, flush);
            if (required > chars.Length)
            {
                Array.Resize(ref chars, Math.Max(required, chars.Length * 2));
            }

            // Returns the number of characters written, which the caller adds to its running
            // charCount.
            return decoder.GetChars(bytes, 0, count, chars, charIndex, flush);
        }

        /// <summary>
        /// Enumeration of the records in the data part of the file for the case
        /// where the metadata structure is suited for reading all data provider-side.
        /// </summary>
        private IEnumerable<byte[][]> ProviderSideDataRecordsEnumeration()
        {
            if (!MetaDataParsed) { ParseMetaData(); }
            System.IO.Stream stream = Stream;
            bool lockTaken = false;
            try
            {
                // The lock is held across every yield until the enumeration ends or is disposed,
                // so other users of the same stream lock wait.
                System.Threading.Monitor.Enter(stream, ref lockTaken);

                // With no recorded data start (zero), it is set to -1 and reading begins at the
                // current stream position.
                if (dataPartStart != 0L)
                {
                    long position;

                    // Position can throw on streams without seeking; the exception is wrapped with
                    // an explanation.
                    try { position = Stream.Position; }
                    catch (NotSupportedException ex)
                    {
                        throw new NotSupportedException("The input stream does not support Position but SeekToData has already been called - stream position semantics would depend on SeekToData being called again which is not supported in this circumstance.", ex);
                    }
                    
                    // Optimization: avoid seeking in the usual case
                    // where the stream is sitting exactly in the right place
                    // and it's not necessary to seek.
                    if (position != dataPartStart)
                    {
                        if (Stream.CanSeek)
                        {
                            Stream.Seek(dataPartStart, SeekOrigin.Begin);
                        }
                        else
                        {
                            throw new NotSupportedException("The input stream cannot seek so the data part must begin at the current position of the input stream.");
                        }
                    }
                }
                else
                {
                    dataPartStart = -1;
                }

                byte[][] curRecord;
                // ReadNextDataRecord returning null ends the enumeration.
                while ((curRecord = ReadNextDataRecord()) != null)
                {
                    yield return curRecord;
                }
            }
            finally
            {
                // Also runs when a consumer disposes the enumerator early, releasing the lock only
                // if it was acquired.
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(stream);
                }
            }
        }
    }
}
