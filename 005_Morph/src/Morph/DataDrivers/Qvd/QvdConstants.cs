namespace Morph.DataDrivers.Qvd;

/// <summary>
/// Element names of the XML header that opens a QVD file: the table header, the field headers and
/// the lineage.
/// </summary>
public static class QvdConstants
{
    public const string xmlQvdTableHeader = "QvdTableHeader";
    public const string xmlCreatedBy = "CreatorDoc";
    public const string xmlTagTableName = "TableName";
    public const string xmlTagQvdFieldHeaders = "QvdFieldHeader";
    public const string QVD_XML_HEADER_FIELDNAME = "FieldName";
    public const string xmlTagBitOffset = "BitOffset";
    public const string xmlTagBitWidth = "BitWidth";
    public const string xmlTagBias = "Bias";
    public const string xmlTagNumberFormat = "NumberFormat";
    public const string xmlTagType = "Type";
    public const string xmlTagFormat = "Fmt";
    public const string xmlNoOfSymbols = "NoOfSymbols";
    public const string xmlTagOffset = "Offset";
    public const string xmlTagLength = "Length";
    public const string xmlTagComment = "Comment";
    public const string xmlTagTags = "Tags";
    public const string xmlTagString = "String";
    public const string xmlRecordByteSize = "RecordByteSize";
    public const string xmlTagNoOfRecords = "NoOfRecords";
    public const string xmlTagLineageCollection = "Lineage";
    public const string xmlTagLineage = "LineageInfo";
    public const string xmlTagDiscriminator = "Discriminator";
    public const string xmlTagStatement = "Statement";
}
