/*
 * Builds table-level metadata from the XML header of a QVD file. FromXmlDoc parses the document,
 * then adds the file size, modification time and header length supplied by the caller, since these
 * do not come from the XML. Parsing requires a table header at the document root and at least one
 * field header. It reads the table attributes, creates one QvdFieldMetadata per field header from
 * the table's row count, sanitizes all field names together and collects the lineage entries.
 */
using Morph.CSContracts.Util;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Xml.Linq;

namespace Morph.DataDrivers.Qvd;

public class QvdFileMetadata
{
    /// <summary>
    /// Null until parsed; ColumnCount then reports 0.
    /// </summary>
    public List<QvdFieldMetadata>? FieldMetadata;

    private string? tableName;
    public string? TableName { get => tableName; }
    void setTableName(string? value) => tableName = value;

    private int recordByteSize;
    /// <summary>Size of the row</summary>
    public int RecordByteSize { get => recordByteSize; }
    void setRecordByteSize(int value) => recordByteSize = value;

    public long ColumnCount { get => FieldMetadata?.Count ?? 0; }

    private long noOfRecords;
    public long NoOfRecords { get => noOfRecords; }
    void setNoOfRecords(long value) => noOfRecords = value;

    private long offset;
    public long Offset { get => offset; }
    void setOffset(long value) => offset = value;

    private long length;
    public long Length { get => length; }
    void setLength(long value) => length = value;

    private int headerLength;
    public int HeaderLength { get => headerLength; }
    void setHeaderLength(int value) => headerLength = value;

    private string? comment;
    public string? Comment { get => comment; }
    void setComment(string? value) => comment = value;

    private string? createdBy;
    public string? CreatedBy { get => createdBy; }
    void setCreatedBy(string? value) => createdBy = value;

    private long byteSize;
    /// <summary>File size in bytes</summary>
    public long ByteSize { get => byteSize; }
    void setByteSize(long value) => byteSize = value;

    /// <summary>File last modified time</summary>
    private DateTime modifiedTime;
    public DateTime ModifiedTime { get => modifiedTime; }
    void setModifiedTime(DateTime value) => modifiedTime = value;

    private List<LineageInfo> lineage;
    public List<LineageInfo> Lineage { get => lineage; }
    void setLineage(List<LineageInfo> value) => lineage = value;

    public struct LineageInfo
    {
        public string? Discriminator;
        public string? Statement;
    };

    /// <summary>
    /// The XML supplies the table and field data; the other three arguments are stored as given.
    /// </summary>
    public static QvdFileMetadata FromXmlDoc(XDocument xDoc, int headerLength, long byteSize, DateTime modifiedTime)
    {
        var result = fromXmlDoc(xDoc);
        result.setByteSize(byteSize);
        result.setModifiedTime(modifiedTime);
        result.setHeaderLength(headerLength);
        return result;
    }

    static QvdFileMetadata fromXmlDoc(XDocument a)
    {
        var result = new QvdFileMetadata();
        // Element looks only at the document's root, while Descendants finds field headers at any
        // depth.
        var xmlTableHeader = a.Element(QvdConstants.xmlQvdTableHeader);
        var fieldHeaders = a.Descendants(QvdConstants.xmlTagQvdFieldHeaders);
        // A missing table header or an empty set of field headers throws a localized exception
        // instead of returning partial metadata.
        if (xmlTableHeader == null || fieldHeaders == null || !fieldHeaders.Any())
        {
            throw new Exception(Morph.CSContracts.Localization.Localizer.Localize("Missing qvd field info in field header."));
        }
        result.setTableName(xmlTableHeader.Element(QvdConstants.xmlTagTableName)?.Value);
        result.setRecordByteSize(xmlTableHeader.GetXElementIntValue(QvdConstants.xmlRecordByteSize, 0));
        result.setNoOfRecords(xmlTableHeader.GetXElementLongValue(QvdConstants.xmlTagNoOfRecords, 0));
        result.setOffset(xmlTableHeader.GetXElementLongValue(QvdConstants.xmlTagOffset, 0));
        result.setLength(xmlTableHeader.GetXElementLongValue(QvdConstants.xmlTagLength, 0));
        result.setComment(xmlTableHeader.Element(QvdConstants.xmlTagComment)?.Value);
        result.setCreatedBy(xmlTableHeader.Element(QvdConstants.xmlCreatedBy)?.Value);
        result.FieldMetadata = new ();
        foreach (var aFieldHeader in fieldHeaders) 
        {
            // Each field gets the table's row count, which its uniqueness, unique flag, size and
            // density figures depend on.
            var field = QvdFieldMetadata.FromXmlHeader(aFieldHeader, (int)result.NoOfRecords);
            result.FieldMetadata.Add(field);
        }

        // The names go to the sanitizer as one list, and the results are written back by position.
        // This relies on the output order matching the input order.
        var sanitizedFields = DataServices.Sanitizer.sanitizeColumnNames(result.FieldMetadata.Select(f=>f.FieldName).ToList()!).ToArray();
        // Stops at the shorter of the two lengths; any fields beyond the sanitized list keep their
        // raw names as SanitizedFieldName.
        for(int i=0; i<sanitizedFields.Length && i<result.FieldMetadata.Count; i++)
        {
            result.FieldMetadata[i].SanitizedFieldName = sanitizedFields[i];
        }

        var lineage = xmlTableHeader.Element(QvdConstants.xmlTagLineageCollection)?.Elements(QvdConstants.xmlTagLineage);
        // After parsing, Lineage is always a list, and it is empty when the header has no lineage
        // collection.
        result.setLineage(new List<LineageInfo>());
        if (lineage != null)
        {
            foreach (var a2 in lineage)
            {
                // Statement and Discriminator are each null when that child element is absent.
                result.Lineage.Add(new LineageInfo { 
                    Statement = a2?.Element(QvdConstants.xmlTagStatement)?.Value,
                    Discriminator = a2?.Element(QvdConstants.xmlTagDiscriminator)?.Value
                });
            }
        }
        return result;
    }
}
