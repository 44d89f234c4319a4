using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Text;
using SpssLib.FileParser.Records;
using SpssLib.FileParser.Types;
using SpssLib.SpssDataset;

namespace SpssLib.FileParser
{
    /// <summary>
    /// The dictionary and case reading of the parser, after the public system file layout: a 176-byte
    /// header, the dictionary records (2 variable, 3 value labels followed by 4 their variables, 6 documents, 7 extensions) up to
    /// the termination record 999, then the cases, uncompressed (8 bytes per slot) or bytecode
    /// compressed. Zlib-compressed files are refused.
    /// </summary>
    public partial class SavFileParser : IDisposable
    {
        private const int HeaderProductLength = 60;
        private const int BytecodeCompression = 1;
        private const int ZlibCompression = 2;
        private const byte CodeEndOfData = 252;
        private const byte CodeRawValue = 253;
        private const byte CodeSpaces = 254;
        private const byte CodeSystemMissing = 255;
        private const double SystemMissing = -double.MaxValue;

        private DualBinaryReader reader;

        /// <summary>The stream position of the first case (0 until known, -1 when it can't be known).</summary>
        private long dataPos;

        /// <summary>Where the cases start, for a seekable stream; -1 otherwise.</summary>
        private long dataStartOffset = -1;

        private int casesRead;
        private byte[] commandBlock = new byte[8];
        private int commandIndex = 8;
        private bool endOfData;

        public SavFileParser(Stream fileStream)
        {
            Stream = fileStream ?? throw new ArgumentNullException(nameof(fileStream));
        }

        public Stream Stream { get; }

        public bool MetaDataParsed { get; private set; }

        public MetaData MetaData { get; private set; }

        // The data start as the enumerations of the other pieces name it.
        private long dataRecordPosition { get => dataPos; set => dataPos = value; }
        private long _dataStart { get => dataPos; set => dataPos = value; }
        private long dataStartPosition { get => dataPos; set => dataPos = value; }
        private long _dataPosition { get => dataPos; set => dataPos = value; }
        private long dataPartStart { get => dataPos; set => dataPos = value; }

