// Stand-in for the SpssLib package (not served by NuGet). It reads SPSS .sav system files: the dictionary
// (variables, labels, value labels, long names, very long strings, encoding) and the cases, uncompressed or
// bytecode-compressed. Zlib-compressed (.zsav) files are refused. Only the members the import driver calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using SpssLib.SpssDataset;

namespace SpssLib.DataReader
{
    public class SpssReader : IDisposable
    {
        private const double Bias = 100.0;
        private const int NoCompression = 0;
        private const int BytecodeCompression = 1;

        private readonly BinaryReader reader;
        private readonly List<Variable> variables = new List<Variable>();
        /// <summary>Per 8-byte slot of a case: the variable it belongs to (index in variables), or -1 for a continuation.</summary>
        private readonly List<Slot> slots = new List<Slot>();
        private int compression;
        private int caseCount;
        private double bias = Bias;
        private Encoding encoding = Encoding.UTF8;
        private bool recordsRead;

        public SpssReader(Stream stream)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }
            reader = new BinaryReader(stream, Encoding.ASCII, leaveOpen: true);
            ReadDictionary();
        }

        public ICollection<Variable> Variables => variables;

        /// <summary>The cases, read as they are enumerated (once).</summary>
        public IEnumerable<Record> Records
        {
            get
            {
                if (recordsRead)
                {
                    throw new InvalidOperationException("The records of an SPSS file can be read once.");
                }
                recordsRead = true;
                return ReadRecords();
            }
        }

        public void Dispose()
        {
            reader.Dispose();
        }

        private sealed class Slot
        {
            public int Variable;      // index in variables; -1 for a continuation slot
            public int Width;         // string width of the variable (0 numeric)
            public string ShortName;
            public int Segment;       // 0 for the first segment of a variable
        }

        #region Dictionary

        private void ReadDictionary()
        {
            var magic = Encoding.ASCII.GetString(reader.ReadBytes(4));
            if (magic != "$FL2" && magic != "$FL3")
            {
                throw new InvalidDataException("The file is not an SPSS system file.");
            }
            reader.ReadBytes(60);             // product name
            var layout = reader.ReadInt32();
            if (layout != 2 && layout != 3)
            {
                throw new NotSupportedException("Big-endian SPSS files are not supported.");
            }
            reader.ReadInt32();               // nominal case size
            compression = reader.ReadInt32();
            if (compression != NoCompression && compression != BytecodeCompression)
            {
                throw new NotSupportedException("Zlib-compressed SPSS files are not supported.");
            }
            reader.ReadInt32();               // weight index
            caseCount = reader.ReadInt32();
            bias = reader.ReadDouble();
            reader.ReadBytes(9 + 8 + 64 + 3); // date, time, file label, padding

            var rawVariables = new List<(Variable variable, string shortName, int width)>();
            var labelBytes = new List<(Variable variable, byte[] label)>();
            var valueLabelSets = new List<(List<(byte[] value, byte[] label)> labels, int[] slotIndexes)>();
            var longNames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var veryLongWidths = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

            while (true)
            {
                var recordType = reader.ReadInt32();
                switch (recordType)
                {
                    case 2:
                        ReadVariableRecord(rawVariables, labelBytes);
                        break;
                    case 3:
                        valueLabelSets.Add(ReadValueLabels());
                        break;
                    case 6:
                        var lines = reader.ReadInt32();
                        reader.ReadBytes(80 * lines);
                        break;
                    case 7:
                        ReadExtension(longNames, veryLongWidths);
                        break;
                    case 999:
                        reader.ReadInt32();
                        BuildVariables(rawVariables, labelBytes, valueLabelSets, longNames, veryLongWidths);
                        return;
                    default:
                        throw new InvalidDataException($"Unknown SPSS dictionary record type {recordType}.");
                }
            }
        }

        private void ReadVariableRecord(List<(Variable, string, int)> rawVariables, List<(Variable, byte[])> labels)
        {
            var type = reader.ReadInt32();
            var hasLabel = reader.ReadInt32();
            var missingCount = reader.ReadInt32();
            var printFormat = reader.ReadInt32();
            reader.ReadInt32();               // write format
            var shortName = Encoding.ASCII.GetString(reader.ReadBytes(8)).TrimEnd(' ', '\0');
            byte[] label = null;
            if (hasLabel == 1)
            {
                var length = reader.ReadInt32();
                label = reader.ReadBytes(length);
                reader.ReadBytes((4 - length % 4) % 4);
            }
            if (missingCount != 0)
            {
                reader.ReadBytes(8 * Math.Abs(missingCount));
            }
            if (type == -1)
            {
                slots.Add(new Slot { Variable = -1 });
                return;
            }
            var variable = new Variable
            {
                Name = shortName,
                TextWidth = type,
                PrintFormatType = (printFormat >> 16) & 0xFF
            };
            rawVariables.Add((variable, shortName, type));
            slots.Add(new Slot { Variable = rawVariables.Count - 1, Width = type, ShortName = shortName });
            if (label != null)
            {
                labels.Add((variable, label));
            }
        }

        private (List<(byte[] value, byte[] label)>, int[]) ReadValueLabels()
        {
            var count = reader.ReadInt32();
            var labels = new List<(byte[], byte[])>(count);
            for (var i = 0; i < count; i++)
            {
                var value = reader.ReadBytes(8);
                var length = reader.ReadByte();
                var label = reader.ReadBytes(length);
                reader.ReadBytes((8 - (length + 1) % 8) % 8);
                labels.Add((value, label));
            }
            if (reader.ReadInt32() != 4)
            {
                throw new InvalidDataException("SPSS value labels are not followed by their variables.");
            }
            var variableCount = reader.ReadInt32();
            var indexes = new int[variableCount];
            for (var i = 0; i < variableCount; i++)
            {
                indexes[i] = reader.ReadInt32() - 1;
            }
            return (labels, indexes);
        }

        private void ReadExtension(Dictionary<string, string> longNames, Dictionary<string, int> veryLongWidths)
        {
            var subtype = reader.ReadInt32();
            var size = reader.ReadInt32();
            var count = reader.ReadInt32();
            var data = reader.ReadBytes(size * count);
            switch (subtype)
            {
                case 3 when data.Length >= 32:
                    // Integer info: the character code is its eighth field.
                    var codePage = BitConverter.ToInt32(data, 28);
                    TrySetEncoding(codePage);
                    break;
                case 13:
                    foreach (var pair in Encoding.ASCII.GetString(data).Split('\t'))
                    {
                        var eq = pair.IndexOf('=');
                        if (eq > 0)
                        {
                            longNames[pair.Substring(0, eq)] = pair.Substring(eq + 1);
                        }
                    }
                    break;
                case 14:
                    foreach (var pair in Encoding.ASCII.GetString(data).Split(new[] { '\t', '\0' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        var eq = pair.IndexOf('=');
                        if (eq > 0 && int.TryParse(pair.Substring(eq + 1).Trim(), out var width))
                        {
                            veryLongWidths[pair.Substring(0, eq)] = width;
                        }
                    }
                    break;
                case 20:
                    try
                    {
                        encoding = Encoding.GetEncoding(Encoding.ASCII.GetString(data).Trim('\0', ' '));
                    }
                    catch (ArgumentException)
                    {
                    }
                    break;
            }
        }

        private void TrySetEncoding(int codePage)
        {
            if (codePage <= 3)
            {
                return;
            }
            try
            {
                encoding = codePage == 65001 ? Encoding.UTF8 : Encoding.GetEncoding(codePage);
            }
            catch (Exception ex) when (ex is ArgumentException || ex is NotSupportedException)
            {
            }
        }

        private void BuildVariables(List<(Variable variable, string shortName, int width)> rawVariables, List<(Variable variable, byte[] label)> labels,
            List<(List<(byte[] value, byte[] label)> labels, int[] slotIndexes)> valueLabelSets,
            Dictionary<string, string> longNames, Dictionary<string, int> veryLongWidths)
        {
            foreach (var (variable, label) in labels)
            {
                variable.Label = Decode(label);
            }
            foreach (var (set, slotIndexes) in valueLabelSets)
            {
                foreach (var slotIndex in slotIndexes)
                {
                    if (slotIndex < 0 || slotIndex >= slots.Count || slots[slotIndex].Variable < 0)
                    {
                        continue;
                    }
                    var variable = rawVariables[slots[slotIndex].Variable].variable;
                    foreach (var (value, label) in set)
                    {
                        var key = variable.IsNumeric
                            ? Tuple.Create(BitConverter.ToDouble(value, 0), (string)null)
                            : Tuple.Create(0.0, Decode(value).TrimEnd(' '));
                        variable.ValueLabels[key] = Decode(label);
                    }
                }
            }

            // A very long string is stored as several string variables of 255 bytes (252 of text each); they
            // are joined back into the first one.
            var skip = new HashSet<int>();
            for (var i = 0; i < rawVariables.Count; i++)
            {
                if (skip.Contains(i))
                {
                    continue;
                }
                var (variable, shortName, _) = rawVariables[i];
                if (veryLongWidths.TryGetValue(shortName, out var width) && width > 255)
                {
                    var segments = (width + 251) / 252;
                    variable.TextWidth = width;
                    for (var s = 1; s < segments && i + s < rawVariables.Count; s++)
                    {
                        skip.Add(i + s);
                    }
                }
            }
            var newIndex = new Dictionary<int, int>();
            for (var i = 0; i < rawVariables.Count; i++)
            {
                if (skip.Contains(i))
                {
                    continue;
                }
                var variable = rawVariables[i].variable;
                if (longNames.TryGetValue(rawVariables[i].shortName, out var longName))
                {
                    variable.Name = longName;
                }
                newIndex[i] = variables.Count;
                variables.Add(variable);
            }
            // Slots of a skipped segment belong to the variable they extend.
            var owner = -1;
            var segment = 0;
            foreach (var slot in slots)
            {
                if (slot.Variable < 0)
                {
                    continue;
                }
                if (newIndex.TryGetValue(slot.Variable, out var index))
                {
                    owner = index;
                    segment = 0;
                }
                else
                {
                    segment++;
                }
                slot.Segment = segment;
                slot.Variable = owner;
            }
            // Continuation slots keep -1: their bytes join the value of the slot before them.
        }

        private string Decode(byte[] bytes)
        {
            return encoding.GetString(bytes).TrimEnd('\0');
        }

        #endregion

        #region Data

        private IEnumerable<Record> ReadRecords()
        {
            var source = compression == BytecodeCompression ? new BytecodeSource(reader, bias) : (IValueSource)new PlainSource(reader);
            var read = 0;
            while (caseCount < 0 || read < caseCount)
            {
                var values = new object[variables.Count];
                var strings = new MemoryStream[variables.Count];
                var ended = false;
                int lastVariable = -1;
                for (var i = 0; i < slots.Count; i++)
                {
                    var chunk = source.Next(slots[i].Variable >= 0 ? slots[i].Width : 1);
                    if (chunk == null)
                    {
                        ended = true;
                        break;
                    }
                    var slot = slots[i];
                    if (slot.Variable >= 0)
                    {
                        lastVariable = slot.Variable;
                    }
                    var variable = variables[lastVariable];
                    if (variable.IsNumeric)
                    {
                        var number = chunk.Number ?? BitConverter.ToDouble(chunk.Bytes, 0);
                        values[lastVariable] = chunk.IsMissing || number == -double.MaxValue ? null : (object)number;
                    }
                    else
                    {
                        var bytes = strings[lastVariable] ??= new MemoryStream();
                        // Segments of a very long string carry 252 bytes of text in their 255; the rest is padding.
                        var isSegmentStart = slot.Variable >= 0;
                        var take = chunk.Bytes.Length;
                        if (isSegmentStart && slot.Segment > 0 && bytes.Length % 252 != 0)
                        {
                            bytes.SetLength(bytes.Length - bytes.Length % 252);
                        }
                        bytes.Write(chunk.Bytes, 0, take);
                    }
                }
                if (ended)
                {
                    yield break;
                }
                for (var v = 0; v < variables.Count; v++)
                {
                    if (strings[v] != null)
                    {
                        var text = encoding.GetString(strings[v].ToArray());
                        if (text.Length > variables[v].TextWidth && variables[v].TextWidth > 0)
                        {
                            text = text.Substring(0, variables[v].TextWidth);
                        }
                        values[v] = text.TrimEnd(' ', '\0');
                    }
                }
                read++;
                yield return new Record(values);
            }
        }

        private sealed class Chunk
        {
            public byte[] Bytes;
            public double? Number;
            public bool IsMissing;
        }

        private interface IValueSource
        {
            /// <summary>The next 8-byte value of the data, or null at its end.</summary>
            Chunk Next(int width);
        }

        private sealed class PlainSource : IValueSource
        {
            private readonly BinaryReader reader;

            public PlainSource(BinaryReader reader)
            {
                this.reader = reader;
            }

            public Chunk Next(int width)
            {
                var bytes = reader.ReadBytes(8);
                return bytes.Length < 8 ? null : new Chunk { Bytes = bytes };
            }
        }

        /// <summary>
        /// Bytecode compression: blocks of 8 command bytes, each standing for one value: 0 nothing, 1-251 the number
        /// (code - bias), 252 end of data, 253 the next 8 raw bytes, 254 eight spaces, 255 system missing.
        /// </summary>
        private sealed class BytecodeSource : IValueSource
        {
            private static readonly byte[] Spaces = Encoding.ASCII.GetBytes("        ");

            private readonly BinaryReader reader;
            private readonly double bias;
            private byte[] commands = Array.Empty<byte>();
            private int position;
            private bool finished;

            public BytecodeSource(BinaryReader reader, double bias)
            {
                this.reader = reader;
                this.bias = bias;
            }

            public Chunk Next(int width)
            {
                while (!finished)
                {
                    if (position >= commands.Length)
                    {
                        commands = reader.ReadBytes(8);
                        position = 0;
                        if (commands.Length < 8)
                        {
                            finished = true;
                            return null;
                        }
                    }
                    var code = commands[position++];
                    switch (code)
                    {
                        case 0:
                            continue;
                        case 252:
                            finished = true;
                            return null;
                        case 253:
                            var raw = reader.ReadBytes(8);
                            if (raw.Length < 8)
                            {
                                finished = true;
                                return null;
                            }
                            return new Chunk { Bytes = raw };
                        case 254:
                            return new Chunk { Bytes = (byte[])Spaces.Clone() };
                        case 255:
                            return new Chunk { Bytes = BitConverter.GetBytes(-double.MaxValue), IsMissing = true };
                        default:
                            var number = code - bias;
                            return new Chunk { Bytes = BitConverter.GetBytes(number), Number = number };
                    }
                }
                return null;
            }
        }

        #endregion
    }
}
