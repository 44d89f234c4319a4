/*
 * Holds the metadata of one QVD field, read from a single field element of the file's XML header,
 * together with figures derived from it. FromXmlHeader is the only code here that fills the
 * private fields. It reads each tag with a default of zero or empty, then computes the average
 * bytes per symbol, uniqueness and the unique flag from the symbol count and the row count it is
 * given. Null, text and numeric counts do not come from the header; they arrive later through
 * SetCounts, and HasCounts stays false until then.
 */
using System.Xml.Linq;
using System.Linq;
using Morph.CSContracts.Util;

namespace Morph.DataDrivers.Qvd;

public class QvdFieldMetadata
{
    public QvdFieldMetadata() { }

    /// <summary>
    /// Row count of the whole table, kept so SizeBytes and Density can scale per-row figures; only
    /// FromXmlHeader sets it.
    /// </summary>
    private int noOfRecords;

    private string? fieldName;
    public string? FieldName { get => fieldName; }
    void setFieldName(string value) => fieldName = value;

    /// <summary>
    /// Starts as the raw field name; QvdFileMetadata replaces it with the sanitized column name
    /// after all fields are read.
    /// </summary>
    private string sanitizedFieldName = string.Empty;
    public string SanitizedFieldName 
    { get => sanitizedFieldName; set => sanitizedFieldName = value; }

    private int bitOffset;
    public int BitOffset { get => bitOffset; }
    void setBitOffset(int value) => bitOffset = value;


    private int bitWidth;
    public int BitWidth { get => bitWidth; }
    void setBitWidth(int value) => bitWidth = value;


    private int bias;
    public int Bias { get => bias; }
    void setBias(int value) => bias = value;


    private long noOfSymbols;
    public long NoOfSymbols { get => noOfSymbols; }
    void setNoOfSymbols(long value) => noOfSymbols = value;


    private long offset;
    public long Offset { get => offset; }
    void setOffset(long value) => offset = value;


    private long length;
    public long Length { get => length; }
    void setLength(long value) => length = value;

    /// <summary>Size field's values occupy</summary>
    public long SizeBytes
    {
        // The cast to long comes before the multiplication, so bitWidth times row count is done in
        // 64 bits, and the division by 8 truncates. For example, length 1000, bit width 3 and 10
        // rows give 1000 + 30/8 = 1003.
        get { return length + (long)bitWidth * noOfRecords / 8; }
    }

    private NumberFormat numberFormat;
    public NumberFormat NumberFormat { get => numberFormat; }
    void setNumberFormat(NumberFormat value) => numberFormat = value;

    private string? tags;
    public string? Tags { get => tags; }
    void setTags(string? value) => tags = value;

    private string? comment;
    public string? Comment { get => comment; }
    void setComment(string? value) => comment = value;

    private double avgBytesPerSymbol;
    public double AvgBytesPerSymbol { get => avgBytesPerSymbol;}
    void setAvgBytesPerSymbol(double value) => avgBytesPerSymbol = value;

    private bool isUnique;
    public bool IsUnique { get => isUnique; }
    void setIsUnique(bool value) => isUnique = value;

    /// <summary>No_of_symbols/row_count. 1 is perfect PK.</summary>
    private double uniqueness;
    public double Uniqueness { get => uniqueness; }
    void setUniqueness(double value) => uniqueness = value;

    private int nullCount;
    public int NullCount { get => nullCount; }
    void setNullCount(int value) => nullCount = value;

    private int numericCount;
    public int NumericCount { get => numericCount; }
    void setNumericCount(int value) => numericCount = value;

    private int textCount;
    public int TextCount { get => textCount; }
    void setTextCount(int value) => textCount = value;

    private bool hasCounts;
    public bool HasCounts { get => hasCounts; }
    void setHasCounts(bool value) => hasCounts = value;

    /// <summary>Fraction of non-null rows</summary>
    public double Density
    {
        get 
        { 
            // With no symbol table length the field counts as fully dense. Otherwise 25 nulls in
            // 100 rows give 1 - 0.25 = 0.75; before SetCounts, NullCount is 0.
            if (length<=0) { return 1; }
            return 1 - (double)NullCount / noOfRecords; 
        }
    }

    public static QvdFieldMetadata FromXmlHeader(XElement xmlFieldHeader, int rowCount)
    {
        var result = new QvdFieldMetadata();
        result.noOfRecords = rowCount;
        result.setFieldName(xmlFieldHeader.GetXElementValue(QvdConstants.QVD_XML_HEADER_FIELDNAME, string.Empty));
        result.SanitizedFieldName = result.FieldName;
        result.setBitOffset(xmlFieldHeader.GetXElementIntValue(QvdConstants.xmlTagBitOffset, 0));
        result.setBitWidth(xmlFieldHeader.GetXElementIntValue(QvdConstants.xmlTagBitWidth, 0));
        result.setBias(xmlFieldHeader.GetXElementIntValue(QvdConstants.xmlTagBias, 0));
        result.setNoOfSymbols(xmlFieldHeader.GetXElementLongValue(QvdConstants.xmlNoOfSymbols, 0));
        result.setOffset(xmlFieldHeader.GetXElementLongValue(QvdConstants.xmlTagOffset, 0));
        result.setLength(xmlFieldHeader.GetXElementLongValue(QvdConstants.xmlTagLength, 0));
        result.setNumberFormat(getNumberFormat(xmlFieldHeader));
        // With no Tags element the tags stay null, while a Tags element with no String children
        // gives an empty string.
        var tags = xmlFieldHeader.Element(QvdConstants.xmlTagTags)?.Elements(QvdConstants.xmlTagString);
        result.setTags(tags != null ? string.Join(",", tags.Select(a=>a.Value)) : null);
        result.setComment(xmlFieldHeader.Element(QvdConstants.xmlTagComment)?.Value);

        // For example, a length of 500 bytes over 100 symbols gives 500/100 - 1 = 4. With zero
        // symbols the value is 0, which avoids dividing by zero.
        result.setAvgBytesPerSymbol(result.noOfSymbols > 0 ? (double)result.Length / result.noOfSymbols - 1 : 0);
        // True only when every row has its own symbol. A table with zero rows and zero symbols
        // also counts as unique.
        result.setIsUnique(result.noOfSymbols == rowCount);
        // For example, 50 symbols over 100 rows give 0.5; zero rows give 0.
        result.setUniqueness(rowCount > 0 ? (double)result.noOfSymbols / rowCount : 0);

        return result;
    }

    /// <summary>
    /// Always returns a NumberFormat object; Type and Format are each null when the NumberFormat
    /// element or its child is missing.
    /// </summary>
    static NumberFormat getNumberFormat(XElement a)
    {
        var result = new NumberFormat();
        var xmlTagNumberFormat = a.Element(QvdConstants.xmlTagNumberFormat);
        result.Type = xmlTagNumberFormat?.Element(QvdConstants.xmlTagType)?.Value;
        result.Format = xmlTagNumberFormat?.Element(QvdConstants.xmlTagFormat)?.Value;
        return result;
    }

    /// <summary>
    /// Call after the field values have been scanned; this also sets HasCounts, so callers can tell
    /// real zeros from counts never supplied.
    /// </summary>
    public void SetCounts(int nullCnt, int textCnt, int numCnt)
    {
        setNullCount(nullCnt);
        setTextCount(textCnt);
        setNumericCount(numCnt);
        setHasCounts(true);
    }
}
