using System;
using System.Collections.Generic;
using System.Text;
using SpssLib.FileParser.Records;

namespace SpssLib.FileParser
{
    /// <summary>
    /// The dictionary of a system file as <see cref="SavFileParser.ParseMetaData"/> reads it.
    /// </summary>
    public class MetaData
    {
        private Encoding encoding;

        /// <summary>The variable records in file order, continuation records included (one per 8-byte slot of a case).</summary>
        public List<VariableRecord> VariableRecords { get; } = new List<VariableRecord>();

        /// <summary>Width of each very long string, by the short name of its first segment.</summary>
        public IDictionary<string, int> VeryLongStringsDictionary { get; } = new Dictionary<string, int>(StringComparer.Ordinal);

        /// <summary>Long variable names by short name.</summary>
        public IDictionary<string, string> LongVariableNames { get; } = new Dictionary<string, string>(StringComparer.Ordinal);

        /// <summary>0 none, 1 bytecode, 2 zlib.</summary>
        public int Compression { get; internal set; }

        /// <summary>The compression bias (100 in practice).</summary>
        public double Bias { get; internal set; }

        /// <summary>The number of cases, or -1 when the header does not say.</summary>
        public int CaseCount { get; internal set; }

        public bool IsLittleEndian { get; internal set; }

        /// <summary>The character encoding named by the file (encoding record, else the code page of the machine record).</summary>
        public Encoding GetEncoding()
        {
            return encoding ?? Encoding.UTF8;
        }

        public Encoding GetCharacterEncoding() => GetEncoding();

        internal void SetEncoding(Encoding value)
        {
            encoding = value;
        }
    }
}
