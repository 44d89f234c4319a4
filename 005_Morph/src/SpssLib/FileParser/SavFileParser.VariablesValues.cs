/*
 * Turns raw data records from a .sav stream into values. Read parses the metadata when needed,
 * positions the stream at the start of the data and yields one array of byte segments per record.
 * VariablesValues walks the variable records over one such array, yielding numbers through
 * EncodeNumBytes and strings decoded with the metadata encoding. Strings are joined from
 * continuation records and, for very long strings, from several segments.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using SpssLib.FileParser.Records;

namespace SpssLib.FileParser
{
    public partial class SavFileParser : IDisposable
    {
        /// <summary>
        /// The loop index i is advanced only by GetRawVariableValue through its ref argument, never
        /// by the loop header, because a single string value can consume several variable records.
        /// </summary>
        public IEnumerable<object> VariablesValues(byte[][] record)
        {
            Decoder decoder = MetaData.GetEncoding().GetDecoder();
            // The buffer holds the decoded characters of one segment at a time; charsCount
            // restarts at zero for each segment, and DecodeChars throws rather than overflow it.
            char[] charBuffer = new char[MetaData.GetEncoding().GetMaxCharCount(256)];
            StringBuilder strVARbuilder = new StringBuilder();

            var longStrings = MetaData.VeryLongStringsDictionary;
            var variableRecords = MetaData.VariableRecords;
            int variableRecordsCount = variableRecords.Count;
            for (int i = 0; i < variableRecordsCount;)
            {
                byte[] variableBytes = GetRawVariableValue(record, variableRecords, out VariableRecord varRecord, ref i);
                if (varRecord.Type == 0)
                    yield return EncodeNumBytes(variableBytes);
                else if (varRecord.Type > 0)
                {
                    // A very long string spans several segments, and their count is derived from
                    // the length stored in the metadata dictionary; other strings have exactly one
                    // segment.
                    int allSegmentsCount = 1;
                    if (longStrings.ContainsKey(varRecord.Name))
                        allSegmentsCount = VariableRecord.getNumberOfSegments(longStrings[varRecord.Name]);

                    while (true)
                    {
                        int charsCount = 0;
                        int strTypeMAX = varRecord.Type;
                        int bytesCount = variableBytes.Length;

                        int lineCount = 1;
                        charsCount += DecodeChars(decoder, variableBytes, variableBytes.Length, charBuffer, charsCount, false);
                        // Continuation records are consumed while fewer bytes than the declared
                        // width have been collected; the decoder keeps partial multi-byte
                        // characters across these calls because flush is false.
                        while (bytesCount < strTypeMAX && (i < variableRecordsCount && variableRecords[i].Type == -1)) // ContinuationNumVal = -1
                        {
                            variableBytes = GetRawVariableValue(record, variableRecords, out varRecord, ref i);

                            int bytesToDecodeCount = variableBytes.Length;
                            if ((lineCount += 1) == 32) // if variable string length = 255 => max 32 lines => every 32nd line is empty(it is not reported in sav file)
                            {
                                bytesToDecodeCount--;     //remove additional character(SPACE) from binarydata
                                lineCount = 0;
                            }
                            charsCount += DecodeChars(decoder, variableBytes, bytesToDecodeCount, charBuffer, charsCount, false);
                            bytesCount += variableBytes.Length;
                        }
                        // A string wider than 8 bytes must end on a continuation record, so a wide
                        // string with no continuation records read is rejected.
                        if (strTypeMAX > 8 && varRecord.Type != -1)
                            throw new SpssFileFormatException("Variable string ont well defined. " + i.ToString());

                        // Passing zero bytes with flush set makes the decoder emit any character
                        // it still holds from the segment's last bytes.
                        charsCount += DecodeChars(decoder, variableBytes, 0, charBuffer, charsCount, true);   //flush decoder
                        strVARbuilder.Append(charBuffer, 0, charsCount);
                        if (--allSegmentsCount <= 0) break;   //break = there is no parameter for string continuation
                        // The next segment of a very long string starts at the next variable
                        // record.
                        variableBytes = GetRawVariableValue(record, variableRecords, out varRecord, ref i);
                    } //parsing remaining string variable records
                    // Resetting the decoder keeps leftover state from carrying over into the next
                    // string variable.
                    decoder.Reset();
                    string readedString = strVARbuilder.ToString();
                    strVARbuilder.Clear();
                    yield return readedString;
                }
                else if (varRecord.Type == -1)
                    throw new SpssFileFormatException("Variable string not well defined." + i.ToString());
                else
                    throw new SpssFileFormatException("Unknown variable record type." + varRecord.Type.ToString());
            }
        }

        /// <summary>
        /// Checks the byte count and that the decoded characters fit after charIndex before
        /// decoding, so a malformed record raises a format error instead of an out-of-range
        /// exception.
        /// </summary>
        private static int DecodeChars(Decoder decoder, byte[] bytes, int byteCount, char[] buffer, int charIndex, bool flush)
        {
            if (byteCount < 0 || byteCount > bytes.Length
                || charIndex + decoder.GetCharCount(bytes, 0, byteCount, flush) > buffer.Length)
                throw new SpssFileFormatException("Variable string length exceeds record size.");
            return decoder.GetChars(bytes, 0, byteCount, buffer, charIndex, flush);
        }

        /// <summary>
        /// The lock on Stream stays held across yields until the enumeration finishes or the
        /// enumerator is disposed.
        /// </summary>
        public IEnumerable<byte[][]> Read
        {
            get
            {
                if (!MetaDataParsed)
                    ParseMetaData();

                lock (Stream)
                {
                    // When a data start position is known, the stream must already be there or be
                    // able to seek back to it; a stream that cannot seek and is elsewhere causes
                    // an exception.
                    if (dataStartPosition != 0x0)
                    {
                        long position;
                        try
                        {
                            position = Stream.Position;
                        }
                        catch (NotSupportedException nex) { throw new NotSupportedException("Cant check current stream position.", nex); }

                        if (position != dataStartPosition)
                            if (!Stream.CanSeek)
                                throw new NotSupportedException("Cant return to the begining of the data. Stream dont suport seek.");
                            else
                                Stream.Seek(dataStartPosition, SeekOrigin.Begin);
                    }
                    else
                        dataStartPosition = -0x1;

                    // ReadNextDataRecord returns null at the end of the data, which ends the
                    // enumeration.
                    byte[][] data = ReadNextDataRecord();
                    while (data != null)
                    {
                        yield return data;
                        data = ReadNextDataRecord();
                    }
                }
            }
        }
    }
}