        /// <summary>
        /// Reads the header and the dictionary, leaving the stream at the first case.
        /// </summary>
        public void ParseMetaData()
        {
            var meta = new MetaData();
            reader = new DualBinaryReader(Stream, Encoding.ASCII);

            var magic = Encoding.ASCII.GetString(ReadBytes(4));
            if (magic == "$FL3")
                throw new SpssFileFormatException("Zlib-compressed system files are not supported");
            if (magic != "$FL2")
                throw new SpssFileFormatException("Not an SPSS system file");

            ReadBytes(HeaderProductLength);
            var layout = ReadBytes(4);
            var layoutLittle = BinaryPrimitives.ReadInt32LittleEndian(layout);
            var layoutBig = BinaryPrimitives.ReadInt32BigEndian(layout);
            if (layoutLittle == 2 || layoutLittle == 3)
                meta.IsLittleEndian = true;
            else if (layoutBig == 2 || layoutBig == 3)
                meta.IsLittleEndian = false;
            else
                throw new SpssFileFormatException("Unknown layout code in the file header");
            reader.IsLittleEndian = meta.IsLittleEndian;

            reader.ReadInt32(); // nominal case size
            meta.Compression = reader.ReadInt32();
            reader.ReadInt32(); // weight index
            meta.CaseCount = reader.ReadInt32();
            meta.Bias = reader.ReadDouble();
            ReadBytes(9 + 8 + 64 + 3); // creation date, creation time, file label, padding
            if (meta.Compression == ZlibCompression)
                throw new SpssFileFormatException("Zlib-compressed system files are not supported");

            var rawNames = new List<byte[]>();
            var rawLabels = new List<byte[]>();
            var valueLabelSets = new List<(List<(byte[] Value, byte[] Label)> Labels, int[] Slots)>();
            byte[] longNames = null, veryLongStrings = null;
            Encoding namedEncoding = null;
            int codePage = 0;

            for (var index = 0; ; index++)
            {
                var recordType = reader.ReadInt32();
                if (recordType == (int)RecordType.End)
                {
                    reader.ReadInt32(); // filler
                    break;
                }

                switch (recordType)
                {
                    case (int)RecordType.VariableRecord:
                    {
                        var variable = new VariableRecord { Type = reader.ReadInt32() };
                        var hasLabel = reader.ReadInt32();
                        var missingCount = reader.ReadInt32();
                        variable.PrintFormat = new OutputFormat(reader.ReadInt32());
                        variable.WriteFormat = new OutputFormat(reader.ReadInt32());
                        rawNames.Add(ReadBytes(8));
                        byte[] label = null;
                        if (hasLabel == 1)
                        {
                            var labelLength = reader.ReadInt32();
                            label = ReadBytes(labelLength);
                            ReadBytes((4 - labelLength % 4) % 4);
                        }
                        rawLabels.Add(label);
                        ReadBytes(Math.Abs(missingCount) * 8);
                        meta.VariableRecords.Add(variable);
                        break;
                    }
                    case (int)RecordType.ValueLabelRecord:
                    {
                        var count = reader.ReadInt32();
                        var labels = new List<(byte[] Value, byte[] Label)>(count);
                        for (var i = 0; i < count; i++)
                        {
                            var value = ReadBytes(8);
                            var labelLength = ReadBytes(1)[0];
                            // The length byte and the label fill a multiple of 8 bytes.
                            var label = ReadBytes((labelLength + 8) / 8 * 8 - 1);
                            labels.Add((value, label.AsSpan(0, labelLength).ToArray()));
                        }
                        // The variables the labels apply to follow in a type 4 record.
                        if (reader.ReadInt32() != (int)RecordType.ValueLabelVariablesRecord)
                            throw new SpssFileFormatException("Value labels are not followed by their variables", index);
                        var variableCount = reader.ReadInt32();
                        var slots = new int[variableCount];
                        for (var i = 0; i < variableCount; i++)
                            slots[i] = reader.ReadInt32() - 1;
                        valueLabelSets.Add((labels, slots));
                        break;
                    }
                    case (int)RecordType.DocumentRecord:
                        ReadBytes(reader.ReadInt32() * 80);
                        break;
                    case (int)RecordType.InfoRecord:
                    {
                        var subType = reader.ReadInt32();
                        var size = reader.ReadInt32();
                        var count = reader.ReadInt32();
                        var data = ReadBytes(checked(size * count));
                        switch ((InfoRecordType)subType)
                        {
                            case InfoRecordType.MachineIntegerInfo when data.Length >= 32:
                                codePage = ReadInt32(data, 28, meta.IsLittleEndian);
                                break;
                            case InfoRecordType.LongVariableNames:
                                longNames = data;
                                break;
                            case InfoRecordType.VeryLongStrings:
                                veryLongStrings = data;
                                break;
                            case InfoRecordType.CharacterEncoding:
                                namedEncoding = FindEncoding(Encoding.ASCII.GetString(data).TrimEnd('\0', ' '));
                                break;
                        }
                        break;
                    }
                    default:
                        throw new SpssFileFormatException("Unknown dictionary record type " + recordType, index);
                }
            }

            var encoding = namedEncoding ?? (codePage > 0 ? FindEncoding(codePage) : null);
            if (encoding != null)
                meta.SetEncoding(encoding);
            var textEncoding = meta.GetEncoding();

            for (var i = 0; i < meta.VariableRecords.Count; i++)
            {
                var variable = meta.VariableRecords[i];
                variable.Name = textEncoding.GetString(rawNames[i]).TrimEnd(' ', '\0');
                if (rawLabels[i] != null)
                    variable.Label = textEncoding.GetString(rawLabels[i]);
            }

            // Value labels by value: a number for a numeric variable, the text without its padding for a string one.
            foreach (var (labels, slots) in valueLabelSets)
            {
                foreach (var slot in slots)
                {
                    if (slot < 0 || slot >= meta.VariableRecords.Count || meta.VariableRecords[slot].Type < 0)
                        throw new SpssFileFormatException("Value labels name variable #" + (slot + 1) + ", which is not a variable");
                    var variable = meta.VariableRecords[slot];
                    foreach (var (value, label) in labels)
                    {
                        object key = variable.Type == 0
                            ? (meta.IsLittleEndian ? BinaryPrimitives.ReadDoubleLittleEndian(value) : BinaryPrimitives.ReadDoubleBigEndian(value))
                            : textEncoding.GetString(value).TrimEnd(' ', '\0');
                        variable.ValueLabels[key] = textEncoding.GetString(label);
                    }
                }
            }

            // Very long strings: NAME=width pairs, each ended by a NUL and a tab.
            if (veryLongStrings != null)
            {
                foreach (var entry in textEncoding.GetString(veryLongStrings).Split('\t'))
                {
                    var pair = entry.TrimEnd('\0').Split('=');
                    if (pair.Length == 2 && int.TryParse(pair[1], out var width))
                        meta.VeryLongStringsDictionary[pair[0]] = width;
                }
            }

            // Long names: SHORT=Long pairs separated by tabs.
            if (longNames != null)
            {
                foreach (var entry in textEncoding.GetString(longNames).Split('\t'))
                {
                    var pair = entry.Split('=');
                    if (pair.Length == 2)
                        meta.LongVariableNames[pair[0]] = pair[1];
                }
            }

            MetaData = meta;
            MetaDataParsed = true;
            dataStartOffset = Stream.CanSeek ? Stream.Position : -1;
            dataPos = Stream.CanSeek ? Stream.Position : 0;
            ResetDataState();
        }

