/*
 * Reads data rows from a SAV file stream and turns each raw row into typed values. EnumerateRows
 * makes sure metadata is parsed, rewinds to the recorded start of data when an earlier pass moved
 * the stream, and yields raw records while holding a lock on the stream. ConvertRecordToValues
 * walks the variable records in order, yielding a double for each numeric variable and a decoded
 * string for each string variable, joining continuation records (type -1) and the segments of very
 * long strings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SpssLib.DataReader;
using SpssLib.FileParser.Records;
using System.Text;

namespace SpssLib.FileParser
{
    /// <summary>
    /// A direct passage reader for SPSS .sav files.
    /// </summary>
    public partial class SavFileParser : IDisposable
    {
        public IEnumerable<byte[][]> EnumerateRows()
        {
            if (!MetaDataParsed)
            {
                ParseMetaData();
            }

            Stream stream = Stream;
            // The lock is held for the whole enumeration, until the consumer finishes or disposes
            // the enumerator, so other users of the stream wait for that time.
            lock (stream)
            {
                // If we've already read some records, reset position. 
                // For example, if we made a pre-pass to infer destination schema 
                if (_dataStart != 0)
                {
                    long pos;
                    try
                    {
                        // Reading Position throws NotSupportedException on non-seekable streams,
                        // so the read is wrapped to give a clearer message.
                        pos = Stream.Position;
                    }
                    catch (NotSupportedException e)
                    {
                        throw new NotSupportedException("SAV data file must be seekable to be read", e);
                    }

                    if (pos != _dataStart)
                    {
                        if (!Stream.CanSeek)
                        {
                            throw new NotSupportedException("SAV data file must be seekable to read random data");
                        }
                        Stream.Seek(_dataStart, SeekOrigin.Begin);
                    }
                }
                else
                {
                    _dataStart = -1;
                }

                byte[][] record;
                while ((record = ReadNextDataRecord()) != null)
                {
                    yield return record;
                }
            }
        }

        /// <summary>
        /// Parses the values of a data row
        /// </summary>
        /// <param name="record"></param>
        /// <returns></returns>
        public IEnumerable<object> ConvertRecordToValues(byte[][] record)
        {
            // One stateful decoder spans all chunks of a segment, so a multi-byte character split
            // between two chunks still decodes; it is flushed per segment and reset after each
            // string.
            var decoder = MetaData.GetEncoding().GetDecoder();
            // Sized for the most characters that 256 encoded bytes can produce.
            var decoderBuffer = new char[MetaData.GetEncoding().GetMaxCharCount(256)];
            var stringParserBuilder = new StringBuilder();
            var longStringVarMapping = MetaData.VeryLongStringsDictionary;
            var dataVariableRecords = MetaData.VariableRecords;
            var dataNPositions = dataVariableRecords.Count;
            var dataPosition = 0;

            while (dataPosition < dataNPositions)
            {
                VariableRecord vr;
                byte[] bytes = ReadNextValueBytes(record, dataVariableRecords, out vr, ref dataPosition);

                if (vr.Type == 0)
                {
                    yield return ParseDoubleValue(bytes);
                    continue;
                }

                if (vr.Type > 0)
                {
                    int nRecords = 1;
                    if (longStringVarMapping.ContainsKey(vr.Name))
                    {
                        // A variable listed as a very long string spans several segments;
                        // GetLongStringEntries gives the segment count, which the loop below
                        // counts down.
                        nRecords = VariableRecord.GetLongStringEntries(longStringVarMapping[vr.Name]);
                    }

                    while (true)
                    {
                        int bufferLength = 0;
                        int totalLength = vr.Type;
                        int wholeBuffer = bytes.Length;
                        int count32 = 1;

                        bufferLength += decoder.GetChars(bytes, 0, bytes.Length, decoderBuffer, bufferLength, false);

                        // Continuation records (type -1) are read until the bytes gathered reach
                        // the width in vr.Type; for example, with 8-byte chunks a width of 20
                        // reads the first chunk and two continuations, 24 bytes.
                        while (wholeBuffer < totalLength && dataPosition < dataNPositions && dataVariableRecords[dataPosition].Type == -1)
                        {
                            bytes = ReadNextValueBytes(record, dataVariableRecords, out vr, ref dataPosition);
                            int dataLengthCorrection = bytes.Length;

                            // On every 32nd chunk of a segment the last byte is left out of
                            // decoding; count32 then restarts at 0, so the cycle repeats every 32
                            // chunks.
                            if ((++count32) == 32)
                            {
                                dataLengthCorrection--;
                                count32 = 0;
                            }

                            bufferLength += decoder.GetChars(bytes, 0, dataLengthCorrection, decoderBuffer, bufferLength, false);
                            wholeBuffer += bytes.Length;
                        }

                        // A value wider than 8 bytes must end on a continuation record; if none
                        // followed, vr is still the starting record and the file is rejected.
                        if (totalLength > 8 && vr.Type != -1)
                        {
                            throw new SpssFileFormatException("Irregularies in SAV File Structure at Position: " + dataPosition);
                        }

                        // A zero-length call with flush set emits any bytes the decoder still
                        // holds before the segment's text is appended.
                        bufferLength += decoder.GetChars(bytes, 0, 0, decoderBuffer, bufferLength, true);
                        stringParserBuilder.Append(decoderBuffer, 0, bufferLength);

                        if ((--nRecords) <= 0)
                        {
                            break;
                        }

                        // Reads the first chunk of the next segment; its vr.Type becomes that
                        // segment's width on the next pass.
                        bytes = ReadNextValueBytes(record, dataVariableRecords, out vr, ref dataPosition);
                    }
                    decoder.Reset();
                    string s = stringParserBuilder.ToString();
                    stringParserBuilder.Clear();
                    yield return s;
                    continue;
                }

                // A continuation record reached here has no starting string record before it.
                if (vr.Type == -1)
                {
                    throw new SpssFileFormatException("Irregularies in SAV File Structure at Position: " + dataPosition);
                }

                throw new SpssFileFormatException("Unexpected Format. vr.type = " + vr.Type);
            }
        }
    }
}
