using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

using SpssLib.DataReader;
using SpssLib.FileParser.Records;
using SpssLib.SpssDataset;

namespace SpssLib.FileParser
{
    /// <summary>
    /// Parses SAV dataset files.
    /// </summary>
    public partial class SavFileParser : IDisposable
    {
        /// <summary>
        /// Turns one case's raw records into one value per variable. Type 0 records are parsed
        /// directly. A positive type gives a string's byte length, and the type -1 records that
        /// follow continue it.
        /// </summary>
        private IEnumerable<object> ReadCaseBlock(byte[][] currentBlock)
        {
            // One decoder is shared across the records of a value so that multi-byte characters
            // split between records still decode. It is reset after each string.
            var decoder = MetaData.GetEncoding().GetDecoder();
            // Sized for the characters that 256 bytes of the file encoding can decode to; each
            // segment is decoded into it from the start.
            var utf8CharBuffer = new char[MetaData.GetEncoding().GetMaxCharCount(256)]; // For managing VLS in UTF-8 encodings
            var stringBuilder = new StringBuilder();

            var varLongStrLookup = MetaData.VeryLongStringsDictionary;

            var varRecords = MetaData.VariableRecords;
            var varRecordsCount = varRecords.Count;
            var valueIndex = 0;

            while (valueIndex < varRecordsCount)
            {
                var rawRecordBytes = ReadRecordRawBytes(currentBlock, varRecords, out var varRecord, ref valueIndex);

                if (varRecord.Type == 0)  // normal case
                {
                    yield return ParseValue(rawRecordBytes);
                    continue;
                }

                // VLS, if applicable
                if (varRecord.Type > 0)
                {
                    // first, determine the "real" name to look up in the VLS dictionary       
                    var lookupIterations = 1;
                    // Variables listed as very long strings span several segments, counted from
                    // their recorded length. All others use one segment.
                    if (varLongStrLookup.ContainsKey(varRecord.Name))
                    {
                        lookupIterations = VariableRecord.GetVeryLongStringSegmentCount(varLongStrLookup[varRecord.Name]);
                    }

                    for (; ; )  // loop until all segments processed
                    {
                        var decoderCharPosition = 0;
                        var segmentLength = varRecord.Type;
                        var bytesReadSoFar = rawRecordBytes.Length;
                        var currentSegment = 1;

                        // always read one segment, no matter the type, so that we have a "cursor" on this_var
                        decoderCharPosition += decoder.GetChars(rawRecordBytes, 0, rawRecordBytes.Length, utf8CharBuffer, decoderCharPosition);
                        // Appends continuation records until the declared byte length is covered.
                        while (bytesReadSoFar < segmentLength // bytes read within var < var size
                            && (valueIndex < varRecordsCount && varRecords[valueIndex].Type == -1)) // ...and bytes available
                        {
                            rawRecordBytes = ReadRecordRawBytes(currentBlock, varRecords, out varRecord, ref valueIndex);

                            var segmentSize = rawRecordBytes.Length;

                            // treat 33rd eight-byte segment specially
                            if (++currentSegment == 32)
                            {
                                // The counter starts at 1 for a segment's first record. So the
                                // 32nd record has its last byte kept out of the text, and after
                                // the reset the next such record comes 32 records later.
                                segmentSize -= 1;  // hide last byte
                                currentSegment = 0;
                            }

                            decoderCharPosition += decoder.GetChars(rawRecordBytes, 0, segmentSize, utf8CharBuffer, decoderCharPosition);
                            // The full record length is counted, including a withheld byte, so the
                            // loop ends by record size.
                            bytesReadSoFar += rawRecordBytes.Length;
                        }

                        // A segment longer than 8 bytes must end on a continuation record, or the
                        // file is rejected.
                        if (segmentLength > 8 && varRecord.Type != -1)
                        { // SAV format error
                            throw new SpssFileFormatException("Invalid VLS length at record " + valueIndex);
                        }

                        // flush decoder (especially for UTF-8), reset size
                        decoderCharPosition += decoder.GetChars(rawRecordBytes, 0, 0, utf8CharBuffer, decoderCharPosition, true);
                        stringBuilder.Append(utf8CharBuffer, 0, decoderCharPosition);

                        if (--lookupIterations <= 0)
                        {
                            break;  // finished reading all VLS segments
                        }

                        // Reads the first record of the next segment.
                        rawRecordBytes = ReadRecordRawBytes(currentBlock, varRecords, out varRecord, ref valueIndex);
                    }

                    decoder.Reset();

                    var value = stringBuilder.ToString();
                    stringBuilder.Clear();

                    yield return value;
                }
                else if (varRecord.Type == -1)
                {
                    // A continuation record with no string record before it.
                    throw new SpssFileFormatException("Long variable record calls for a new segment but is missing at record " + valueIndex);
                }
                else
                {
                    // Any other negative type.
                    throw new SpssFileFormatException("Long variable record had unknown type " + varRecord.Type);
                }
            }
        }

        /// <summary>
        /// Returns the data blocks in the original order. Note that the raw records
        /// in a block have not been parsed into values, but only split from the main stream.
        /// </summary>
        private IEnumerable<byte[][]> ParseMultiThreadDataBlocksAsync()
        {
            // parse the metadata first in case it was not done yet
            if (!MetaDataParsed)
            {
                ParseMetaData();
            }

            // lock input stream
            lock (Stream)
            {
                // The stream stays locked for the whole enumeration, across yields, until it ends
                // or the enumerator is disposed. A non-zero _dataPosition marks where data reading
                // continues, and the stream must be back at it.
                if (_dataPosition != 0)
                {
                    long expectedReadBegin;
                    try
                    {
                        expectedReadBegin = Stream.Position;
                    }
                    catch (NotSupportedException ex)
                    {
                        throw new NotSupportedException("Stream position is not available", ex);
                    }

                    // If the stream was moved, it is sought back; an unseekable stream cannot
                    // recover and fails.
                    if (expectedReadBegin != _dataPosition)
                    {
                        // someone changed our data out from under us!
                        if (Stream.CanSeek)
                        {
                            Stream.Seek(_dataPosition, SeekOrigin.Begin);
                        }
                        else
                        {
                            throw new NotSupportedException("Stream is unseekable and we've read more data out from under ourselves!");
                        }
                    }
                }
                else
                {
                    _dataPosition = -1;
                }

                var dataBlocks = ReadNextDataRecord();

                // A null result ends the data; blocks are yielded in file order.
                while (dataBlocks != null)
                {
                    yield return dataBlocks;
                    dataBlocks = ReadNextDataRecord();
                }
            }
        }
    }
}