        /// <summary>
        /// Reads the next case as its 8-byte slots, one per variable record; null after the last case.
        /// </summary>
        private byte[][] ReadNextDataRecord()
        {
            if (Stream.CanSeek && Stream.Position == dataStartOffset)
                ResetDataState();

            if (endOfData || (MetaData.CaseCount >= 0 && casesRead >= MetaData.CaseCount))
                return null;

            var slots = MetaData.VariableRecords.Count;
            var record = MetaData.Compression == BytecodeCompression
                ? ReadCompressedCase(slots)
                : ReadPlainCase(slots);
            if (record == null)
                endOfData = true;
            else
                casesRead++;
            return record;
        }

        private byte[][] ReadPlainCase(int slots)
        {
            var record = new byte[slots][];
            for (var i = 0; i < slots; i++)
            {
                var slot = reader.ReadBytes(8);
                if (slot.Length == 0 && i == 0)
                    return null;
                if (slot.Length < 8)
                    throw new SpssFileFormatException("Unexpected end of the case data");
                record[i] = slot;
            }
            return record;
        }

        private byte[][] ReadCompressedCase(int slots)
        {
            var record = new byte[slots][];
            for (var i = 0; i < slots; i++)
            {
                while (record[i] == null)
                {
                    if (commandIndex >= commandBlock.Length)
                    {
                        var block = reader.ReadBytes(8);
                        if (block.Length == 0 && i == 0)
                            return null;
                        if (block.Length < 8)
                            throw new SpssFileFormatException("Unexpected end of the compressed case data");
                        commandBlock = block;
                        commandIndex = 0;
                    }

                    var code = commandBlock[commandIndex++];
                    switch (code)
                    {
                        case 0:
                            break; // padding
                        case CodeEndOfData:
                            if (i == 0)
                                return null;
                            throw new SpssFileFormatException("Compressed data end inside a case");
                        case CodeRawValue:
                            var raw = reader.ReadBytes(8);
                            if (raw.Length < 8)
                                throw new SpssFileFormatException("Unexpected end of the compressed case data");
                            record[i] = raw;
                            break;
                        case CodeSpaces:
                            record[i] = new byte[] { 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20, 0x20 };
                            break;
                        case CodeSystemMissing:
                            record[i] = DoubleBytes(SystemMissing);
                            break;
                        default:
                            record[i] = DoubleBytes(code - MetaData.Bias);
                            break;
                    }
                }
            }
            return record;
        }

