/*
 * Reads a file's leading header up to its first zero byte, parses it as UTF-8 XML, and turns it
 * into QvdFileMetadata together with the file's size and last write time. The results are kept in
 * instance fields: record byte size, record count, offset, length, field descriptions and the
 * parsed header. Callers read these through the getters once ReadMetadataAsync has completed. A
 * header that declares more rows than FieldModule.MaxRows is rejected with a localized message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Qvd;
using Morph.DataServices;

internal sealed class QvdMetadataLoader
{
    private int _recordByteSize;
    private int _recordCount;
    private long _metaLength;
    private long _metaOffset;
    /// <summary>
    /// The list is created empty in the constructor and only appended to, so each ReadMetadataAsync
    /// call adds its fields after those of earlier calls.
    /// </summary>
    private List<QvdColumnVocabulary> _fieldMetadata;
    private XDocument _headerXml;

    public QvdMetadataLoader()
    {
        SetFields(new List<QvdColumnVocabulary>());
    }

    public int GetRecordByteSize() => _recordByteSize;

    public void SetRecordByteSize(int value) => _recordByteSize = value;

    public int GetRecordCount() => _recordCount;

    public void SetRecordCount(int value) => _recordCount = value;

    public long GetOffset() => _metaOffset;

    public void SetOffset(long value) => _metaOffset = value;

    public long GetLength() => _metaLength;

    public void SetLength(long value) => _metaLength = value;

    public List<QvdColumnVocabulary> GetFields() => _fieldMetadata;

    public void SetFields(List<QvdColumnVocabulary> value) => _fieldMetadata = value;

    /// <summary>The XML header as read by the last ReadMetadataAsync (the metadata import reads its elements).</summary>
    public XDocument GetHeaderXml() => _headerXml;

    public async Task<QvdFileMetadata> ReadMetadataAsync(string fileName, CancellationToken cancellationToken)
    {
        var qvdFilePath = fileName;
        using var stream = FileSystemUtil.OpenFileForImport(qvdFilePath);
        // The file is read in 16 KB chunks, and only bytes before the zero marker are copied into
        // memStream.
        var buffer = new byte[16384];
        using var memStream = new MemoryStream();
        var foundMarker = false;

        while (true)
        {
            var bytesRead = await stream.ReadAsync(buffer, 0, buffer.Length, cancellationToken);
            // After the marker is found, the loop reads one more chunk before reaching this
            // branch, and that chunk is discarded. Reaching end of file without a marker throws.
            if (bytesRead <= 0 || foundMarker)
            {
                if (!foundMarker)
                {
                    throw new Exception(Localize("QvdExportMetadataTerminationByteNotFound"));
                }

                var xmlDoc = XDocument.Parse(Encoding.UTF8.GetString(memStream.ToArray()));
                _headerXml = xmlDoc;
                // This is the header length in bytes, excluding the zero terminator.
                var metaLength = (int)memStream.Length;
                var fileDates = GetFileDate(qvdFilePath);
                var metadata = QvdFileMetadata.FromXmlDoc(xmlDoc, metaLength, fileDates.Size, fileDates.Date);
                SetRecordByteSize(metadata.RecordByteSize);
                var recordCount = metadata.NoOfRecords;
                SetOffset(metadata.Offset);
                SetLength(metadata.Length);

                // The limit is checked before the count is cast to int and stored.
                if (recordCount > FieldModule.MaxRows)
                {
                    throw new Exception(string.Format(Localize("MaximumDatasetSize"), recordCount, FieldModule.MaxRows));
                }

                SetRecordCount((int)recordCount);

                foreach (var q in metadata.FieldMetadata)
                {
                    GetFields().Add(new QvdColumnVocabulary(q));
                }

                return metadata;
            }

            for (int i = 0; i < bytesRead; i++)
            {
                // A zero byte ends the header and the chunk is cut just before it. For example, a
                // zero at index 100 means bytes 0 to 99 are copied.
                if (buffer[i] == 0)
                {
                    bytesRead = i;
                    foundMarker = true;
                    break;
                }
            }

            await memStream.WriteAsync(buffer, 0, bytesRead, cancellationToken);
        }
    }

    private (long Size, DateTime Date) GetFileDate(string fileName)
    {
        // Any failure reading the file info yields size 0 and the current local time instead of an
        // exception.
        try
        {
            var fi = new System.IO.FileInfo(fileName);
            return (fi.Length, fi.LastWriteTime);
        }
        catch
        {
            return (0, DateTime.Now);
        }
    }

    private string Localize(string key)
    {
        return Localizer.Localize(this, key);
    }
}
