/*
 * Wraps an open binary reader for one SAS dataset, together with its parsed header snapshot and
 * record layout. ReadRowBatches builds a lazy pipeline: a record-sequence generator produces
 * frames, a factory turns each frame into row batches for the requested columns, and the results
 * are flattened. ReadSubheader sorts a page by its two-byte signature and builds a frame from it.
 * GetColumnNames chooses a label or a name for each column and then sanitizes the list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Morph.Engine.Sas
{
    [Serializable]
    public class SasFile : IDisposable
    {
        internal string SourcePath;
        internal string DatasetName;
        internal BinaryReader Reader;
        /// <summary>
        /// Supplies the text encoding and the page bit offset used by the read methods below.
        /// </summary>
        internal ComparisonHelpers.Snapshot Header;
        internal ComparisonHelpers.RecordLayout Metadata;

        /// <summary>
        /// Stores the arguments unchanged; nothing is checked or read here.
        /// </summary>
        internal SasFile(
            string fileName,
            string name,
            BinaryReader reader,
            ComparisonHelpers.Snapshot header,
            ComparisonHelpers.RecordLayout metadata)
        {
            SourcePath = fileName;
            DatasetName = name;
            Reader = reader;
            Header = header;
            Metadata = metadata;
        }

        public string FileName
        {
            get { return SourcePath; }
        }

        public string Name
        {
            get { return DatasetName; }
        }

        internal ComparisonHelpers.Snapshot GetHeader()
        {
            return Header;
        }

        internal ComparisonHelpers.RecordLayout GetMetadata()
        {
            return Metadata;
        }

        internal IEnumerable<IEnumerable<ComparisonHelpers.DataValue>> ReadRowBatches(ComparisonHelpers.Index[] columns)
        {
            // The encoding is resolved once per call and shared by every batch of that
            // enumeration.
            Encoding encoding = ComparisonHelpers.Encodings.GetEncodingOrDefault(Header.Encoding);
            // Map gives one sequence of batches per frame, and Concat joins them into a single
            // sequence. Being Seq functions, they read nothing until the result is enumerated.
            return SeqModule.Concat<IEnumerable<IEnumerable<ComparisonHelpers.DataValue>>, IEnumerable<ComparisonHelpers.DataValue>>(
                SeqModule.Map<ComparisonHelpers.Frame, IEnumerable<IEnumerable<ComparisonHelpers.DataValue>>>(
                    new SasRecordReader.EntrySequenceFactory(this, columns, encoding),
                    new SasRecordReader.RecordSequenceGenerator(this, null, 0, null)));
        }

        /// <summary>Ordered list of *sanitized* names</summary>
        public static string[] GetColumnNames(SasFile file, bool useLabels)
        {
            ComparisonHelpers.Index[] cols = file.Metadata.Columns;
            // A layout without a columns array is an error, not an empty result.
            if (cols == null)
            {
                throw new ArgumentNullException(StringLookup.LookupString(-1667703484));
            }
            string[] labels = new string[cols.Length];
            for (int i = 0; i < labels.Length; i++)
            {
                ComparisonHelpers.Index col = cols[i];
                // For example, with useLabels true, a column named AGE with label "Age in years"
                // gives "Age in years". If the label is empty, it gives "AGE".
                labels[i] = (useLabels && col.Label.Length > 0) ? col.Label : col.Name;
            }
            return SeqModule.ToArray(Morph.DataServices.Sanitizer.sanitizeColumnNames(labels));
        }

        /// <summary>
        /// This is an explicit interface implementation, so it is reached through IDisposable or a
        /// using block. Disposing closes the shared reader.
        /// </summary>
        void IDisposable.Dispose()
        {
            Reader.Close();
        }

        internal ComparisonHelpers.Frame ReadSubheader(byte[] bytes)
        {
            // The signature and the compression value come from two adjacent 2-byte fields that
            // start at the header's page bit offset.
            short signature = BitConverter.ToInt16(SasRecordReader.ReadArraySlice(this, bytes, Header.PageBitOffset, 2), 0);
            byte[] ushortBytes = SasRecordReader.ReadArraySlice(this, bytes, Header.PageBitOffset + 2, 2);
            int compression = BitConverter.ToInt16(ushortBytes, 0);
            // Signatures 256, 512 and 640 keep the raw bytes with the compression value.
            // Signatures 0, 16384, 512 and 640 read records.
            switch (signature)
            {
                case -28672:
                case 1024:
                    return ComparisonHelpers.Frame.Empty;
                case 0:
                case 16384:
                    return ComparisonHelpers.Frame.FromList(SasRecordReader.ReadRecords(this, bytes, null));
                case 256:
                    return ComparisonHelpers.Frame.FromBytes(compression, bytes);
                case 512:
                case 640:
                    return ComparisonHelpers.Frame.FromListAndBytes(SasRecordReader.ReadRecords(this, bytes, null), compression, bytes);
                // An unrecognised signature is reported through the formatted message and then
                // skipped as an empty frame.
                default:
                    PrintfModule.PrintFormatToStringThen<Unit, FSharpFunc<short, Unit>>(
                        SasRecordReader.StringSinkSecondary.Instance,
                        new PrintfFormat<FSharpFunc<short, Unit>, Unit, string, Unit, short>(StringLookup.LookupString(-1667739981)))
                        .Invoke(signature);
                    return ComparisonHelpers.Frame.Empty;
            }
        }
    }
}