        private void ResetDataState()
        {
            casesRead = 0;
            commandIndex = commandBlock.Length;
            endOfData = false;
        }

        private static byte[] ReadVariableValue(byte[][] record, IList<VariableRecord> variables, out VariableRecord variable, ref int index)
        {
            variable = variables[index];
            return record[index++];
        }

        private static byte[] ReadVariableBytes(byte[][] record, IList<VariableRecord> variables, out VariableRecord variable, ref int index)
            => ReadVariableValue(record, variables, out variable, ref index);

        private static byte[] ReadNextValueBytes(byte[][] record, IList<VariableRecord> variables, out VariableRecord variable, ref int index)
            => ReadVariableValue(record, variables, out variable, ref index);

        private static byte[] GetRawVariableValue(byte[][] record, IList<VariableRecord> variables, out VariableRecord variable, ref int index)
            => ReadVariableValue(record, variables, out variable, ref index);

        private static byte[] ReadRecordRawBytes(byte[][] record, IList<VariableRecord> variables, out VariableRecord variable, ref int index)
            => ReadVariableValue(record, variables, out variable, ref index);

        private static byte[] GetNextValue(byte[][] record, IList<VariableRecord> variables, out VariableRecord variable, ref int index)
            => ReadVariableValue(record, variables, out variable, ref index);

        /// <summary>
        /// A numeric value: the double in the file's byte order, or null for the system-missing value.
        /// </summary>
        private object ParseNumericValue(byte[] bytes)
        {
            var value = MetaData.IsLittleEndian
                ? BinaryPrimitives.ReadDoubleLittleEndian(bytes)
                : BinaryPrimitives.ReadDoubleBigEndian(bytes);
            return value == SystemMissing ? null : value;
        }

        private object ParseDoubleValue(byte[] bytes) => ParseNumericValue(bytes);

        private object EncodeNumBytes(byte[] bytes) => ParseNumericValue(bytes);

        private object ParseValue(byte[] bytes) => ParseNumericValue(bytes);

        private object ParseNumber(byte[] bytes) => ParseNumericValue(bytes);

        private byte[] DoubleBytes(double value)
        {
            var bytes = new byte[8];
            if (MetaData.IsLittleEndian)
                BinaryPrimitives.WriteDoubleLittleEndian(bytes, value);
            else
                BinaryPrimitives.WriteDoubleBigEndian(bytes, value);
            return bytes;
        }

        private byte[] ReadBytes(int count)
        {
            var bytes = reader.ReadBytes(count);
            if (bytes.Length != count)
                throw new SpssFileFormatException("Unexpected end of the file dictionary");
            return bytes;
        }

        private static int ReadInt32(byte[] data, int offset, bool littleEndian)
        {
            var span = new ReadOnlySpan<byte>(data, offset, 4);
            return littleEndian ? BinaryPrimitives.ReadInt32LittleEndian(span) : BinaryPrimitives.ReadInt32BigEndian(span);
        }

        private static Encoding FindEncoding(string name)
        {
            try
            {
                return CodePagesEncodingProvider.Instance.GetEncoding(name) ?? Encoding.GetEncoding(name);
            }
            catch (ArgumentException)
            {
                return null;
            }
        }

        private static Encoding FindEncoding(int codePage)
        {
            try
            {
                return CodePagesEncodingProvider.Instance.GetEncoding(codePage) ?? Encoding.GetEncoding(codePage);
            }
            catch (ArgumentException)
            {
                return null;
            }
            catch (NotSupportedException)
            {
                return null;
            }
        }

        public void Dispose()
        {
            Stream.Dispose();
        }
    }
}
