using SpssLib.FileParser;
using SpssLib.FileParser.Records;

/// <summary>
/// Interface for record parsers
/// </summary>
internal interface IRecordParser
{
    /// <summary>
    /// Gets the record type
    /// </summary>
    /// <returns>The record type</returns>
    RecordType GetRecordType();

    /// <summary>
    /// Reads the record using the specified reader
    /// </summary>
    /// <param name="reader">The reader</param>
    ParsedRecord ReadRecord(DualBinaryReader reader);
}
