using SpssLib.FileParser;
using SpssLib.FileParser.Records;

/// <summary>
/// Interface for records
/// </summary>
internal interface ParsedRecord
{
    /// <summary>
    /// The record type
    /// </summary>
    RecordType RecordType { get; }

    /// <summary>
    /// Writes the record
    /// </summary>
    /// <param name="bw">The BinaryWriter to use</param>
    void WriteRecord(System.IO.BinaryWriter bw);

    /// <summary>
    /// Fills in the payload of the record using the specified DualBinaryReader
    /// </summary>
    /// <param name="reader">The reader</param>
    void FillRecord(DualBinaryReader reader);

    /// <summary>
    /// Registers this record as metadata
    /// </summary>
    /// <param name="metaData">The MetaData object</param>
    void RegisterMetadata(MetaData metaData);
}
